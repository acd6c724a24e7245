/*
 * Loads a puzzle scene additively and sets the screen SFX mixer volume to -4. Once loading
 * finishes, every child camera renders into the shared output texture, and the scene root moves to
 * (100, 100). DereferenceRenderTexture detaches the cameras from the texture again.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace FlashbackFPP {
	public class PuzzleScene : MonoBehaviour {

		public static PuzzleScene instance;

		[SerializeField]
		private RenderTexture outputTexture;


		public bool Completed { get; set; }


		public static void LoadPuzzle(string id) {
			SceneLoader.LoadAdditiveScene(id, OnPuzzleLoaded);

			AudioMixerGroup group = AudioController.Instance.GetMixerGroup("FPPAudioMixer", "Screen SFX");
			group.audioMixer.SetFloat("Screen SFX Volume", -4);
		}

		private static void OnPuzzleLoaded() {
			PuzzleScene puzzle = FindObjectOfType<PuzzleScene>();
			puzzle.ConfigureIn3DScene();
		}


		private void Awake() {
			instance = this;
		}

		private void Start() {
		}

		public void SetPuzzleCompleted() {
			Completed = true;
		}

		public void ConfigureIn3DScene() {
			foreach(Camera cam in GetComponentsInChildren<Camera>()) {
				cam.targetTexture = outputTexture;
			}
			transform.position = new Vector2(100, 100);
		}

		public void DereferenceRenderTexture() {
			foreach(Camera cam in GetComponentsInChildren<Camera>()) {
				cam.targetTexture = null;
			}
		}
	}
}
