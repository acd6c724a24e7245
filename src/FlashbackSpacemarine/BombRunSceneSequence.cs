/*
 * Runs a bomb-planting scene in which each of three columns must be interacted with twice. The
 * first interaction plays a confirmation transmission and sets that column's clicked flag. The
 * second starts PlantedSequence with that column's bomb: it removes the equipped weapon, disables
 * every column interactable and trigger volume, shows the bomb, and starts an endless beep loop
 * that reads its interval from beepTiming. It then plays transmissions while shortening that
 * interval, and finally triggers the explosion and loads the next scene. Once deathEndsScene is
 * set, a player death ends the scene with the same explosion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utility;

namespace FlashbackSpacemarine {
	public class BombRunSceneSequence : SpacemarineSequencer {
		[Header("Bomb Run Scene")]
		[SerializeField] private GameObject plantedBomb1;
		[SerializeField] private GameObject plantedBomb2;
		[SerializeField] private GameObject plantedBomb3;
		[SerializeField] private List<InteractableObject> columnInteractables;
		[SerializeField] private List<Collider2D> triggerVolumes;
		[SerializeField] private GameObject explosionMask;

		/// <summary>
		/// One flag per column, set by the first interaction so that the next interaction on the
		/// same column plants the bomb; the flags are never reset.
		/// </summary>
		private bool c1Clicked;
		private bool c2Clicked;
		private bool c3Clicked;

		private bool bombPlanted;
		/// <summary>
		/// Set only after the first planted transmission finishes; from then on OnPlayerDeath ends
		/// the scene instead of stopping coroutines.
		/// </summary>
		private bool deathEndsScene;
		/// <summary>
		/// Seconds between beeps. LoopBeeps reads it on every iteration, so a SetBeepTiming call
		/// takes effect at the next wait; over the sequence it goes from 0.5 to 0.25 to 0.1.
		/// </summary>
		private float beepTiming = 0.5f;

		protected override void Start() {
			base.Start();

			SpacemarineCameraController.instance.SetBaseZoom(5f, 100f);
		}

		/// <summary>
		/// With deathEndsScene false, every coroutine on this component stops, including LoopBeeps
		/// and any running PlantedSequence, and true is returned. Otherwise the explosion plays,
		/// the scene ends and false is returned.
		/// </summary>
		public override bool OnPlayerDeath() {
			if (deathEndsScene) {
				PlayExplosionAudio();
				EndScene();
			} else {
				StopAllCoroutines();
			}

			return !deathEndsScene;
		}

		public IEnumerator Column1Reached() {
			yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);

			// bombPlanted is checked only after the wait, so a bomb planted while an earlier
			// transmission was running suppresses this column's line.
			if (!bombPlanted) {
				SpacemarineDialogueHandler.Instance.RunEventById("FlashbackBombRun3", TransmissionPositions.Bottom);
				yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);
			}
		}

		public IEnumerator Column2Reached() {
			yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);

			if (!bombPlanted) {
				SpacemarineDialogueHandler.Instance.RunEventById("FlashbackBombRun4", TransmissionPositions.Bottom);
				yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);
			}
		}

		public IEnumerator Column3Reached() {
			yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);

			if (!bombPlanted) {
				SpacemarineDialogueHandler.Instance.RunEventById("FlashbackBombRun5", TransmissionPositions.Bottom);
				yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);
			}
		}

		private void EndScene() {
			StartCoroutine(DoEndScene());
		}

		private IEnumerator DoEndScene() {
			explosionMask.SetActive(true);
			// Waiting one frame lets the newly shown explosion mask render before the load starts.
			yield return new WaitForEndOfFrame();
			SceneLoader.Load("flashback_spacemarine_rnd");
		}

		private IEnumerator ConfirmDialogue() {
			SpacemarineDialogueHandler.Instance.Interrupt();
			SpacemarineDialogueHandler.Instance.RunEventById("FlashbackBombRunConfirm", TransmissionPositions.Bottom);
			yield break;
		}

		private IEnumerator PlantedSequence(GameObject plantedBomb, int columnIndex) {
			// The weapon is captured before ThrowWeapon so that the thrown object can still be
			// destroyed afterwards.
			var bomb = Player.instance.Humanoid.EquippedWeapon;
			Player.instance.Humanoid.ThrowWeapon();
			Destroy(bomb.gameObject);

			foreach (var interactable in columnInteractables) {
				interactable.enabled = false;
			}

			foreach (var trigger in triggerVolumes) {
				trigger.enabled = false;
			}
			
			plantedBomb.SetActive(true);
			AudioController.Instance.PlaySound("PlaceItem_Generic 1");

			// LoopBeeps never exits on its own; only StopAllCoroutines or the end of this object
			// stops it.
			StartCoroutine(LoopBeeps());

			bombPlanted = true;
			// Interrupting and then waiting a frame clears any confirmation transmission before
			// the planted event starts.
			SpacemarineDialogueHandler.Instance.Interrupt();
			yield return new WaitForEndOfFrame();
			SpacemarineDialogueHandler.Instance.RunEventById("FlashbackBombRunPlanted", TransmissionPositions.Bottom);


			yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);
			SetBeepTiming(0.25f, plantedBomb);
			deathEndsScene = true;

			// columnIndex picks the event id; for example, column 2 runs
			// "FlashbackBombRunPlantedC2".
			SpacemarineDialogueHandler.Instance.RunEventById("FlashbackBombRunPlantedC" + columnIndex, TransmissionPositions.Bottom);
			yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);
			SetBeepTiming(0.1f, plantedBomb);

			// The explosion comes 2 s after the last transmission, and EndScene follows 0.035 s
			// after the camera pulse.
			yield return new WaitForSeconds(2f);
			PlayExplosionAudio();
			SpacemarineCameraController.instance.ZoomPulse(50f);
			yield return new WaitForSeconds(0.035f);

			EndScene();
		}

		private void PlayExplosionAudio() {
			var explodeSound = AudioController.Instance.PlaySound("Bureau_Explosion_BelowGround");
			// DontDestroyOnLoad keeps the explosion sound playing through the scene load that
			// EndScene starts.
			DontDestroyOnLoad(explodeSound.gameObject);
		}

		private void SetBeepTiming(float timing, GameObject plantedBomb) {
			beepTiming = timing;
			
			// Every AnimatingSprite under the planted bomb gets the beep interval as its
			// animSpeed, so its animation speed follows the same value as the audio beeps.
			var animatedBeepers = plantedBomb.GetComponentsInChildren<AnimatingSprite>();
			foreach (var animatedBeeper in animatedBeepers) {
				animatedBeeper.animSpeed = beepTiming;
			}
		}

		private IEnumerator LoopBeeps() {
			while (true) {
				AudioController.Instance.PlaySound("computer_voice");
				yield return new WaitForSeconds(beepTiming);
			}
		}

		public void OnInteractedColumn1(SendMessageUpInteractable interactable) {
			if (c1Clicked) {
				StartCoroutine(PlantedSequence(plantedBomb1, 1));
			} else {
				StartCoroutine(ConfirmDialogue());
				c1Clicked = true;
			}
		}
		
		public void OnInteractedColumn2(SendMessageUpInteractable interactable) {
			if (c2Clicked) {
				StartCoroutine(PlantedSequence(plantedBomb2, 2));
			} else {
				StartCoroutine(ConfirmDialogue());
				c2Clicked = true;
			}
		}
		
		public void OnInteractedColumn3(SendMessageUpInteractable interactable) {
			if (c3Clicked) {
				StartCoroutine(PlantedSequence(plantedBomb3, 3));
			} else {
				StartCoroutine(ConfirmDialogue());
				c3Clicked = true;
			}
		}
	}
}
