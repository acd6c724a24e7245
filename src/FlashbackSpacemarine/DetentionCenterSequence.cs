/*
 * Runs a detention-center escape. On each unpaused frame, Update polls cellLocks; once none
 * reports Locked, it sets cellUnlocked and starts CellUnlocked a single time. That coroutine
 * disables the locks' colliders, stops the music, removes sado and the floor, lowers giantFace,
 * activates the specter and enables the escape triggers. Each public coroutine is one scripted
 * beat of the scene. After the cells unlock, a player death plays a sound and loads the dark
 * forest scene, while EscapeExit sets a flag and loads the artifact room.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility;

namespace FlashbackSpacemarine {
	public class DetentionCenterSequence : SpacemarineSequencer {
		[Header("Detention Center")]
		[SerializeField] private AudioSource sadoAudio;
		
		[SerializeField] private List<DoorLock> cellLocks;
		[SerializeField] private AutoRotate dial;
		[SerializeField] private GameObject sado;
		[SerializeField] private GameObject giantFace;
		[SerializeField] private GameObject floor;
		[SerializeField] private DoorLock cellsDoorLock;
		[SerializeField] private List<SpriteRenderer> lockRays;

		[SerializeField] private AudioClip sadoEscapeTrack;

		[SerializeField] private SpecterEnemy specter;
		
		[SerializeField] private GameObject dannyOnlineTrigger;
		[SerializeField] private GameObject waypointsParent;
		[SerializeField] private GameObject prisonersComplainTrigger;
		[SerializeField] private GameObject escapeExitTrigger;
		
		/// <summary>
		/// Once true it stays true; it stops CellUnlocked from starting a second time and changes
		/// what OnPlayerDeath does.
		/// </summary>
		private bool cellUnlocked;

		protected override void Start() {
			base.Start();
			
			ButlerFaceDoor();
		}

		protected override void Update() {
			// While paused, Update returns before base.Update, so the base update is skipped as
			// well.
			if (InGameOptions.Paused) return;
			base.Update();

			if (!cellUnlocked) {
				var allUnlocked = true;
				// An empty cellLocks list counts as fully unlocked, so the sequence would start on
				// the first unpaused frame.
				foreach (var doorLock in cellLocks) {
					if (doorLock.Locked) allUnlocked = false;
				}

				if (allUnlocked) {
					cellUnlocked = true;
					StartCoroutine(CellUnlocked());
				}
			}
		}

		public override bool OnPlayerDeath() {
			// Returns true while the cells are still locked; after they unlock, it starts the
			// ending and returns false.
			if (cellUnlocked) StartCoroutine(DoEndScene());
			return !cellUnlocked;
		}

		private void ButlerFaceDoor() {
			// The first ally is taken as the butler, both here and in two other places; an empty
			// Allies list throws on this index.
			var butler = SquadManager.instance.Allies[0];
			butler.ForceLookTarget(new Vector2(0f, 10f));
		}

		public IEnumerator ButlerUnlockCells() {
			var butler = SquadManager.instance.Allies[0];
			butler.ForceLookTarget(cellsDoorLock.transform.position);
			
			SpacemarineDialogueHandler.Instance.RunEventById("FlashbackDetentionCenterUnlock", TransmissionPositions.Top);
			yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);
			
			yield return new WaitForSeconds(2f);
			// The door unlocks 2 s after the transmission ends, and the lock rays are turned green
			// at the same moment.
			cellsDoorLock.SetLocked(false);
			foreach (var lockRay in lockRays) {
				lockRay.color = TextColorUtil.GREEN_COLOR;
			}
			
			butler.ClearLookTarget();
		}

		public IEnumerator EnterCells() {
			ChangeCameraBounds();
			SpacemarineCameraController.instance.Effects.SetFadeScreenAlpha(0.75f);
			SpacemarineCameraController.instance.Effects.FadeIn(Color.white, 0.01f, false);
			sadoAudio.gameObject.SetActive(true);
			
			SpacemarineDialogueHandler.Instance.RunConcurrentEvent("FlashbackCellsDragon", TransmissionPositions.SingleTopLeft);
			yield return new WaitForSeconds(3f);
			SpacemarineDialogueHandler.Instance.RunConcurrentEvent("FlashbackCellsVurm", TransmissionPositions.SingleBottomRight);
			yield return new WaitForSeconds(2f);
			SpacemarineDialogueHandler.Instance.RunConcurrentEvent("FlashbackCellsAlligator", TransmissionPositions.SingleTopRight);
			// The remaining bottom-left slot is opened with the "Dummy" id, so all four single
			// positions are in use.
			SpacemarineDialogueHandler.Instance.SetTransmissionOpen("Dummy", TransmissionPositions.SingleBottomLeft, true);
		}

		public IEnumerator EnterSadoCell() {
			SpacemarineCameraController.instance.SetBaseZoom(6f, 1f);
			// Each call raises the volume by 0.5; AudioSource volume is limited to the range 0 to
			// 1.
			sadoAudio.volume += 0.5f;
			yield break;
		}

		private IEnumerator CellUnlocked() {
			foreach (var doorLock in cellLocks) {
				// The colliders are switched off at once, before the first wait.
				doorLock.GetComponent<Collider2D>().enabled = false;
			}
			
			yield return new WaitForSeconds(1f);
			dial.enabled = false;
			AudioController.Instance.PlaySound("rock_thump");
			
			SpacemarineDialogueHandler.Instance.StopAllConcurrentEvents();

			AudioController.Instance.StopLoop();
			sadoAudio.Pause();
			yield return new WaitForSeconds(3.5f);
			
			AudioController.Instance.PlaySound("Door_Missing");
			sado.SetActive(false);

			yield return new WaitForSeconds(3.5f);
			AudioController.Instance.PlaySound("Door_Missing");
			floor.SetActive(false);
			giantFace.SetActive(true);
			
			yield return new WaitForSeconds(1.25f);
			
			// The top bound is moved to the fixed point (11.3, 11.7) just before giantFace moves.
			SpacemarineCameraController.instance.TopBoundsMarker.position = new Vector2(11.3f, 11.7f);
			AudioController.Instance.PlaySound("Sado_HandsIn");
			// This shifts the LerpPosition target 35 units down instead of moving the object
			// directly.
			giantFace.GetComponent<LerpPosition>().Position += Vector2.down * 35;
			SpacemarineCameraController.instance.StartCameraShake(0.1f, 0.075f);

			yield return new WaitForSeconds(1f);
			specter.gameObject.SetActive(true);

			yield return new WaitForSeconds(0.75f);
			SpacemarineDialogueHandler.Instance.RunEventById("FlashbackDetentionCenterRun", TransmissionPositions.Bottom);
			yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);

			// The music paused earlier is replaced by the escape track and started from the
			// beginning.
			sadoAudio.clip = sadoEscapeTrack;
			sadoAudio.gameObject.SetActive(true);
			sadoAudio.Play();
			
			dannyOnlineTrigger.SetActive(true);
			prisonersComplainTrigger.SetActive(true);
			escapeExitTrigger.SetActive(true);
			waypointsParent.SetActive(false);
			
			var butler = SquadManager.instance.Allies[0];
			butler.gameObject.SetActive(false);
		}

		public IEnumerator DannyBackOnline() {
			DannyGenerator.instance.TurnOn();
			AudioController.Instance.PlaySound("Laboratory_Light");
			yield break;
		}

		public IEnumerator PrisonersComplain() {
			SpacemarineDialogueHandler.Instance.RunConcurrentEvent("FlashbackCellsAlligator2", TransmissionPositions.SingleTopRight);
			yield return new WaitForSeconds(4f);
			SpacemarineDialogueHandler.Instance.RunConcurrentEvent("FlashbackCellsDragon2", TransmissionPositions.SingleTopLeft);
			yield return new WaitForSeconds(2f);
			SpacemarineDialogueHandler.Instance.RunConcurrentEvent("FlashbackCellsVurm2", TransmissionPositions.SingleBottomRight);
		}

		public IEnumerator EscapeExit() {
			GameData.SpacemarineData.AddFlag("EscapedDetentionCenter");
			SceneLoader.Load("flashback_spacemarine_artifactroom");
			yield break;
		}

		private void ChangeCameraBounds() {
			var topMarker = SpacemarineCameraController.instance.TopBoundsMarker;
			// The top marker is moved to 0.5 below the current bottom bound, and the bottom marker
			// drops by 70.2; for example, with BottomBound at -10, the top marker's y becomes
			// -10.5.
			topMarker.position = new Vector2(topMarker.position.x, SpacemarineCameraController.instance.BottomBound - 0.5f);
			SpacemarineCameraController.instance.BottomBoundsMarker.position += Vector3.down * 70.2f;
		}

		private IEnumerator DoEndScene() {
			var sound = AudioController.Instance.PlaySound("Sado_Hands 1");
			// The sound is kept alive so that it plays through the dark forest load.
			DontDestroyOnLoad(sound.gameObject);
			yield return new WaitForEndOfFrame();
			
			SceneLoader.Load("flashback_spacemarine_darkforest");
		}
	}
}
