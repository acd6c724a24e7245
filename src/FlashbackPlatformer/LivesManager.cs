/*
 * Per-scene life counter and game-over sequence, reached through the static instance set in Awake.
 * LoseLife lowers the count unless the player is invincible, updates the text and shows a warning
 * after the first hit. At zero lives or fewer it starts DoGameOver, except on the level4 and
 * level5 setups. DoGameOver flashes, slows time into a fade, sets wasGameOver and reloads the
 * current scene. The next Start sees that static flag and restarts music and the transition. It
 * also moves the player to the level-3 checkpoint in that scene and hides the objects in
 * disableAfterReload.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace FlashbackPlatformer
{
	public class LivesManager : MonoBehaviour
	{
		[Header("Parameters")]
		[SerializeField] private int numLives = 3;
		[SerializeField] private List<GameObject> disableAfterReload = new List<GameObject>();
		[SerializeField] private string audioLoopId = "platformer_bgm_2";

		public static LivesManager instance;

		[Header("References")]
		[SerializeField] private TextMeshPro livesText;
        [SerializeField] private LerpAlpha fade;
		[SerializeField] private LerpAlpha flash;
		[SerializeField] private LerpAlpha gameOverText;
		[SerializeField] private BoardingLevelProgressBar progressBar;

		[Header("Audio")]
		[SerializeField] private string loseLifeSound;
		[SerializeField] private string gameOverSound;

        public static bool wasGameOver = false;
		public static float level3CheckpointPosition = -28f;

        /// <summary>
        /// Static, so the warning shows once per run rather than once per scene load; it is set
        /// even by hits taken while invincible or with no alert present.
        /// </summary>
        static bool firstLifeLost = false;

		[HideInInspector] public bool isGameOver = false;
		[SerializeField] private bool level4 = false;

		[SerializeField] private bool level5 = false;
		static int numGameOver = 0;

		void Awake()
		{
			instance = this;
		}

		void Start()
		{
			if (ScriptDefines.SXSW_DEMO)
			{
				numLives += 3;
			}

			DisplayLives();

			if (wasGameOver)
			{
				wasGameOver = false;

				AudioController.Instance.CrossFadeLoopIfNotPlaying(audioLoopId, 1f, 2f, 1f);
				AudioController.Instance.SetLoopVolume(1f);

				var transition = GameObject.Find("Transition");

				if (transition != null)
				{
					transition.GetComponent<Animation>().Play("platformer_transition_in");
				}

				if (SceneLoader.CurrentScene == "flashback_platformer_3")
				{
					PlatformerController.instance.transform.position = new Vector2(level3CheckpointPosition, PlatformerController.instance.transform.position.y);

					PlatformingCameraController.instance.UpdatePosition();
					PlatformingCameraController.instance.MoveDirectlyToIntendedPosition();
				}

				foreach (GameObject obj in disableAfterReload)
				{
					obj.SetActive(false);
				}
			}
		}

		public void LoseLife()
		{
			if (!PlatformerController.instance.invincible)
			{
				numLives--;

				PlatformerController.instance.TakeDamage();

				Animation anim = GetComponent<Animation>();

				if (anim != null)
				{
					anim.Play();
				}

				DisplayLives();

				AudioController.Instance.PlaySound(loseLifeSound);
			}

			if (!firstLifeLost)
            {
                firstLifeLost = true;

                if (UIAlert.instance)
                {
                    AudioController.Instance.PlaySound("Platformer_Die");
                    UIAlert.instance.ShowAlert("WOAH, NOT COOL DUDE...", "FALLING INTO SPIKES, AND OTHER HAZARDS WILL CAUSE YOU TO <color=red>LOSE LIFE</color>. LOSE TOO MUCH AND IT'S GAME OVER, BRO!");
                }
            }

			// Runs on each call while at zero or below; isGameOver keeps further hits from
			// starting another game-over coroutine.
			if (numLives <= 0)
			{
				// On level 4 no game over starts: the lives text is replaced with a localized word
				// and play goes on with the count at zero or below.
				if (level4)
				{
					if (livesText != null)
					{
						livesText.text = "x " + Localization.LocalizeText("RADICAL!", false);
					}
				}
				else if (level5)
				{
				}
				else if (!isGameOver)
				{
					StartCoroutine(DoGameOver());
					AudioController.Instance.PlaySound(gameOverSound);
				}
			}
		}

		void DisplayLives()
		{
			if (livesText != null)
			{
				livesText.text = "x" + numLives;
			}
		}

		IEnumerator DoGameOver()
		{
			isGameOver = true;

			AudioController.Instance.StopLoop();
			AudioController.Instance.PlaySound("Platformer_Die");

			flash.GetComponent<SpriteRenderer>().enabled = true;
			fade.GetComponent<SpriteRenderer>().enabled = true;
			flash.intendedAlpha = 1f;

			yield return new WaitForSeconds(0.075f);

			flash.intendedAlpha = 0f;

			yield return new WaitForSeconds(0.075f);

			// WaitForSeconds uses scaled time, so 0.0001 s at scale 0.0001 lasts about one real
			// second, a freeze-frame before the slowdown.
			Time.timeScale = 0.0001f;

			yield return new WaitForSeconds(0.0001f);

			Time.timeScale = 1f;

			// Each frame time scale drops by 3.5 times the scaled frame time; from 1 it passes
			// 0.6, where the fade and text start, and the loop ends below 0.1.
			while (Time.timeScale > 0.1f)
			{
				if (Time.timeScale < 0.6f)
				{
					fade.intendedAlpha = 1;
					gameOverText.intendedAlpha = 1f;
				}

				Time.timeScale -= Time.deltaTime * 3.5f;
				yield return new WaitForEndOfFrame();
			}

			yield return new WaitForSeconds(0.175f);

			Time.timeScale = 1f;

			wasGameOver = true;

			AudioController.Instance.ResumeLoop(float.MaxValue);

			if (level5)
			{
				numGameOver++;
			}

			SceneLoader.Load(SceneLoader.CurrentScene);
		}
	}
}
