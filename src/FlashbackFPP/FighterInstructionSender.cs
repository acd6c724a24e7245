/*
 * Drives a fighter from another AI's events. Every unpaused frame, the receiver is sent a
 * horizontal move while it is at least fightDistance from its opponent. Each time the watched slot
 * AI activates a slot, a coroutine waits reactionTime seconds of unpaused time. It then sends the
 * next entry of the instruction list, but only if the fighter is in range and not knocked out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace FlashbackFPP {
	public class FighterInstructionSender : MonoBehaviour {

		[Header("References")]
		[SerializeField]
		private CodeSlotAI aiToReactTo;
		[SerializeField]
		private FighterEntity receiver;

		[Header("Instructions")]
		[SerializeField]
		private List<CodeInstruction> instructions;
		private CodeInstruction moveInstruction;
		private int instructionIndex;

		[Header("Fighter Params")]
		[SerializeField]
		private float fightDistance = 1.5f;
		[SerializeField]
		private float reactionTime = 2f;


		private bool InRange {
			get {
				return Vector2.Distance(receiver.controller.transform.position,
								  	    receiver.opponent.transform.position) < fightDistance;
			}
		}


		private void Awake() {
			moveInstruction = new CodeInstruction();
			moveInstruction.verb = Verb.MoveHorizontal;
			aiToReactTo.SlotActivated += OnSlotActivated;
		}

		private void Update() {
			if (InGameOptions.Paused) {
				return;
			}

			if (!InRange) {
				receiver.ProcessInstruction(moveInstruction);
			}
		}

		private void OnSlotActivated(CodeSlot slot) {
			// Unity cannot start a coroutine on an inactive object, so activations that arrive
			// while this object is disabled are dropped, not queued.
			if (gameObject.activeInHierarchy) {
				StartCoroutine(WaitThenExecute(reactionTime));
			}
		}
		
		private void ExecuteNextInstruction() {
			if (InRange && !receiver.controller.KnockedOut) {
				instructionIndex = CustomMath.IncrementAround(instructionIndex, instructions);
				receiver.ProcessInstruction(instructions[instructionIndex]);
			}
		}

		private IEnumerator WaitThenExecute(float wait) {
			float timer = 0f;
			// Only frames where GamePanel is not paused count towards the wait, so a pause
			// stretches the delay. Update checks the separate InGameOptions.Paused flag.
			while(timer < wait) {
				if (!GamePanel.instance.Paused) {
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}

			ExecuteNextInstruction();
		}
	}
}
