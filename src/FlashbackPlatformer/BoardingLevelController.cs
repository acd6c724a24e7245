/*
 * Runs the boarding level's scripted intro and its closing jump sequence, and exposes a static
 * instance that is set in Awake. Start calls StartIntro, which delays each spawner and starts a
 * coroutine that locks platformer movement, fixes and freezes the camera, fires the cannon, plays
 * the camera animation, then unlocks movement and enables the platformer's audio. The jump
 * sequence shuts down coins, obstacles, signs and ground scrolling, and forces an invincible,
 * locked run at double speed. It then waits on platformerHitJump, which ContinueJumpSequence sets,
 * before launching the platformer tilted 20 degrees.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackPlatformer {
	public class BoardingLevelController : MonoBehaviour {
		public static BoardingLevelController instance;

		[SerializeField] private List<TimedBehaviour> spawners;
		[SerializeField] private ScrollUV scrollingGround;
		[SerializeField] private List<GameObject> bgHills;
		[SerializeField] private RoadsignSpawner signSpawner;
		[SerializeField] private RandomObstacleSpawner objectSpawner;
		[SerializeField] private GameObject walls;
		[SerializeField] private CoinSpawner coinSpawner;
		
		private bool platformerHitJump;

		private void Awake() {
			instance = this;
		}

		private void Start() {
			StartIntro();
		}

		public void StartIntro() {
			foreach (TimedBehaviour behaviour in spawners) {
				// Pushes each spawner's timer back 5 s, which covers the intro's 3.25 s of
				// scripted waits (0.5 + 1.5 + 1.25).
				behaviour.AddDelay(5f);
			}
			StartCoroutine(DoLevelIntro());
		}

		private IEnumerator DoLevelIntro() {
			PlatformerController.instance.movementLocked = true;
			PlatformingCameraController.instance.transform.position = new Vector3(-40f, 13.5f, -10f);
			PlatformingCameraController.instance.enabled = false;

			yield return new WaitForSeconds(0.5f);
			Cannon.instance.StartLaunch();
			yield return new WaitForSeconds(1.5f);
			PlatformingCameraController.instance.GetComponent<Animation>().Play();
			yield return new WaitForSeconds(1.25f);
			PlatformerController.instance.movementLocked = false;
			PlatformerController.instance.GetComponent<AudioSource>().enabled = true;
		}

		private void StartJumpSequence() {
			StartCoroutine(DoJumpSequence());
		}

		private IEnumerator DoJumpSequence() {
			// Coins stop at once, while obstacles, signs and scrolling run for 2 s more before
			// they are cleared and stopped.
			coinSpawner.enabled = false;
			yield return new WaitForSeconds(2f);
			objectSpawner.ClearAllObjects();
			objectSpawner.enabled = false;
			signSpawner.Stop();
			scrollingGround.enabled = false;
			PlatformingCameraController.instance.GetComponent<Animation>().Play("camera_jump_level4_1");
			walls.SetActive(false);
			PlatformerController.instance.invincible = true;
			PlatformerController.instance.forceMoveRight = true;
			PlatformerController.instance.movementLocked = true;
			// runSpeed is multiplied, so this doubles whatever the current value is rather than
			// setting a fixed speed.
			PlatformerController.instance.runSpeed *= 2f;
			foreach (GameObject hill in bgHills) {
				// Removing the ScrollUV component from each hill stops its scrolling for the rest
				// of the scene.
				Destroy(hill.GetComponent<ScrollUV>());
			}
			// Polled every frame until ContinueJumpSequence sets the flag.
			while (!platformerHitJump) {
				yield return new WaitForEndOfFrame();
			}
			PlatformingCameraController.instance.GetComponent<Animation>().Play("camera_jump_level4_2");
			PlatformerController.instance.Launch();
			PlatformerController.instance.transform.localRotation = Quaternion.Euler(0f, 0f, 20f);
		}

		private void ContinueJumpSequence() {
			platformerHitJump = true;
		}
	}
}
