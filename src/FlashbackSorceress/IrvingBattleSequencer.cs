/*
 * Scripts a staged boss fight against Irving. battleProgress is the stage counter. PreTurnSequence
 * advances it on Irving's turns through dialogue, the switch to fight mode and health thresholds.
 * OnTurnStart moves it from 2 to 3 on Lazarus's turn, and EndSequence takes it past 5. Update
 * polls every frame for the end condition and starts EndSequence. The reviveSequence and
 * battleEnding flags make Update and every PreTurnSequence hold until those sequences finish.
 * Start expects Irving as enemy unit 0, and Chandrelle and Lazarus as player units 0 and 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackSorceress
{
    public class IrvingBattleSequencer : SpecialBattleSequencer
    {
        public IrvingBattleSequencer()
      : base()
        {
        }


        /// <summary>
        /// Stage 6 is reached only when EndSequence increments from 5, so either check means the
        /// closing sequence is running. EndSequence later clears battleEnding and sets
        /// battleProgress to int.MaxValue, which makes this false again.
        /// </summary>
        private bool BattleEnding { get { return battleProgress == 6 || battleEnding; } }

        private DialogueSpeaker irving;
        private DialogueSpeaker chandrelle;
        private DialogueSpeaker lazarus;

        private PlayerBattleUnit chandrelleUnit;
        private PlayerBattleUnit lazarusUnit;
        private EnemyBattleUnit irvingUnit;

        /// <summary>
        /// 0 waits on turnCount, 1 runs the fight-mode intro, 2 waits for Lazarus's turn, 3 to 5
        /// are health phases, 6 is the ending, and int.MaxValue follows it.
        /// </summary>
        private int battleProgress;
        private bool fightMode;
        private bool reviveSequence;
        private bool battleEnding;
        private bool battleEnded;
        /// <summary>
        /// Number of revives so far, used only to choose Irving's revive line.
        /// </summary>
        private int failCount;
        /// <summary>
        /// Counts the turn starts of every unit other than Lazarus.
        /// </summary>
        private int turnCount;

        /// <summary>
        /// These are compared with Irving's NormalizedHealth. Threshold 2 ends stage 1, thresholds
        /// 3 and 4 end stages 3 and 4, and threshold 5 ends the battle.
        /// </summary>
        private const float HEALTH_THRESHOLD_1 = 0.8f;
        private const float HEALTH_THRESHOLD_2 = 0.45f;
        private const float HEALTH_THRESHOLD_3 = 0.375f;
        private const float HEALTH_THRESHOLD_4 = 0.3f;
        private const float HEALTH_THRESHOLD_5 = 0.2f;

        /// <summary>
        /// When true, Start begins at stage 1 and stage 1 skips Irving's timed taunts.
        /// </summary>
        private bool DEBUG_SKIP_SECTIONS = false;


        private void Start()
        {
            irving = BattleManager.instance.EnemyUnits[0].GetComponent<DialogueSpeaker>();
            chandrelle = BattleManager.instance.PlayerUnits[0].GetComponentInChildren<DialogueSpeaker>();
            lazarus = BattleManager.instance.PlayerUnits[1].GetComponentInChildren<DialogueSpeaker>();

            // Later code uses these fields without null checks, so each as-cast has to succeed.
            chandrelleUnit = BattleManager.instance.PlayerUnits[0] as PlayerBattleUnit;
            lazarusUnit = BattleManager.instance.PlayerUnits[1] as PlayerBattleUnit;
            irvingUnit = BattleManager.instance.EnemyUnits[0] as EnemyBattleUnit;

            if (DEBUG_SKIP_SECTIONS)
            {
                battleProgress = 1;
            }
        }

        private void Update()
        {
            // Because of these early returns, neither the UI refresh nor the end check runs while
            // the game is paused, a revive is playing or the ending is running.
            if (InGameOptions.Paused)
                return;

            if (reviveSequence)
                return;

            if (BattleEnding)
                return;

            //Fight with both characters
            if (fightMode && BattleManager.instance.CurrentPlayerUnit != lazarusUnit)
            {
                BattleUI.instance.playerUI.ShowUnit(chandrelleUnit.info);
                BattleUI.instance.enemyUI.ShowUnit(irvingUnit.info);
            }

            // The music loop drops to half volume while a dialogue event or any of the three
            // speakers is talking, and returns to full otherwise. Only irving is null-checked.
            bool isSpeaking = DialogueHandler.instance.interactionOccurring || (irving != null && irving.isSpeaking) || chandrelle.isSpeaking || lazarus.isSpeaking;
            AudioController.Instance.SetLoopVolume(isSpeaking ? 0.5f : 1f);

            //End battle manually
            if (BattleIsOver() && !battleEnded)
            {
                StartCoroutine(EndSequence());
                if (BattleManager.instance.CurrentPlayerUnit == lazarusUnit)
                    lazarusUnit.SkipTurn();
            }
        }

        private bool BattleIsOver()
        {
            if (irvingUnit.info.NormalizedHealth < HEALTH_THRESHOLD_5)
                return true;

            // Chandrelle's condition only counts in stage 5: the battle ends when her health is
            // below damageTaken plus 5. Example: damageTaken 30 with health 34 ends it, while
            // health 35 does not.
            if (chandrelleUnit.info.currentHealth < chandrelleUnit.GetComponent<BattleUnitFighter>().damageTaken + 5 && battleProgress == 5)
                return true;

            return false;
        }

        public override IEnumerator PreTurnSequence(BattleUnit unit)
        {
            // Every unit's pre-turn waits out a revive and the ending. Once battleEnded is set,
            // the unit is disabled and its turn is cut off.
            while (reviveSequence)
                yield return new WaitForEndOfFrame();

            while (BattleEnding)
                yield return new WaitForEndOfFrame();

            if (battleEnded)
            {
                unit.enabled = false; //dead
                yield break;
            }

            if (unit == irvingUnit)
            {
                switch (battleProgress)
                {
                    //Toying
                    case 0:
                        // Until turnCount exceeds 1, Irving's stage-0 turns pass without any
                        // effect.
                        if (turnCount > 1)
                        {
                            //Put this in, irving bugs out on start.
                            yield return new WaitForSeconds(0.5f);
                            DialogueHandler.instance.RunEventById("FlashbackIrvingBattle2", new List<DialogueSpeaker>() { irving });
                            while (DialogueHandler.instance.interactionOccurring)
                                yield return new WaitForEndOfFrame();

                            // From here on, IrvingBattleUnit.ChooseMove always returns the mana
                            // glitch move, and the item panel is locked.
                            unit.GetComponent<IrvingBattleUnit>().doManaGlitch = true;
                            BattleUI.instance.itemPanel.SetLocked(true);
                            battleProgress++;
                        }
                        break;
                    //Picked Chandrelle
                    case 1:
                        yield return new WaitForSeconds(0.5f);
                        DialogueHandler.instance.RunEventById("FlashbackIrvingBattle3", new List<DialogueSpeaker>() { irving});
                        while (DialogueHandler.instance.interactionOccurring)
                            yield return new WaitForEndOfFrame();

                        // SetFightMode switches every unit's fighter on. Setting fightMode then
                        // makes Update keep the panels on Chandrelle and Irving.
                        SetFightMode(true);
                        fightMode = true;

                        // Each taunt is skipped if Irving is already speaking or the ending has
                        // begun, and each wait starts only after he stops. The waits add up to 15
                        // seconds plus speech time.
                        if (!DEBUG_SKIP_SECTIONS)
                        {
                            yield return new WaitForSeconds(6f);
                            if (!irving.isSpeaking && !BattleEnding)
                                irving.SpeakMessage("[e:Happy]Heheh.[w:0.3] Doesn't it feel good?");
                            while (irving.isSpeaking)
                                yield return new WaitForEndOfFrame();

                            yield return new WaitForSeconds(8f);
                            if (!irving.isSpeaking && !BattleEnding)
                                irving.SpeakMessage("I must have done a good job training you.");
                            while (irving.isSpeaking)
                                yield return new WaitForEndOfFrame();

                            yield return new WaitForSeconds(1f);
                            if (!irving.isSpeaking && !BattleEnding)
                                irving.SpeakMessage("[e:Happy]You haven't forgotten a thing.");
                            while (irving.isSpeaking)
                                yield return new WaitForEndOfFrame();
                        }
                        
                        // This pre-turn holds until Irving's health is at or below 0.45. Stage 2
                        // begins only then, and Lazarus's next turn start moves it on to 3.
                        while (irvingUnit.info.NormalizedHealth > HEALTH_THRESHOLD_2)
                            yield return new WaitForEndOfFrame();

                        battleProgress++;
                        break;
                    //Fight until half
                    //Half until 1/3
                    case 3:
                        yield return new WaitForSeconds(10f);
                        if (irvingUnit.info.NormalizedHealth < HEALTH_THRESHOLD_3)
                        {
                            battleProgress += 1;
                            irvingUnit.GetComponent<AIBattleIrving>().NextPhase();
                        }
                        break;
                    //1/3 until 1/5
                    case 4:
                        yield return new WaitForSeconds(10f);
                        if (irvingUnit.info.NormalizedHealth < HEALTH_THRESHOLD_4)
                        {
                            battleProgress += 1;
                            irvingUnit.GetComponent<AIBattleIrving>().NextPhase();
                        }
                        break;
                    //Last phase
                    case 5:
                        // Stage 5 only waits here; the end comes from BattleIsOver in Update.
                        yield return new WaitForSeconds(6f);
                        break;
                }
            }

            // From stage 2 onward, Chandrelle's turns are skipped as soon as they begin.
            if (unit.info.displayedName == "Chandrelle" && battleProgress > 1)
            {
                SkipTurn();
            }
        }

        public override void OnTurnStart(BattleUnit unit)
        {
            if (BattleEnding)
                return;

            if (unit.info.displayedName == "Chandrelle")
            {
                // In stage 1, Chandrelle speaks after one second and her turn is skipped after
                // five.
                if (battleProgress == 1)
                {
                    CustomCoroutine.WaitThenExecute(1f, () => SpeakMessage1());
                    CustomCoroutine.WaitThenExecute(5f, () => SkipTurn());
                }
            }
            if (unit.info.displayedName == "Lazarus")
            {
                    // This runs only once, because battleProgress moves to 3. The reminder
                    // coroutine starts together with Lazarus's turn.
                    if (battleProgress == 2)
                    {
                        lazarus.SpeakMessage("I've got your back.");
                        battleProgress++;

                        StartCoroutine(LazarusReminderSequence());
                    }
            }
            else
            {
                // Counted for every unit except Lazarus, but not while the ending runs, since that
                // returns earlier.
                turnCount++;
            }
        }

        private IEnumerator LazarusReminderSequence()
        {
            int progress = 0;
            float timer = 0;
            // Runs only while Lazarus is the current player unit and stops on the first frame he
            // is not. Lines play at 5, 15 and 30 seconds, then the timer resets and "Guide my
            // blade!" repeats every 11 seconds. During the ending the timer keeps counting, but
            // nothing is said.
            while(BattleManager.instance.CurrentPlayerUnit == lazarusUnit)
            {
                timer += Time.deltaTime;

                if (!BattleEnding)
                {
                    if (timer > 5 && progress == 0)
                    {
                        lazarus.SpeakMessage("Healing or damage?");
                        progress++;
                    }
                    if (timer > 15 && progress == 1)
                    {
                        lazarus.SpeakMessage("Pick a move for me.[w:0.4] We've got this.");
                        progress++;
                    }
                    if (timer > 30 && progress == 2)
                    {
                        lazarus.SpeakMessage("I can still use my moves while you're fighting!");
                        progress++;
                        timer = 0;
                    }
                    if (timer > 11 && progress >= 3)
                    {
                        timer = 0;
                        lazarus.SpeakMessage("Guide my blade!");
                    }
                }
                yield return new WaitForEndOfFrame();
            }
        }

        public IEnumerator ReviveSequence()
        {
            // A call made while a revive is running returns at once, so only one revive runs at a
            // time. The flag also pauses Update and all pre-turn sequences.
            if (reviveSequence)
                yield break;

            reviveSequence = true;
            // Irving's AI fighter is stopped for the revive. It is switched back on at the end,
            // together with Chandrelle's player fighter controller.
            irvingUnit.GetComponent<FlashbackFighter.AIFighterController>().enabled = false;

            chandrelleUnit.anim.Play("die", 1);
            chandrelleUnit.anim.SetTrigger("fightdie");

            yield return new WaitForSeconds(2f);
            while (irving.isSpeaking)
                yield return new WaitForEndOfFrame();

            // The first revive uses one line and every later revive the other.
            if (failCount == 0)
                irving.SpeakMessage("[e:Happy]Not yet.[w:0.5] This is too much fun!");
            else
                irving.SpeakMessage("[e:Happy]Heh.[w:0.4] A little more!");

            while (irving.isSpeaking)
                yield return new WaitForEndOfFrame();

            // Chandrelle gains 100 health before her revive animation plays.
            chandrelleUnit.info.GainHealth(100);
            irvingUnit.anim.SetTrigger("FastCast");
            chandrelleUnit.anim.SetTrigger("fightrevive");

            yield return new WaitForSeconds(2f);
            irvingUnit.GetComponent<FlashbackFighter.AIFighterController>().enabled = true;
            chandrelleUnit.GetComponent<FlashbackFighter.PlayerFighterController>().enabled = true;

            failCount++;
            reviveSequence = false;
        }

        private void SpeakMessage1()
        {
            chandrelle.SpeakMessage("[e:Quiet]Well[w:0.3][e:Calm] that makes things[w:0.3] difficult.");
        }

        private void SkipTurn()
        {
            chandrelleUnit.SkipTurn();
        }

        private void SetFightMode(bool modeEnabled)
        {
            // Covers every unit in AllUnits that has a BattleUnitFighter and skips the rest.
            foreach (BattleUnit unit in BattleManager.instance.AllUnits)
            {
                BattleUnitFighter fighter = unit.GetComponent<BattleUnitFighter>();
                if (fighter != null)
                    fighter.SetFightingModeEnabled(modeEnabled);
            }
        }

        private IEnumerator EndSequence()
        {
            //Announce that we are here, so the sequence can't be manually killed
            battleEnding = true;
            // Going from stage 5 to 6 also makes BattleEnding true. Setting battleEnding covers an
            // end that starts from any other stage.
            battleProgress++;

            //First sound: Shards break off the ship
            BattleCameraController.instance.ShakeCamera(0.12f, 0.05f, 20f, 2.5f);
            AudioController.Instance.StopLoop();
            AudioController.Instance.PlaySound("Kraken_ShipCrash");

            // The background spawner and the tentacle are optional, and a missing one is skipped.
            BackgroundFighterSpawner mistyFighterSpawner = Object.FindObjectOfType<BackgroundFighterSpawner>();
            if (mistyFighterSpawner != null)
                mistyFighterSpawner.enabled = false;

            GameObject tentacle = GameObject.Find("Tentacle");
            if (tentacle != null)
                tentacle.GetComponent<Animation>().Play();

            // Fight mode is switched off and the AI is told of its defeat before the closing
            // dialogue.
            SetFightMode(false);
            irvingUnit.GetComponent<AIBattleIrving>().OnDefeated();

            yield return new WaitForSeconds(1f);

            CharacterFace chandrelleFace = chandrelle.GetComponentInChildren<CharacterFace>();
            if (chandrelleFace != null)
                chandrelleFace.SetEmotion(CharacterFace.Emotion.Quiet);

            yield return new WaitForSeconds(1.5f);


            AudioController.Instance.StopLoop();

            yield return new WaitForSeconds(1.75f);
            irving.SpeakMessage("What was that?");

            while (irving.isSpeaking)
                yield return new WaitForEndOfFrame();

            yield return new WaitForSeconds(1f);
            
            float mistOpacity = 1f;
            // Mist1 and Mist2 must exist and have a _TintColor. mistOpacity falls from 1 at 0.75
            // per second until it reaches 0.5 or less, which takes about 0.67 seconds. Each mist's
            // starting alpha is scaled by it, so the mists end at about half their original
            // opacity.
            Renderer mist1 = GameObject.Find("Mist1").GetComponent<Renderer>();
            Renderer mist2 = GameObject.Find("Mist2").GetComponent<Renderer>();
            float m1Opacity = mist1.material.GetColor("_TintColor").a;
            float m2Opacity = mist2.material.GetColor("_TintColor").a;
            while (mistOpacity > 0.5f)
            {
                mistOpacity -= Time.deltaTime * 0.75f;
                mist1.material.SetColor("_TintColor", new Color(1, 1, 1, m1Opacity * mistOpacity));
                mist2.material.SetColor("_TintColor", new Color(1, 1, 1, m2Opacity * mistOpacity));
                yield return new WaitForEndOfFrame();
            }
            lazarus.SpeakMessage("[e:Quiet]The fog is clearing.");
            while (lazarus.isSpeaking)
                yield return new WaitForEndOfFrame();

            yield return new WaitForSeconds(1.5f);
            irving.SpeakMessage("That is a[w:0.2] [p]major[w:0.2] buzzkill.");
            while (irving.isSpeaking)
                yield return new WaitForEndOfFrame();

            yield return new WaitForSeconds(0.5f);
            irving.SpeakMessage("I[w:0.3] can't be seen here.[w:0.3] So farewell Chandrelle.[w:0.3] [e:Happy]Heh.");
            while (irving.isSpeaking)
                yield return new WaitForEndOfFrame();

            yield return new WaitForSeconds(0.5f);
            irving.SpeakMessage("[e:Happy]Say hi to Vallamir for me.");
            while (irving.isSpeaking)
                yield return new WaitForEndOfFrame();

            yield return new WaitForSeconds(0.5f);

            AudioController.Instance.PlaySound("glitch");
            BattleCameraController.instance.Effects.GlitchScreen(0.25f);
            // Irving's health is set to zero directly and his object is hidden. The first party
            // entry's saved mana lock is cleared, and the completion flag is recorded.
            irvingUnit.info.currentHealth = 0;
            irving.gameObject.SetActive(false);
            GameData.SorceressData.partyData[0].manaDisabled = false;
            GameData.SorceressData.AddFlag("IrvingBattleCompleted");

            // These three are set with no yield between them, so no frame sees battleEnding false
            // without battleEnded true. int.MaxValue matches no stage case, but it still counts as
            // past stage 1 for Chandrelle's turn skip.
            battleEnding = false;
            battleProgress = int.MaxValue;
            battleEnded = true;

            yield break;
        }
    }
}
