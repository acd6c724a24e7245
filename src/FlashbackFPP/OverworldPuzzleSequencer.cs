/*
 * Scripts the overworld scene around a mechanic NPC. Start hides both code blocks and turns off
 * pausing, and the public coroutines stage the first block's reveal, the door opening and the gate
 * opening. DoorOpen and GateOpen each lock pausing and puzzles and swap a sprite to its open
 * version. They then run dialogue events in turn, walking the mechanic between them and waiting
 * for each dialogue to end before going on. DoorOpen ends by replacing the first block in its slot
 * with the second, and GateOpen ends the scene after a white fade.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFPP
{
    public class OverworldPuzzleSequencer : CodePuzzleSequencer
    {
        [Header("Overworld")]
        [SerializeField]
        private CodeBlock firstBlock;

        [SerializeField]
        private CodeBlock secondBlock;

        [SerializeField]
        private CodeSlot slot;

        [SerializeField]
        private GameEntity mechanic;

        [SerializeField]
        private GameEntity slime;

        [SerializeField]
        private SpriteRenderer door;

        [SerializeField]
        private Sprite openDoorSprite;

        [SerializeField]
        private SpriteRenderer gate;

        [SerializeField]
        private Sprite openGateSprite;

        [SerializeField]
        private NodeSwitch firstNodeSwitch;

        protected override void Start()
        {
            base.Start();

            firstBlock.gameObject.SetActive(false);
            secondBlock.gameObject.SetActive(false);
            GamePanel.instance.CanPause = false;
        }

        protected override void Update()
        {
            if (InGameOptions.Paused) { return; }
            base.Update();

            // This is checked every frame, so TriggerSequence is called on each frame while the
            // switch is active and set to path 1.
            if (firstNodeSwitch.gameObject.activeInHierarchy && firstNodeSwitch.ActivePathIsPath1)
            {
                TriggerSequence("SwitchMechanicVO");
            }
        }

        /// <summary>
        /// Left empty and without a call to base, so the base audio mixing reset does nothing in
        /// this scene.
        /// </summary>
        protected override void ResetAudioMixing()
        {

        }

        /// <summary>
        /// Waits 0.5 s, shows the first block with a sound, and allows pausing only after another
        /// 0.5 s.
        /// </summary>
        public IEnumerator ActivateFirstBlock()
        {
            yield return new WaitForSeconds(0.5f);
            firstBlock.gameObject.SetActive(true);

            AudioController.Instance.PlaySound("FPP_CodeBlock_Appear");
            yield return new WaitForSeconds(0.5f);
            GamePanel.instance.CanPause = true;
        }

        public IEnumerator DoorOpen()
        {
            AudioController.Instance.StopLoop();
            GamePanel.instance.CanPause = false;
            NodesPanel.instance.PuzzlesAllowed = false;
            door.sprite = openDoorSprite;
            AudioController.Instance.PlaySound("Door_Close");
            // Enables the mechanic's first child, then gives its movement a rightward input
            // followed right away by a zero input.
            mechanic.transform.GetChild(0).gameObject.SetActive(true);
            var mechanicNPC = mechanic.GetComponentInChildren<FlashbackSorceress.OverworldMovement>();
            mechanicNPC.Move(Vector2.right * 0.1f);
            mechanicNPC.Move(Vector2.zero);

            yield return new WaitForSeconds(1.5f);

            var mechanicSpeaker = mechanic.GetComponentInChildren<DialogueSpeaker>();
            DialogueHandler.instance.RunEventById("FlashbackFPPMechanic1", new List<DialogueSpeaker>() { mechanicSpeaker });
            // WaitWhile holds until the dialogue handler reports no interaction, so the walk below
            // never starts during the dialogue.
            yield return new WaitWhile(() => DialogueHandler.instance.interactionOccurring);

            // The mechanic walks 1 unit down and then 6 units right, and each walk finishes before
            // the next starts.
            yield return StartCoroutine(mechanicNPC.MoveVerticalTo(mechanicNPC.transform.position.y - 1f));
            yield return StartCoroutine(mechanicNPC.MoveHorizontalTo(mechanicNPC.transform.position.x + 6.0f));

            DialogueHandler.instance.RunEventById("FlashbackFPPMechanic2", new List<DialogueSpeaker>() { mechanicSpeaker });

            yield return new WaitWhile(() => DialogueHandler.instance.interactionOccurring);
            yield return new WaitForSeconds(0.5f);

            // The second block takes the first block's position before it is shown. The slot is
            // cleared before the second block occupies it, and then the code panel is told a block
            // was removed.
            secondBlock.transform.position = firstBlock.transform.position;
            firstBlock.gameObject.SetActive(false);
            secondBlock.gameObject.SetActive(true);
            slot.Clear();
            slot.Occupy(secondBlock);
            CodePanel.instance.OnBlockRemoved();

            GamePanel.instance.CanPause = true;
            NodesPanel.instance.PuzzlesAllowed = true;
        }

        public IEnumerator GateOpen()
        {
            var mechanicNPC = mechanic.GetComponentInChildren<FlashbackSorceress.OverworldMovement>();
            var mechanicSpeaker = mechanic.GetComponentInChildren<DialogueSpeaker>();

            GamePanel.instance.CanPause = false;
            NodesPanel.instance.PuzzlesAllowed = false;
            gate.sprite = openGateSprite;

            AudioController.Instance.PlaySound("door_locked");
            yield return new WaitForSeconds(2.5f);

            DialogueHandler.instance.RunEventById("FlashbackFPPMechanic3", new List<DialogueSpeaker>() { mechanicSpeaker });
            yield return new WaitWhile(() => DialogueHandler.instance.interactionOccurring);
            // The mechanic walks 4.5 units right before the next dialogue, then 2.5 right and 1.5
            // up after it.
            yield return StartCoroutine(mechanicNPC.MoveHorizontalTo(mechanicNPC.transform.position.x + 4.5f));

            DialogueHandler.instance.RunEventById("FlashbackFPPMechanic4", new List<DialogueSpeaker>() { mechanicSpeaker });
            yield return new WaitWhile(() => DialogueHandler.instance.interactionOccurring);

            yield return StartCoroutine(mechanicNPC.MoveHorizontalTo(mechanicNPC.transform.position.x + 2.5f));
            yield return StartCoroutine(mechanicNPC.MoveVerticalTo(mechanicNPC.transform.position.y + 1.5f));

            AudioController.Instance.PlaySound("battle_start");
            FPPCodeCameraController.instance.Effects.FadeIn(Color.white, 3f, true);
            // Both entities are paused during the fade. OnSceneCompleted runs 1 s later, and the
            // battle loop is set only after it.
            mechanic.SetPaused(true);
            slime.SetPaused(true);

            yield return new WaitForSeconds(1f);
            OnSceneCompleted();
            AudioController.Instance.SetLoop("sorceress_battle_temp");
        }
    }
}
