/*
 * Runs a four-phase boss whose head stays hidden and untargetable until the last phase. When
 * queueNewSpawn is set and no RadRatEnemy or GunbotEnemy remains, InitiateMoveOrder starts
 * NewPhaseSequence. That sequence advances phaseIndex, swaps the poison gas for the new phase's
 * layout, spawns a two-cell midriff and any listed adds, then completes the head's orders.
 * VurmMidriffEnemy.OnDeath sets queueNewSpawn again through OnMidriffDestroyed, which lets the
 * next phase start. The phase and queue flag round-trip through the custom state string, and Die
 * also kills any tail on the enemy team.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class VurmHeadEnemy : EnemyUnit
    {
        /// <summary>
        /// Per-phase setup, read as phases[phaseIndex - 1]: the midriff's cell, whether it is
        /// flipped to lie vertically, the cells kept free of gas, and optionally enemy adds.
        /// </summary>
        private List<VurmPhasePositions> phases;
        /// <summary>
        /// Phase at which the head stays up and becomes targetable, and no midriff or gas is
        /// spawned; it matches the fourth and last entry in phases.
        /// </summary>
        private const int FINAL_PHASE = 4;
        /// <summary>
        /// 0 before the first emergence; NewPhaseSequence raises it before reading phases, so phase
        /// n uses phases[n - 1].
        /// </summary>
        private int phaseIndex = 0;
        /// <summary>
        /// Starts true so the first move order launches phase 1; cleared when a phase starts and
        /// set again by OnMidriffDestroyed.
        /// </summary>
        private bool queueNewSpawn = true;

        /// <summary>
        /// Follow target for GetCameraFocusPoint during a phase sequence (the midriff, the head or
        /// each add); null hands focus back to the base behaviour.
        /// </summary>
        private Transform camTarget;
        /// <summary>
        /// Phase data is built per instance in the constructor; phases 1 and 4 pass no add list.
        /// </summary>
        public VurmHeadEnemy()
        {
            // Gas covers every grid cell except a stage's listed cells and its two midriff cells.
            phases = new List<VurmPhasePositions> {
                new VurmPhasePositions(new Vector2(10, 9), // headquarters
                false,
                new List<Vector2> { // gas grid
                    new Vector2(1, 9),
                    new Vector2(3, 9),
                    new Vector2(4, 9),
                    new Vector2(5, 9),
                    new Vector2(6, 9),
                    new Vector2(9, 9),
                    new Vector2(13, 9),

                    new Vector2(1, 4),
                    new Vector2(1, 5),
                    new Vector2(1, 6),
                    new Vector2(1, 8),
                }),
                new VurmPhasePositions(new Vector2(13, 3), // barracks
                true,
                new List<Vector2> { // gas grid
                    new Vector2(0, 0),
                    new Vector2(1, 0),
                    new Vector2(0, 1),

                    new Vector2(0, 10),
                    new Vector2(1, 10),
                    new Vector2(0, 9),

                    new Vector2(15, 0),
                    new Vector2(15, 1),
                    new Vector2(14, 0),

                    new Vector2(15, 10),
                    new Vector2(15, 9),
                    new Vector2(14, 10),

                    new Vector2(9, 0),
                    new Vector2(10, 10),
                    new Vector2(9, 10),

                    new Vector2(10, 0),
                    new Vector2(10, 1),
                    new Vector2(11, 0),

                    new Vector2(10, 9),
                    new Vector2(11, 10)
                },
                new List<VurmPhasePositions.AddSpawn> { 
                    new VurmPhasePositions.AddSpawn("Radder Rat", new Vector2(12, 9), Facing.Down),
                    new VurmPhasePositions.AddSpawn("Radder Rat", new Vector2(9, 0), Facing.Down),
                    new VurmPhasePositions.AddSpawn("Radder Rat", new Vector2(9, 1), Facing.Down),
                    new VurmPhasePositions.AddSpawn("Radder Rat", new Vector2(3, 3), Facing.Down),
                    new VurmPhasePositions.AddSpawn("Radder Rat", new Vector2(4, 9), Facing.Down),
                }),
                new VurmPhasePositions(new Vector2(14, 8), // armory
                true,
                new List<Vector2> { // gas grid
                    new Vector2(3, 10),
                    new Vector2(4, 10),
                    new Vector2(5, 10),
                    new Vector2(6, 10),
                    new Vector2(7, 10),
                    new Vector2(8, 10),
                    new Vector2(8, 7),
                    new Vector2(8, 0),
                    new Vector2(9, 0),

                    new Vector2(0, 0),
                    new Vector2(0, 1),
                    new Vector2(0, 2),
                    new Vector2(1, 1),
                    new Vector2(1, 0),
                    new Vector2(2, 0),
                },
                new List<VurmPhasePositions.AddSpawn> {
                    new VurmPhasePositions.AddSpawn("Radder Rat", new Vector2(0, 2), Facing.Down),
                    new VurmPhasePositions.AddSpawn("Radder Rat", new Vector2(0, 5), Facing.Down),
                    new VurmPhasePositions.AddSpawn("RadBot", new Vector2(14, 7), Facing.Left),
                    new VurmPhasePositions.AddSpawn("RadBot", new Vector2(15, 10), Facing.Left),
                    new VurmPhasePositions.AddSpawn("RadBot", new Vector2(8, 0), Facing.Up),
                }),
                new VurmPhasePositions(new Vector2(0, 0), // throne
                false,
                new List<Vector2> { // gas grid
                    new Vector2(0, 0),
                    new Vector2(0, 10),
                    new Vector2(15, 0),
                    new Vector2(15, 10),
                })
            };
        }

        public int Phase => phaseIndex;

        protected override void Start()
        {
            base.Start();

            // Below the final phase the head starts hidden: playing "hide" at normalized time 1
            // jumps straight to that clip's last frame instead of animating it.
            if (phaseIndex < FINAL_PHASE)
            {
                anim.GetComponent<Animator>().Play("hide", 0, 1f);
            }
        }

        public override bool CanTarget()
        {
            // Only targetable once phase 4 has begun.
            return phaseIndex >= FINAL_PHASE;
        }

        public override bool CanBePushed()// don't allow unit to be pushed
        {
            return false;
        }

        public override bool TakeInitiative()
        {
            // && binds tighter than ||, so this reads queueNewSpawn && (phaseIndex == 0 ||
            // phaseIndex == 3): the head acts first only when phase 1 or the final phase is about
            // to start.
            return queueNewSpawn && phaseIndex == 0 || queueNewSpawn && phaseIndex == 3;
        }

        public override Vector2 GetCameraFocusPoint()
        {
            // While a phase sequence has set camTarget, the camera follows it instead of the head.
            if (camTarget != null)
            {
                return camTarget.transform.position;
            }
            return base.GetCameraFocusPoint();
        }

        public override string CreateStateCustomData()
        {
            // Phase number, a bar, then T or F for the queue flag; e.g. phase 2 with nothing
            // queued gives "2|F".
            return phaseIndex.ToString() + "|" + (queueNewSpawn ? "T" : "F");
            
        }

        public override void ApplyStateCustomData(string customData)
        {
            if (string.IsNullOrEmpty(customData))
            {
                return;
            }

            string[] parts = customData.Split(new char[] { '|' });

            // Data without exactly one bar is ignored and leaves state as it was; a non-numeric
            // phase parses as 0, and any flag text other than "T" reads as false.
            if (parts.Length == 2)
            {
                int.TryParse(parts[0], out int phaseIdx);
                phaseIndex = phaseIdx;
                queueNewSpawn = parts[1] == "T";
            }
        }

        public override void TakeHit(Unit attacker, int damage, int pushback)
        {
            base.TakeHit(attacker, damage, pushback);
        }

        /// <summary>
        /// Coroutine that hides the interface, blocks the reset button and enemy turn, plays a hit
        /// reaction and holds the camera two units above the head. It waits until the spoken line
        /// finishes, then applies the given damage with no pushback.
        /// </summary>
        IEnumerator DeathSequence(Unit attacker, int damage)
        {
            CheatsHandler.instance.HideInterface();
            TurnTracker.instance.ResetButtonBlocked = true;
            UnitManager.instance.BlockEnemyTurn = true;

            anim.TakeHit();
            yield return new WaitForSeconds(0.4f);

            SurvivorCameraController.instance.SetFocusPoint((Vector2)transform.position + Vector2.up * 2f, 5f);
            SurvivorCameraController.instance.controlsActive = false;
            SurvivorCameraController.instance.SetZoom(5f, 7f);

            DialogueSpeaker speaker = GetComponent<DialogueSpeaker>();
            speaker.SpeakMessage("[c:R][t:0.14]REGICIDE![w:1] [e:Quiet][music:P][c:F][t:0.05][v:0.5]This is[w:0.4] the correct use of the word[w:0.3] right?");

            yield return new WaitUntil(() =>
            {
                return !speaker.isSpeaking;
            });

            TakeHit(attacker, damage, 0);
        }

        protected override void OnDeath()
        {
            base.OnDeath();
            // All poison gas is removed once the boss dies.
            GridManager.instance.ClearPoisonGas(false);
        }

        protected override void InitiateMoveOrder()
        {
            // Phases wait until every RadRatEnemy and GunbotEnemy on the enemy team is gone; null
            // slots are skipped.
            bool queueEnemyAdditions = UnitManager.instance.enemyTeam.Exists(x => x != null && x is RadRatEnemy);
            queueEnemyAdditions = queueEnemyAdditions || UnitManager.instance.enemyTeam.Exists(x => x != null && x is GunbotEnemy);

            // With nothing queued, or adds still alive, this method takes no action.
            if (queueNewSpawn && !queueEnemyAdditions)
            {
                // The flag is cleared before the coroutine starts, so another call during the
                // sequence cannot start a second phase; NewPhaseSequence ends with CompleteOrders
                // to close the order chosen here.
                queueNewSpawn = false;
                state = State.MoveOrderChosen;

                StartCoroutine(NewPhaseSequence());
            }
        }

        public void OnMidriffDestroyed()
        {
            // Called from VurmMidriffEnemy.OnDeath; the queued phase still waits for adds to be
            // cleared.
            queueNewSpawn = true;
        }

        /// <summary>
        /// Instantiates the midriff prefab at cell (x, y) and adds it to the enemy team. Unflipped
        /// it covers (x, y) and (x + 1, y); flipped, its x scale is negated and it covers (x, y)
        /// and (x, y + 1). A unit on either cell is moved two columns left: for phase 2 at (13, 3)
        /// flipped, occupants of (13, 3) and (13, 4) go to (11, 3) and (11, 4).
        /// </summary>
        VurmMidriffEnemy SpawnMidriff(int x, int y, bool flip)
        {
            GameObject spawnedMidriff = Instantiate(Resources.Load<GameObject>("Prefabs/FlashbackSurvivor/Units/The Vurm's Midriff"));
            spawnedMidriff.transform.position = GridManager.instance.grid[x, y].transform.position;
            // Strips the "(Clone)" suffix Unity adds to instantiated objects.
            spawnedMidriff.name = spawnedMidriff.name.Replace("(Clone)", string.Empty);
            if (flip)
            {
                spawnedMidriff.transform.localScale = new Vector2(spawnedMidriff.transform.localScale.x * -1, spawnedMidriff.transform.localScale.y);
            }

            VurmMidriffEnemy midriff = spawnedMidriff.GetComponent<VurmMidriffEnemy>();

            UnitManager.instance.enemyTeam.Add(midriff);

            GridSpace first = GridManager.instance.grid[x, y];
            GridSpace second = GridManager.instance.grid[x + (flip ? 0 : 1), y + (flip ? 1 : 0)];

            if (first.occupyingUnit != null)
            {
                first.occupyingUnit.PlaceOnSpace(GridManager.instance.grid[first.x - 2, first.y]);
            }

            if (second.occupyingUnit != null)
            {
                second.occupyingUnit.PlaceOnSpace(GridManager.instance.grid[second.x - 2, second.y]);
            }

            return midriff;
        }

        /// <summary>
        /// Returns every cell of the width by height grid whose integer coordinates match none of
        /// clearSpaces, x outer and y inner. E.g. on a 2 by 2 grid with clear list {(0,0)}, the
        /// result is (0,1), (1,0), (1,1); duplicates in the list change nothing.
        /// </summary>
        List<Vector2> GetGasPositions(List<Vector2> clearSpaces)
        {
            List<Vector2> spaces = new List<Vector2>();

            for(int i = 0; i < GridManager.instance.width; ++i)
            {
                for (int j = 0; j < GridManager.instance.height; ++j)
                {
                    bool addSpace = true;

                    foreach (Vector2 space in clearSpaces)
                    {
                        if((int)space.x == i && (int)space.y == j)
                        {
                            addSpace = false;
                        }
                    }

                    if (addSpace)
                    {
                        spaces.Add(new Vector2(i, j));
                    }
                }
            }

            return spaces;
        }

        IEnumerator SpawnGas()
        {
            // Reads phases[phaseIndex - 1], so this must run after NewPhaseSequence has raised
            // phaseIndex to at least 1.
            VurmPhasePositions currentPhase = phases[phaseIndex - 1];

            if (phaseIndex < FINAL_PHASE)
            {
                anim.GetComponent<Animator>().SetTrigger("breathattack");
                yield return new WaitForSeconds(0.5f);

                // Copied so adding the midriff cells below leaves the phase's stored list
                // unchanged.
                List<Vector2> clearSpaces = new List<Vector2>(currentPhase.clearSpaces);

                Vector2 spawnPosition = currentPhase.midriffPosition;
                // The midriff's two cells stay clear too, by the same flip rule as SpawnMidriff;
                // phase 1 at (10, 9) unflipped keeps (10, 9) and (11, 9) free.
                clearSpaces.Add(spawnPosition);
                clearSpaces.Add(new Vector2(spawnPosition.x + (currentPhase.flipMidriff ? 0 : 1), spawnPosition.y + (currentPhase.flipMidriff ? 1 : 0)));

                GridManager.instance.SpawnPoisonGas(GetGasPositions(clearSpaces), false);
                yield return new WaitForSeconds(1f);
            }

            // The final phase gets only this short pause, with no breath and no gas.
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Coroutine for one phase: clear old gas, play the phase 1 intro, emerge and run the
        /// phase's dialogue, breathe new gas, spawn the midriff and adds, then hide and complete
        /// orders. Each step waits for the previous animation, dialogue or mine explosion.
        /// </summary>
        IEnumerator NewPhaseSequence()
        {
            // The increment comes first so every later read, including SpawnGas, sees the new
            // phase.
            phaseIndex++;
            VurmPhasePositions currentPhase = phases[phaseIndex - 1];

            if (phaseIndex > 0)
            {
                yield return new WaitForSeconds(1f);
                // Old gas is removed before the new layout is spawned, with a pause on either
                // side.
                GridManager.instance.ClearPoisonGas(false);
                yield return new WaitForSeconds(1f);
            }

            // Only phase 1 runs the scene sequencer's intro, with the sequencer cast to
            // Scene6Sequencer.
            if(phaseIndex == 1)
            {
                yield return StartCoroutine((SceneSequencer.instance as Scene6Sequencer).InitialEmergeStart());
            }

            SurvivorCameraController.instance.SetZoom(5f, 7f);

            anim.GetComponent<Animator>().SetTrigger("emerge");
            // Emerging onto a mined cell sets the mine off under the head.
            if (currentSpace.HasMine)
            {
                yield return StartCoroutine(TryExplodeMine(currentSpace));
            }

            yield return new WaitForSeconds(1f);

            DialogueSpeaker speaker = GetComponentInChildren<DialogueSpeaker>();

            // Each phase plays its own dialogue event and waits for it to end; phases 2 to 4 add a
            // half-second pause.
            switch (phaseIndex)
            {
                case 1:
                    DialogueHandler.instance.RunEventById("FlashbackVurm1", new List<DialogueSpeaker>() { speaker });
                    yield return new WaitUntil(() =>
                    {
                        return !DialogueHandler.instance.interactionOccurring;
                    });
                    break;
                case 2:
                    DialogueHandler.instance.RunEventById("FlashbackVurm2", new List<DialogueSpeaker>() { speaker });
                    yield return new WaitUntil(() =>
                    {
                        return !DialogueHandler.instance.interactionOccurring;
                    });
                    yield return new WaitForSeconds(0.5f);
                    break;
                case 3:
                    DialogueHandler.instance.RunEventById("FlashbackVurm3", new List<DialogueSpeaker>() { speaker });
                    yield return new WaitUntil(() =>
                    {
                        return !DialogueHandler.instance.interactionOccurring;
                    });
                    yield return new WaitForSeconds(0.5f);
                    break;
                case 4:
                    DialogueHandler.instance.RunEventById("FlashbackVurmFinal", new List<DialogueSpeaker>() { speaker });
                    yield return new WaitUntil(() =>
                    {
                        return !DialogueHandler.instance.interactionOccurring;
                    });
                    yield return new WaitForSeconds(0.5f);
                    break;
            }

            SurvivorCameraController.instance.ZoomToStartSize();

            yield return StartCoroutine(SpawnGas());

            // The phase 1 intro closes only after the first gas has spawned.
            if(phaseIndex == 1)
            {
                yield return StartCoroutine((SceneSequencer.instance as Scene6Sequencer).InitialEmergeEnd());
            }

            Vector2 spawnPosition = currentPhase.midriffPosition;
            if(phaseIndex < FINAL_PHASE)
            {
                // spawn midriff
                VurmMidriffEnemy spawnedMidriff = SpawnMidriff((int)spawnPosition.x, (int)spawnPosition.y, currentPhase.flipMidriff);
                // The camera follows the new midriff while it settles.
                camTarget = spawnedMidriff.transform;
                // Gives the new midriff until the end of the frame before its cells and otherPiece
                // are read.
                yield return new WaitForEndOfFrame();
                
                GridSpace midriffSpace = spawnedMidriff.currentSpace;
                GridSpace otherMidriffSpace = spawnedMidriff.otherPiece.currentSpace;

                // Mines under either midriff cell are set off piece by piece, then any mine still
                // present is cleared so none stays under the midriff.
                if (midriffSpace.HasMine || otherMidriffSpace.HasMine)
                {
                    yield return new WaitForSeconds(0.75f);
                    yield return StartCoroutine(spawnedMidriff.TryExplodeMine(midriffSpace));
                    yield return StartCoroutine(spawnedMidriff.otherPiece.TryExplodeMine(otherMidriffSpace));

                    if (midriffSpace.HasMine)
                    {
                        midriffSpace.ClearMine();
                    }

                    if (otherMidriffSpace.HasMine)
                    {
                        otherMidriffSpace.ClearMine();
                    }
                }

                yield return new WaitForSeconds(1f);
            }

            // Only phases with listed adds run this block; phase 2 focuses the head and plays an
            // extra dialogue, and phase 3 only focuses the head.
            if (phaseIndex > 0 && phases[phaseIndex - 1].addSpawns.Count > 0)
            {
                switch (phaseIndex)
                {
                    case 2:
                        camTarget = transform;
                        DialogueHandler.instance.RunEventById("FlashbackVurm2Adds", new List<DialogueSpeaker>() { speaker });
                        yield return new WaitUntil(() =>
                        {
                            return !DialogueHandler.instance.interactionOccurring;
                        });
                        break;
                    case 3:
                        camTarget = transform;
                        break;
                }

                foreach (VurmPhasePositions.AddSpawn add in phases[phaseIndex - 1].addSpawns)
                {
                    EnemyUnit spawnedAdd = UnitManager.instance.SpawnUnit(add.prefabName) as EnemyUnit;

                    if(spawnedAdd is GunbotEnemy)
                    {
                        // Adds of type GunbotEnemy carry their facing as an integer in customUse.
                        spawnedAdd.stats.customUse = (int)add.facing;
                    }

                    GridSpace spawnSpace = GridManager.instance.grid[(int)add.coords.x, (int)add.coords.y];

                    // If the listed cell is taken, the first free cell within one step in a cross
                    // is used instead; when all are full the add is dropped.
                    if(spawnSpace.occupyingUnit != null)
                    {
                        spawnSpace = GridManager.instance.GetSpacesInCross(spawnSpace, 1).Find(x => x.occupyingUnit == null);
                    }

                    // If Find returned null, destroying the instance keeps the add off the board
                    // and out of the team.
                    if (spawnSpace == null)
                    {
                        Destroy(spawnedAdd.gameObject);
                        continue;
                    }

                    UnitManager.instance.enemyTeam.Add(spawnedAdd);
                    spawnedAdd.PlaceOnSpace(spawnSpace);
                    // The camera jumps to each add in turn, with a 0.75 second beat per add.
                    camTarget = spawnedAdd.transform;

                    yield return new WaitForSeconds(0.75f);

                    // An add placed on a mine sets it off straight away.
                    if (spawnSpace.HasMine)
                    {
                        yield return StartCoroutine(spawnedAdd.TryExplodeMine(spawnSpace));
                        yield return new WaitForSeconds(0.5f);
                    }
                }
            }

            // Below the final phase the head burrows again; in phase 4 it stays up.
            if (phaseIndex < FINAL_PHASE)
            {
                anim.GetComponent<Animator>().SetTrigger("hide");
            }

            yield return new WaitForSeconds(1f);
            // Ends the move order begun in InitiateMoveOrder; camTarget is cleared afterwards so
            // focus returns to the default point.
            CompleteOrders();
            camTarget = null;
        }

        /// <summary>
        /// Coroutine for when the head is targeted. It centres the camera two units above the head,
        /// then plays the death dialogue event on a lethal hit or speaks a randomized taunt
        /// otherwise, and waits until either finishes.
        /// </summary>
        public IEnumerator OnTargetedDialogue(bool isLethal)
        { 
            SurvivorCameraController.instance.SetFocusPoint((Vector2)transform.position + Vector2.up * 2f, 5f);

            DialogueSpeaker speaker = GetComponentInChildren<DialogueSpeaker>();

            if (isLethal)
            {
                DialogueHandler.instance.RunEventById("FlashbackVurmDeath", new List<DialogueSpeaker>() { speaker });
                yield return new WaitUntil(() =>
                {
                    return !DialogueHandler.instance.interactionOccurring;
                });
            }
            else
            {
                bool validGenerate = false;
                List<string>[] options = new List<string>[4];

                // Four slots for the taunt: a tag, an exclamation, another tag and a closing line,
                // each a list of choices handed to ConstructRandomizedString with validGenerate
                // false.
                options[0] = new List<string>() { "[c:R]" };
                options[1] = new List<string>() { "BAH! ", "WHAT? ", "FIE! ", "FOWL! " };
                options[2] = new List<string>() { "[w:0.3]" };
                options[3] = new List<string>() { "INCONCEIVABLE.", "SURELY NOT!", "FOLLY!", "INSOLENCE!" };

                string randomMessage = CustomString.ConstructRandomizedString(validGenerate, options);

                speaker.SpeakMessage(randomMessage);
                yield return new WaitUntil(() =>
                {
                    return !speaker.isSpeaking;
                });
            }
        }

        public override void Die(bool doAnimation = true)
        {
            // The tail is killed with animation before the head's own death runs; with no tail on
            // the team, this step is skipped.
            EnemyUnit tail = UnitManager.instance.enemyTeam.Find(x => x is VurmTailEnemy);
            if (tail != null)
            {
                tail.Die(true);
            }

            base.Die(doAnimation);
        }

        void OpenMouth()
        {
            // Toggles the mouth state; CloseMouth makes the same call.
            anim.GetComponentInChildren<CharacterFace>().mouth.ToggleMouthOpen();
        }

        void CloseMouth()
        {
            anim.GetComponentInChildren<CharacterFace>().mouth.ToggleMouthOpen();
        }
    }
}
