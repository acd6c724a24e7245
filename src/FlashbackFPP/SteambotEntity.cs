/*
 * A fighter that handles instructions like its base fighter until it gets an Ultimate verb while
 * conscious and active. From then on it ignores every instruction, disables its slot AI, blocks
 * pausing and puzzles, and plays the charge animation. OnUltimateKeyframe hides the forum post and
 * starts a charge that sets moveRight on every unpaused frame. The mouth keyframes open and close
 * the mouth.
 */
using UnityEngine;

namespace FlashbackFPP {
	public class SteambotEntity : FighterEntity {

		[Header("Steambot")]
		[SerializeField]
		private CodeSlotAI slotAI;
		private bool charging;
		private bool startedUltimate;
		private AudioSource chargingAudio;


		private void Update() {
			if (InGameOptions.Paused) {
				return;
			}

			if (charging) {
				moveRight = true;
			}
		}

		public override void ProcessInstruction(CodeInstruction instruction) {
			if (!startedUltimate) {
				switch(instruction.verb) {
					case Verb.Ultimate:
						if (!controller.KnockedOut && controller.gameObject.activeSelf) {
							StartUltimate();
						}
						break;

					default:
						base.ProcessInstruction(instruction);
						break;
				}
			}
		}

		private void StartUltimate() {
			startedUltimate = true;
			slotAI.enabled = false;

			chargingAudio = AudioController.Instance.PlaySound("SteamBoatWillie_Charging");

			controller.anim.SetTrigger("ultimate");
			GamePanel.instance.CanPause = false;
			NodesPanel.instance.PuzzlesAllowed = false;
		}

		private void OnUltimateKeyframe() {
			FPPForumPost.instance.HideEntirely();
			charging = true;
		}

		private void OpenMouthKeyframe() {
			controller.GetComponentInChildren<CharacterMouth>().OpenMouth();
			AudioController.Instance.PlaySound("steambot_blow");
			// Destroying the AudioSource component stops the charging sound when the blow starts.
			if (chargingAudio != null) {
				Destroy(chargingAudio);
			}
		}

		private void CloseMouthKeyframe() {
			controller.GetComponentInChildren<CharacterMouth>().CloseMouth();
		}
	}
}
