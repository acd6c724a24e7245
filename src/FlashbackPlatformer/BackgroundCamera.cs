/*
 * An empty component whose Update only returns early while the game is paused.
 */
using UnityEngine;

namespace FlashbackPlatformer {
	public class BackgroundCamera : MonoBehaviour {
		private void Start() {

		}

		private void Update() {
			if (InGameOptions.Paused) {
				return;
			}
		}
	}
}
