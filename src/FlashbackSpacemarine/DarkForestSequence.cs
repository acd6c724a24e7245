/*
 * Runs a flashback that starts aboard a ship, moves into a forest, and continues into a
 * conversation on a second dialogue system before handing off to the next scene. Start calls
 * ConfigureScene, which hides the forest, pins the camera, clears the player's weapon both on the
 * humanoid and in GameData, and locks the squad. IntroDialogue fades in from black, plays the ship
 * memory, and then calls SwitchToForest to swap environments and unlock movement. MeetWeaselKid
 * switches to regularDialogueHandler for two conversations, walks the butler down to the group,
 * switches back, and starts an async load of the artifact room that it completes after a final
 * transmission.
 */
using System.Collections;
using UnityEngine;
using Utility;

namespace FlashbackSpacemarine {
	public class DarkForestSequence : SpacemarineSequencer {
		[Header("Dark Forest")]
		[SerializeField] private Humanoid janitor;
		[SerializeField] private Humanoid mojison;
		[SerializeField] private Humanoid weaselKid;
		[SerializeField] private Humanoid butler;
		[SerializeField] private GameObject ship;
		[SerializeField] private GameObject forestEnvironment;
		[SerializeField] private DialogueHandler spacemarineDialogueHandler;
		[SerializeField] private DialogueHandler regularDialogueHandler;
		[SerializeField] private GameObject mist;

		protected override void Start() {
			base.Start();
			
			ConfigureScene();
			AudioController.Instance.CrossFadeLoop("Wind_Blow", 0.2f, 0.1f, 1f, 0);
		}

		private void ConfigureScene() {
			forestEnvironment.SetActive(false);
			SpacemarineCameraController.instance.SetBaseZoom(5.75f, 1f);
			SpacemarineCameraController.instance.FocusTarget(Vector2.zero);
			SpacemarineCameraController.instance.MoveDirectlyToIntendedPosition();
			SpacemarineCameraController.instance.DoBoundPosition = false;
			Player.instance.Humanoid.EquippedWeapon = null;
			// Clearing the stored weapon id along with the equipped weapon keeps the empty loadout
			// recorded in GameData.
			GameData.SpacemarineData.playerWeaponId = string.Empty;
			SetSquadLocked(true);
			mojison.UpdateLookPosition(Player.instance.transform.position, true);
			janitor.UpdateLookPosition(Player.instance.transform.position, true);
			// weaselKid is pointed at a spot 10 units straight above its own position, facing away
			// from the player until MeetWeaselKid turns it.
			weaselKid.UpdateLookPosition((Vector2)weaselKid.transform.position + Vector2.up * 10f, true);
		}

		private void SetSquadLocked(bool locked) {
			foreach (var humanoid in SquadManager.instance.Squad) {
				// The chained assignment sets both weaponIdle and torsoLocked to the same value
				// for every squad member.
				humanoid.weaponIdle = humanoid.torsoLocked = locked;
			}
			
			Player.instance.GetComponent<Humanoid>().MovementLocked =  locked;
		}

		private void SwitchToForest() {
			ship.SetActive(false);
			forestEnvironment.SetActive(true);
			SetSquadLocked(false);
			mojison.gameObject.SetActive(false);
			janitor.gameObject.SetActive(false);
			
			SpacemarineCameraController.instance.MoveDirectlyToPlayer();
			SpacemarineCameraController.instance.DoBoundPosition = true;
		}

		public IEnumerator IntroDialogue() {
			// The screen stays fully opaque for 4 s before the fade from black begins.
			SpacemarineCameraController.instance.Effects.SetFadeScreenAlpha(1f);
			yield return new WaitForSeconds(4f);
			
			SpacemarineCameraController.instance.Effects.FadeIn(Color.black, 0.05f);
			yield return new WaitForSeconds(2f);
			SpacemarineDialogueHandler.Instance.RunEventById("FlashbackShipMemory1");
			yield return new WaitWhile(() => SpacemarineDialogueHandler.Instance.interactionOccurring);
			
			AudioController.Instance.PlaySound("Door_Missing");
			SwitchToForest();
			
			SpacemarineDialogueHandler.Instance.RunEventById("FlashbackShipMemory2");
		}

		public IEnumerator MeetWeaselKid() {
			Player.instance.Humanoid.MovementLocked = true;
			weaselKid.UpdateLookPosition(Player.instance.transform.position, true);
			yield return new WaitWhile(() => SpacemarineDialogueHandler.Instance.interactionOccurring);
			
			// The camera focus takes its x from the forest environment and its y from 3 units
			// above the player.
			var focusTarget = new Vector2(forestEnvironment.transform.position.x, Player.instance.transform.position.y + 3f);
			SpacemarineCameraController.instance.FocusTarget(focusTarget);
			yield return new WaitForSeconds(1.25f);
			
			regularDialogueHandler.gameObject.SetActive(true);
			// The regular handler is activated and initialized before DialogueHandler.instance is
			// used for the conversation events.
			regularDialogueHandler.Initialize();
			DialogueHandler.instance.RunEventById("FlashbackConspiracy1", 
				weaselKid.GetComponentInChildren<DialogueSpeaker>(),
				Player.instance.GetComponentInChildren<DialogueSpeaker>());
			yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
			yield return new WaitForSeconds(0.5f);
			
			// The butler takes one downward UpdateMovement per frame until its y is at most
			// focusTarget.y + 2; for example, with a focus y of 5 it stops at or just below 7. If
			// it already starts below that height, the loop is skipped, and the zero movement
			// afterwards stops it.
			while (butler.transform.position.y > focusTarget.y + 2f) {
				butler.UpdateMovement(Vector3.down);
				yield return new WaitForEndOfFrame();
			}
			butler.UpdateMovement(Vector3.zero);
			weaselKid.UpdateLookPosition(butler.transform.position, true);

			DialogueHandler.instance.RunEventById("FlashbackConspiracy2", 
				weaselKid.GetComponentInChildren<DialogueSpeaker>(),
				butler.GetComponentInChildren<DialogueSpeaker>(),
				Player.instance.GetComponentInChildren<DialogueSpeaker>());
			
			yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
			AudioController.Instance.SetLoop("Cellar_Ambience");
			AudioController.Instance.PlaySound("Door_Missing");
			
			regularDialogueHandler.gameObject.SetActive(false);
			spacemarineDialogueHandler.gameObject.SetActive(true);
			
			// The fade to black and the removal of the mist and butler happen before the async
			// load begins.
			SpacemarineCameraController.instance.Effects.FadeOut(Color.black, float.MaxValue);
			mist.SetActive(false);
			butler.gameObject.SetActive(false);
			
			yield return new WaitForEndOfFrame();
			// The load is only started here; CompleteAsyncLoad is called at the end, so
			// FlashbackConspiracy3 plays while the load is in progress.
			SceneLoader.StartAsyncLoad("flashback_spacemarine_artifactroom");

			yield return new WaitForSeconds(3f);
			spacemarineDialogueHandler.Initialize();
			SpacemarineDialogueHandler.Instance.RunEventById("FlashbackConspiracy3", TransmissionPositions.Bottom);
			yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
			
			yield return new WaitForSeconds(0.75f);
			var sound = AudioController.Instance.PlaySound("Door_Missing");
			// The door sound is kept alive so that it continues through the scene switch that
			// CompleteAsyncLoad performs.
			DontDestroyOnLoad(sound.gameObject);
			
			SceneLoader.CompleteAsyncLoad();
		}
	}
}
