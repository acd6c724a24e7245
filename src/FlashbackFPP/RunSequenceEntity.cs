/*
 * Starts the configured sequence on the CodePuzzleSequencer whenever an instruction with the
 * matching verb arrives; other instructions are ignored.
 */
using UnityEngine;

namespace FlashbackFPP {
	public class RunSequenceEntity : GameEntity {

		[SerializeField]
		private Verb verb;
		[SerializeField]
		private string sequenceId;


		public override void ProcessInstruction(CodeInstruction instruction) {
			if (instruction.verb == verb) {
				CodePuzzleSequencer.instance.TriggerSequence(sequenceId);
			}
		}
	}
}
