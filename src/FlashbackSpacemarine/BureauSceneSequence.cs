/*
 * Plays a scripted scene that swaps a compound layout for a bureau layout partway through the
 * dialogue, then destroys it with an explosion. Start hides the bureau objects and focuses the
 * camera. MainScene freezes the player, sends the squad to a waypoint with everyone looking at the
 * irving humanoid, and alternates dialogue-handler events with timed lines from irvingDialogue.
 * Each step waits for the handler's interactionOccurring or the speaker's isSpeaking to clear
 * before the next one starts. The scene ends with an explosion sound, three rounds of camera
 * shake, a white fade and a scene switch through FlashbackManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utility;

namespace FlashbackSpacemarine {
	public class BureauSceneSequence : SpacemarineSequencer {
		[Header("Bureau Scene")]
		[SerializeField] private List<GameObject> compoundObjects;
		[SerializeField] private List<GameObject> bureauObjects;
		[SerializeField] private Transform corpse1;
		[SerializeField] private Transform corpse2;

		[SerializeField] private Humanoid irving;
		[SerializeField] private Waypoint waypoint;
		[SerializeField] private GameObject irvingHead;
		[SerializeField] private DialogueSpeaker irvingDialogue;

		protected override void Start() {
			base.Start();
			
			SetBureauShown(false);
			SpacemarineCameraController.instance.FocusTarget(new Vector2(0, -6.5f));
		}

		public IEnumerator MainScene() {
			AudioController.Instance.FadeOutLoop(3f);
			
			SpacemarineCameraController.instance.FocusTarget(new Vector2(0, -2f));
			// The squad movement runs as its own coroutine and is not waited on, so the squad
			// walks while the first dialogue plays.
			StartCoroutine(SquadManager.instance.MoveSquadToWaypoint(waypoint, false));
			foreach (var allyAI in SquadManager.instance.Allies) {
				allyAI.ForceLookTarget(irving.transform.position);
			}
			Player.instance.Humanoid.FreezeMovement();
			Player.instance.Humanoid.weaponIdle = true;
			Player.instance.ForceLookTarget(irving.transform.position);

			SpacemarineDialogueHandler.Instance.RunEventById("FlashbackBureau1");

			yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);

			// The layout swap waits until FlashbackBureau1 has finished; ReplaceCorpses then moves
			// corpse1 and corpse2 onto existing DeadBody positions.
			SetBureauShown(true);
			ReplaceCorpses();

			yield return new WaitForSeconds(3f);

			SpacemarineDialogueHandler.Instance.RunEventById("FlashbackBureau2");

			yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);

			yield return new WaitForSeconds(0.5f);
			SwitchIrvingHead(true);

			yield return new WaitForSeconds(1f);
			// Each line waits until isSpeaking clears and then pauses for a fixed time, so the
			// pacing is the speech length plus these pauses.
			irvingDialogue.SpeakMessage("I'm talking to [p]you.[w:0.3]");
			yield return new WaitUntil(() => !irvingDialogue.isSpeaking);
			yield return new WaitForSeconds(0.8f);
			irvingDialogue.SpeakMessage("This isn't Vicious Galaxy,[w:0.4] you moron.");
			yield return new WaitUntil(() => !irvingDialogue.isSpeaking);
			yield return new WaitForSeconds(0.45f);
			irvingDialogue.SpeakMessage("These[w:0.3][p] brigands[w:0.3] have fooled you into striking [w:0.3][c:U]The[w:0.2] Gameworks[w:0.2][c:B]...");
			yield return new WaitUntil(() => !irvingDialogue.isSpeaking);
			yield return new WaitForSeconds(0.35f);
			irvingDialogue.SpeakMessage("The very [p][t:0.12]facility[w:0.2][t:0] that produces the games that you so cherish.");
			yield return new WaitUntil(() => !irvingDialogue.isSpeaking);
			yield return new WaitForSeconds(0.7f);
			irvingDialogue.SpeakMessage("Boy,[w:0.4] you sure helped them kill a lot of game characters.");
			yield return new WaitUntil(() => !irvingDialogue.isSpeaking);
			yield return new WaitForSeconds(0.35f);
			irvingDialogue.SpeakMessage("87 Groondas,[w:0.4] 102 Moglees,[w:0.5] a handful of Steambots.[w:0.5] All just doing their job.");
			yield return new WaitUntil(() => !irvingDialogue.isSpeaking);
			yield return new WaitForSeconds(0.55f);
			irvingDialogue.SpeakMessage("And for what?[w:1] You'll have to ask them.");
			yield return new WaitUntil(() => !irvingDialogue.isSpeaking);
			yield return new WaitForSeconds(0.5f);
			SwitchIrvingHead(false);

			yield return new WaitForSeconds(1f);
			SpacemarineDialogueHandler.Instance.RunEventById("FlashbackBureau3");

			yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);
			// FlashbackBureau4 is not waited on; the explosion starts 1 s later, possibly while
			// that event is still running.
			SpacemarineDialogueHandler.Instance.RunEventById("FlashbackBureau4");

			yield return new WaitForSeconds(1f);
			var explodeSound = AudioController.Instance.PlaySound("Bureau_Explosion_AboveGround");
			// The explosion sound is kept alive so that it continues through the scene change at
			// the end.
			DontDestroyOnLoad(explodeSound.gameObject);

			// The controller is disabled before shaking. Across the three shakes, the first
			// argument rises from 0.02 to 0.08 to 0.2, the second falls from 0.05 to 0.03 to 0.02,
			// and the third rises from 20 to 50 to 100; each shake is stopped before the next
			// starts.
			SpacemarineCameraController.instance.enabled = false;
			SpacemarineCameraController.instance.ShakeCamera(0.02f, 0.05f, 20);

			yield return new WaitForSeconds(1.75f);
			SpacemarineCameraController.instance.StopCameraShake();
			SpacemarineCameraController.instance.ShakeCamera(0.08f, 0.03f, 50);

			yield return new WaitForSeconds(1f);
			SpacemarineCameraController.instance.StopCameraShake();
			SpacemarineCameraController.instance.ShakeCamera(0.2f, 0.02f, 100);

			yield return new WaitForSeconds(0.5f);
			// A near-zero-duration white fade, followed by one frame of waiting, puts the white
			// screen up before NewSceneFromFlashback is called.
			SpacemarineCameraController.instance.Effects.FadeIn(Color.white, 0.0001f, true);
			yield return new WaitForEndOfFrame();
			
			FlashbackManager.instance.NewSceneFromFlashback("flashback_spacemarine_bombrun");
		}

		/// <summary>
		/// Passing true shows the irvingDialogue object and hides irvingHead; passing false does
		/// the reverse, so exactly one of the two is active.
		/// </summary>
		private void SwitchIrvingHead(bool facingUp) {
			irvingHead.gameObject.SetActive(!facingUp);
			irvingDialogue.gameObject.SetActive(facingUp);
		}

		/// <summary>
		/// Compound and bureau objects are always set to opposite states. Only the true case adds
		/// the screen glitch and sound; Start calls it with false to hide the bureau silently.
		/// </summary>
		private void SetBureauShown(bool shown) {
			if (shown) {
				SpacemarineCameraController.instance.Effects.GlitchScreen(0.3f);
				AudioController.Instance.PlaySound("glitch");
			}

			foreach (var obj in compoundObjects) {
				obj.SetActive(!shown);
			}
			foreach (var obj in bureauObjects) {
				obj.SetActive(shown);
			}
		}

		/// <summary>
		/// Which DeadBody ends up at each index follows FindObjectsOfType's order. With no bodies
		/// nothing changes; with one, only corpse1 is moved; any bodies after the second are left
		/// untouched.
		/// </summary>
		private void ReplaceCorpses() {
			var corpses = FindObjectsOfType<DeadBody>();
			if (corpses.Length > 0) {
				corpse1.gameObject.SetActive(true);
				corpse1.transform.position = corpses[0].transform.position;
				corpses[0].gameObject.SetActive(false);
			}
			
			if (corpses.Length > 1) {
				corpse2.gameObject.SetActive(true);
				corpse2.transform.position = corpses[1].transform.position;
				corpses[1].gameObject.SetActive(false);
			}
		}
	}
}
