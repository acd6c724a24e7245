/*
 * Plays Louey's dialogue a second after the player occupies this node. If the Ticket upgrade is
 * held when the dialogue ends, a gate opens: the fence is hidden and this node and pastGateNode
 * are linked in both directions. A progress flag records the opening, so Start reopens the gate
 * silently on later loads. Once the gate is open, occupying or leaving the node neither starts nor
 * interrupts any dialogue.
 */
namespace FlashbackSurvivor
{
    using System.Collections;
    using UnityEngine;

    public class LoueyMapNode : MapNode
    {
        [Header("Louey Node")]
        [SerializeField]
        private DialogueSpeaker loueySpeaker = default;

        [SerializeField]
        private GameObject fence = default;

        [SerializeField]
        private MapNode pastGateNode = default;

        private bool gateOpen = false;

        protected override void Start()
        {
            base.Start();

            // This restores an already opened gate from saved progress without replaying the
            // dialogue or the sound.
            if (GameData.SurvivorData.progressFlags.Contains("GateOpen"))
            {
                SetGateOpen();
            }
        }

        public override void OnBecomeOccupied()
        {
            base.OnBecomeOccupied();

            if (!gateOpen)
            {
                StartCoroutine(DialogueSequence());
            }
        }

        public override void OnBecomeUnoccupied()
        {
            base.OnBecomeUnoccupied();

            // Once the gate is open no sequence is started, so there is nothing here to interrupt.
            if (!gateOpen)
            {
                DialogueHandler.instance.Interrupt();
                StopAllCoroutines();
            }
        }

        private IEnumerator DialogueSequence()
        {
            yield return new WaitForSeconds(1f);

            if (HasTicket())
            {
                DialogueHandler.instance.RunEventById("FlashbackMapLouey2", loueySpeaker);
            }
            else
            {
                DialogueHandler.instance.RunEventById("FlashbackMapLouey1", loueySpeaker);
            }

            yield return new WaitWhile(() => DialogueHandler.instance.interactionOccurring);

            // The Ticket is checked again after the dialogue. If the player has it, the flag is
            // saved before the gate opens.
            if (HasTicket())
            {
                AudioController.Instance.PlaySound("rock_thump");
                GameData.SurvivorData.progressFlags.Add("GateOpen");
                SetGateOpen();
            }
        }

        private void SetGateOpen()
        {
            fence.SetActive(false);
            // The links are added on both nodes so movement works in either direction. Callers
            // reach this only from Start or while gateOpen is false, which keeps the links from
            // being added twice.
            pastGateNode.connectedNodes.Add(this);
            connectedNodes.Add(pastGateNode);
            gateOpen = true;
        }

        private bool HasTicket()
        {
            return GameData.SurvivorData.HasUpgradeOfType(UpgradeType.Ticket);
        }
    }
}
