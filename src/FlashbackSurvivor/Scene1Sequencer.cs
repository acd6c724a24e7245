/*
 * Drives the first scripted battle as a guided tutorial. Start locks the board to one space and
 * hides the unit panel and the end turn button. PreCombatSequence plays the intro dialogue, then
 * CombatBeginsSequence runs TutorialSequence. TutorialSequence walks Rocky and then Rust through
 * one move and one attack each, unlocking single grid spaces, marking them with a glowing tile and
 * moving a fading focus mask between the units. After the first enemy turn begins, it plays an
 * enemy line and hands every control back. OnTargetSelected presses the gore cheat on the final
 * kill, and PostCombatSequence plays the closing dialogue and walks both characters off screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class Scene1Sequencer : SceneSequencer
    {
        [Header("Scene 1 Tutorial")]
        [SerializeField]
        private LinearLerpAlpha focusMask;
        [SerializeField]
        private GameObject tileGlow;
        [SerializeField]
        private Color goldTileColor;
        [SerializeField]
        private Color redTileColor;
        [SerializeField]
        private GameObject unitPanel;
        [SerializeField]
        private GameObject endTurnButton;
        [SerializeField]
        private GridSpace tutorialSpace1;
        [SerializeField]
        private GridSpace tutorialSpace2;
        [SerializeField]
        private GridSpace tutorialSpace3;
        [SerializeField]
        private GridSpace tutorialSpace4;
        [SerializeField]
        private GridSpace tutorialSpace5;
        [SerializeField]
        private List<GridSpace> tutorialAttackSpaces;

        protected override void Start()
        {
            base.Start();
            ConfigureTutorial();
        }

        /// <summary>
        /// Every grid space is disabled except tutorialSpace1, and the reset button is blocked. The
        /// end of TutorialSequence undoes each of these settings.
        /// </summary>
        private void ConfigureTutorial()
        {
            GridManager.instance.SetAllDisabled(true);
            tutorialSpace1.Disabled = false;
            unitPanel.SetActive(false);
            endTurnButton.SetActive(false);
            TurnTracker.instance.ResetButtonBlocked = true;
        }

        protected override IEnumerator PreCombatSequence()
        {
            speakers = GetSpeakersFromIds(speakerIds);
            DialogueHandler.instance.RunEventById("SurvivorFlashbackIntro", speakers);
            // Polls once per frame until the intro dialogue event ends.
            while (DialogueHandler.instance.interactionOccurring)
            {
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForSeconds(1f);
        }

        protected override IEnumerator CombatBeginsSequence()
        {
            yield return StartCoroutine(TutorialSequence());
        }

        private IEnumerator TutorialSequence()
        {
            // Cancel input and camera controls stay off until the last lines of this method.
            UnitManager.instance.AllowCancelInput = false;
            speakers = GetSpeakersFromIds(speakerIds);
            // speakers must follow the order of speakerIds: Rust first, Rocky second, and the
            // speaker of the enemy line third.
            var rust = speakers[0].GetComponent<Unit>();
            var rocky = speakers[1].GetComponent<Unit>();
            SurvivorCameraController.instance.controlsActive = false;
            SurvivorCameraController.instance.MoveTo(Vector2.zero);
            rust.GetComponent<Collider2D>().enabled = false;
            yield return new WaitForSeconds(1.5f);
            tileGlow.SetActive(true);
            tileGlow.transform.position = tutorialSpace1.transform.position;
            SetTileGlowColor(goldTileColor);
            focusMask.transform.position = (Vector2)rocky.transform.position + Vector2.up;
            // Parenting keeps the mask over Rocky as he moves. It is first placed one unit above
            // his position.
            focusMask.transform.SetParent(rocky.transform);
            focusMask.LerpTo(0.75f, 1f);
            yield return new WaitForSeconds(1f);
            speakers[1].SpeakMessage("Here we go.[w:0.3] Gotta keep these creeps away from pops.");
            // Each step waits on the unit's selection state. When Rocky starts choosing a move,
            // the next space is unlocked and marked, and the marker is removed once he stops
            // choosing.
            yield return new WaitUntil(() => rocky.SelectingMoveSpace);
            tutorialSpace2.Disabled = false;
            tutorialSpace2.Activate(GridSpace.Mode.Movement);
            tileGlow.transform.position = tutorialSpace2.transform.position;
            yield return new WaitUntil(() => !rocky.SelectingMoveSpace);
            tileGlow.SetActive(false);
            yield return new WaitUntil(() => rocky.SelectingAttackSpace);
            SurvivorCameraController.instance.MoveTo(Vector2.one);
            tutorialSpace3.Disabled = false;
            tutorialSpace3.Activate(GridSpace.Mode.Attack);
            tileGlow.SetActive(true);
            tileGlow.transform.position = tutorialSpace3.transform.position;
            SetTileGlowColor(redTileColor);
            yield return new WaitUntil(() => rocky.CompletedOrders);
            tileGlow.SetActive(false);
            // Rocky's three spaces are locked again once his orders are done, before Rust's step
            // unlocks tutorialSpace4.
            tutorialSpace1.Disabled = tutorialSpace2.Disabled = tutorialSpace3.Disabled = true;
            yield return new WaitForSeconds(0.5f);
            focusMask.LerpTo(0f, 1f);
            yield return new WaitForSeconds(1f);
            SurvivorCameraController.instance.MoveTo(new Vector2(-1f, 0f));
            focusMask.transform.position = (Vector2)rust.transform.position + Vector2.up;
            focusMask.transform.SetParent(rust.transform);
            focusMask.LerpTo(0.75f, 1f);
            yield return new WaitForSeconds(1f);
            speakers[0].SpeakMessage("[e:Quiet]I hate to see Rocky git beat up,[w:0.3] but he's resilient.");
            yield return new WaitUntil(() => !speakers[0].isSpeaking);
            yield return new WaitForSeconds(0.5f);
            speakers[0].SpeakMessage("[e:Quiet]Me,[w:0.3] I've gotta keep my distance.");
            rust.GetComponent<Collider2D>().enabled = true;
            tutorialSpace4.Disabled = false;
            tileGlow.SetActive(true);
            tileGlow.transform.position = tutorialSpace4.transform.position;
            SetTileGlowColor(goldTileColor);
            yield return new WaitUntil(() => rust.SelectingMoveSpace);
            // Space 4 is locked as soon as Rust starts choosing a move, which leaves space 5 as
            // the unlocked target.
            tutorialSpace4.Disabled = true;
            tutorialSpace5.Disabled = false;
            tutorialSpace5.Activate(GridSpace.Mode.Movement);
            tileGlow.transform.position = tutorialSpace5.transform.position;
            yield return new WaitUntil(() => !rust.SelectingMoveSpace);
            tileGlow.SetActive(false);
            yield return new WaitUntil(() => rust.SelectingAttackSpace);
            focusMask.GetComponent<LerpScale>().Scale = Vector2.one * 20f;
            speakers[0].SpeakMessage("Line 'em up,[w:0.3] knock 'em down.");
            SurvivorCameraController.instance.MoveTo(Vector2.one * 1.1f);
            tileGlow.SetActive(true);
            SetTileGlowColor(redTileColor);
            // tutorialAttackSpaces needs at least five entries. All of them are activated and
            // tinted to show the attack area, but only element 4 has Disabled cleared, and the
            // glow marks it.
            tileGlow.transform.position = tutorialAttackSpaces[4].transform.position;
            tutorialAttackSpaces[4].Disabled = false;
            foreach (GridSpace tutorialAttackSpace in tutorialAttackSpaces)
            {
                tutorialAttackSpace.Activate(GridSpace.Mode.Attack);
                tutorialAttackSpace.GetComponent<SpriteRenderer>().color = tutorialAttackSpace.attackTileColor;
            }
            yield return new WaitUntil(() => rust.CompletedOrders);
            tileGlow.SetActive(false);
            focusMask.LerpTo(0f, 1f);
            // Rust's finished orders end the scripted part, so the whole board is unlocked before
            // the enemy turn.
            GridManager.instance.SetAllDisabled(false);
            yield return new WaitUntil(() => UnitManager.instance.IsEnemyTurn);
            yield return new WaitForSeconds(1.25f);
            // Units stay paused while the enemy line plays and resume after it.
            UnitManager.instance.Paused = true;
            SurvivorCameraController.instance.MoveTo(Vector2.one);
            yield return new WaitForSeconds(1f);
            speakers[2].SpeakMessage("[t:0.05]Go for the scrawny one![w:1][t:0.12] He's got softer bones.[w:0.4]");
            yield return new WaitUntil(() => !speakers[2].isSpeaking);
            yield return new WaitForSeconds(0.5f);
            UnitManager.instance.Paused = false;
            UnitManager.instance.AllowCancelInput = true;
            SurvivorCameraController.instance.controlsActive = true;
            unitPanel.SetActive(true);
            endTurnButton.SetActive(true);
            TurnTracker.instance.ResetButtonBlocked = false;
        }

        /// <summary>
        /// Tints every SpriteRenderer under the glow object, including one on the object itself.
        /// </summary>
        private void SetTileGlowColor(Color c)
        {
            foreach (SpriteRenderer spriteRenderer in tileGlow.transform.GetComponentsInChildren<SpriteRenderer>())
            {
                spriteRenderer.color = c;
            }
        }

        public override void OnTargetSelected(Unit selecting, Unit selected)
        {
            // Example: a friendly attack of 3 damage against a target with 3 health while
            // EnemyTeamCount is 1 presses the gore cheat button, if one exists, and fades out the
            // music loop.
            if (selecting.IsFriendly && UnitManager.instance.EnemyTeamCount == 1 && selecting.stats.AttackDamage >= selected.stats.currentHealth)
            {
                var cheatButton = CheatsHandler.instance.GetCheatButton(CheatType.ExcessiveGore);
                if (cheatButton != null)
                {
                    CheatsHandler.instance.OnCheatButtonPressed(cheatButton);
                }
                AudioController.Instance.FadeOutLoop(float.MaxValue);
            }
        }

        protected override IEnumerator EndingCombatSequence()
        {
            yield return new WaitForSeconds(3f);
        }

        protected override IEnumerator PostCombatSequence()
        {
            yield return new WaitForSeconds(1.5f);
            // The Raider is dropped from speakerIds before speakers is rebuilt, so the post-combat
            // dialogue gets only the remaining speakers.
            speakerIds.Remove("Raider");
            speakers = GetSpeakersFromIds(speakerIds);
            AudioController.Instance.SetLoop("wasteland");
            AudioController.Instance.FadeInLoop(1f, 1f);
            camera.MoveTo(Vector2.zero);
            camera.MoveSpeed = 2f;
            yield return new WaitForSeconds(1f);
            // The two moves run as parallel coroutines, started half a second apart.
            StartCoroutine(MoveThenFace("Survivor", new Vector2(1f, -0.3f), Facing.Left));
            yield return new WaitForSeconds(0.5f);
            StartCoroutine(MoveThenFace("Rocky", new Vector2(-2f, -1.6f), Facing.Right));
            yield return new WaitForSeconds(2f);
            DialogueHandler.instance.RunEventById("SurvivorFlashbackPostCombat", speakers);
            while (DialogueHandler.instance.interactionOccurring)
            {
                yield return new WaitForEndOfFrame();
            }
            MoveOffScreen("Survivor");
            yield return new WaitForSeconds(2.5f);
            MoveOffScreen("Rocky");
            yield return new WaitForSeconds(2f);
        }
    }
}
