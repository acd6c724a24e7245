/*
 * Moves a pointer over a progress bar. Its x follows the obstacle spawner's normalized progress,
 * and its y follows the platformer's height relative to its fall distance. The bar starts lower at
 * local y -7 and slides to -5.7 after 4 s, and OnGameOver repeats that entrance.
 */
using UnityEngine;

namespace FlashbackPlatformer {
	public class BoardingLevelProgressBar : MonoBehaviour {
		[SerializeField] private Transform pointer;
		[SerializeField] private Renderer bar;
		[SerializeField] private RandomObstacleSpawner spawner;

		private const float BASE_Y = 0.44f;

		private void Start() {
			ReShow();
		}

		private void ReShow() {
			transform.localPosition = new Vector3(0f, -7f);
			// Snapping the LerpPosition target to the new position stops it from gliding back
			// toward the old target before MoveIn.
			GetComponent<LerpPosition>().LocalPosition = transform.localPosition;
			CustomCoroutine.WaitThenExecute(4f, MoveIn);
		}

		public void OnGameOver() {
			ReShow();
		}

		private void MoveIn() {
			GetComponent<LerpPosition>().LocalPosition = new Vector2(0f, -5.7f);
		}

		private void Update() {
			if (InGameOptions.Paused) {
				return;
			}

			float progress = spawner.normalizedProgressValue;
			// Maps progress across the bar's world bounds. For example, bounds of -3 to 3 with
			// progress 0.25 give x = -3 + 0.25 × 6 = -1.5.
			float width = bar.bounds.max.x - bar.bounds.min.x;
			float pValue = bar.bounds.min.x + progress * width;
			pointer.transform.position = new Vector2(pValue, pointer.transform.position.y);

			float fallProgress = PlatformerController.instance.transform.position.y / PlatformerController.instance.GetFallDistance();
			// Clamped between BASE_Y and 1, so a height of 0 or below gives 0.44 and a ratio of
			// 0.56 or more pins it at 1. The x set in world space above is kept here as the local
			// x.
			float fallPValue = Mathf.Clamp(BASE_Y + fallProgress, BASE_Y, 1f);
			pointer.transform.localPosition = new Vector2(pointer.transform.localPosition.x, fallPValue);
		}
	}
}
