/*
 * Plays voice-over clips one at a time from a queue, each id at most once for the manager's
 * lifetime. Update releases the current clip once it stops, starts the next queued id, and
 * restores music and SFX volume on a frame that ends with no clip after one was playing. PlayVO
 * lowers those volumes while a clip runs. Only the first instance persists across scenes; later
 * ones destroy themselves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace FlashbackFPP {
	public class VoiceLogManager : MonoBehaviour {

		public static VoiceLogManager instance;

		private Queue<string> queuedVOIds = new Queue<string>();
		private List<string> playedVOIds = new List<string>();
		private AudioSource currentVO;
		private bool wasPlaying;
		private float baseLoopVolume = 1f;
		private static float LOWERED_VOLUME = 0.25f;


		public float BaseLoopVolume { set { baseLoopVolume = value; } }
		public float CurrentVOTime {
			get {
				if (currentVO != null) {
					return currentVO.time;
				}
				return 0f;
			}
		}
		public bool IsPlaying { get { return currentVO != null; } }
		public string CurrentVOID {
			get {
				if (currentVO == null) {
					return string.Empty;
				}
				return currentVO.clip.name;
			}
		}


		private void Awake() {
			if (instance == null) {
				instance = this;
				// Unity only keeps root objects alive across scene loads, so the manager is
				// detached from its parent first.
				transform.parent = null;
				DontDestroyOnLoad(gameObject);
			} else {
				Destroy(gameObject);
				return;
			}
		}

		public void OnLeaveFPPFlashback() {
			StopAllVO();
			Destroy(gameObject);
		}

		public void StopAllVO() {
			if (currentVO != null) {
				Destroy(currentVO.gameObject);
			}
			queuedVOIds.Clear();
		}
		
		public void QueueVO(string id, bool clearQueue=false, bool clearQueueQuick=false) {
			if (clearQueue) {
				queuedVOIds.Clear();
				if (currentVO != null) {
					StartCoroutine(FadeOutCurrentVO(clearQueueQuick));
				}
			}

			// Gives the id exactly one leading "VO_". "intro" and "VO_intro" both become
			// "VO_intro". Any "VO_" inside the id is also removed, so "a_VO_b" becomes "VO_a_b".
			string formattedId = id.Replace("VO_", string.Empty).Insert(0, "VO_");
			queuedVOIds.Enqueue(formattedId);
		}

		private IEnumerator FadeOutCurrentVO(bool quick) {
			AudioSource fadingVO = currentVO;
			while(fadingVO != null && fadingVO.volume > 0f) {
				// Volume falls 10 per second when quick and 1.5 per second otherwise, so a
				// full-volume clip fades out in 0.1 s or about 0.67 s.
				fadingVO.volume -= Time.deltaTime*(quick ? 10f : 1.5f);
				yield return new WaitForEndOfFrame();
			}

			// A different clip that became current in the meantime is left alone; only the faded
			// one is released.
			if (currentVO == fadingVO) {
				currentVO = null;
			}
		}

		private void PlayVO(string formattedId) {
			// Ids already played are skipped silently. An id counts as played only once
			// AudioController returned a source for it.
			if (!playedVOIds.Contains(formattedId)) {
				LowerAudio();
				currentVO = AudioController.Instance.PlaySound(formattedId);

				if (currentVO != null) {
					currentVO.outputAudioMixerGroup = AudioController.Instance.GetMixerGroup("FPPAudioMixer", "Voiceover");
					currentVO.reverbZoneMix = 0f;
					DontDestroyOnLoad(currentVO.gameObject);
					playedVOIds.Add(formattedId);
				}
			}
		}

		private void LowerAudio() {
			// This call only ever pulls the loop volume down to 0.25; it never raises a quieter
			// loop.
			if (AudioController.Instance.LoopVolume > LOWERED_VOLUME) {
				AudioController.Instance.SetLoopVolume(LOWERED_VOLUME, 2f);
			}
			AudioMixerGroup group = AudioController.Instance.GetMixerGroup("FPPAudioMixer", "Main SFX");
			group.audioMixer.SetFloat("Main SFX Volume", -10);
		}

		private void RestoreAudio() {
			if (!AudioController.Instance.Fading) {
				AudioController.Instance.SetLoopVolume(baseLoopVolume, 1f);
			}
			AudioMixerGroup group = AudioController.Instance.GetMixerGroup("FPPAudioMixer", "Main SFX");
			group.audioMixer.SetFloat("Main SFX Volume", 0f);
		}

		private void Update() {
			if (InGameOptions.Paused) {
				return;
			}

			// AudioController keeps its sound sources pooled, so a finished recording is let go
			// here, which lets the next one start.
			if (currentVO != null && !currentVO.isPlaying) {
				currentVO = null;
			}
			if (queuedVOIds.Count > 0 && currentVO == null) {
				PlayVO(queuedVOIds.Dequeue());
			}

			if (currentVO == null && wasPlaying) {
				RestoreAudio();
			}

			wasPlaying = currentVO != null;

			if (S6Debug.SkipKeyDown() && currentVO != null) {
				Destroy(currentVO.gameObject);
			}
		}
	}
}
