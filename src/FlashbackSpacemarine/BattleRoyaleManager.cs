/*
 * Runs the scripted battle royale. A coroutine counts a displayed alive total down from 100
 * through timed fake deaths, with three zone shrinks and dialogue events between phases. At the
 * end it destroys every tracked enemy except finalEnemy and waits for the count to reach 1 before
 * setting Completed. Each frame, Update checks the child EnemyAI list for destroyed entries to
 * count real kills, and also plays distant gunfire. Fake and real deaths both go through
 * OnEnemyKilled, which clamps the counter and updates the UI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
	public class BattleRoyaleManager : MonoBehaviour
	{
		#region Public Properties
		public bool Completed { get; set; }
		#endregion

		#region Singleton
		public static BattleRoyaleManager instance;
		#endregion

		#region Serialized Fields
		[SerializeField] private EnemyAI finalEnemy;
		#endregion

		#region Private Fields
		private List<EnemyAI> enemies;
		/// <summary>
		/// This holds the list size after the previous frame's check, so a drop reveals that a
		/// tracked enemy died.
		/// </summary>
		private int lastEnemiesCount;
		/// <summary>
		/// This is the displayed total, and it is separate from the number of tracked enemies.
		/// </summary>
		private int numAlive = 100;
		private float shotsTimer;
		/// <summary>
		/// The first background volley comes after 2 s. After that, HandleFrequentBackgroundShots
		/// picks a new interval of 5–20 s.
		/// </summary>
		private float shotsFrequency = 2;
		#endregion

		private void Awake()
        {
			instance = this;
		}

        private void Start()
        {
			// The list is captured once at Start, so enemies added to the hierarchy later are not
			// tracked.
			enemies = new List<EnemyAI>(GetComponentsInChildren<EnemyAI>());
			StartCoroutine(BattleSequence());
			BattleRoyaleUI.instance.Reset();
		}

		/// <summary>
		/// This sets the arrow target at once, waits through a 10 s warning and then starts the
		/// zone's move. It returns without waiting for the move itself to finish.
		/// </summary>
		IEnumerator Shrink(float progress, float time)
        {
			BattleRoyaleBlueZone.instance.SetNextProgression(progress);
			BattleRoyaleUI.instance.ShowMessage(Localization.LocalizeText("Shrinking safe area in 10 seconds."));
			yield return new WaitForSeconds(10);
			BattleRoyaleUI.instance.ShowMessage(Localization.LocalizeText("Shrinking safe area."));
			BattleRoyaleBlueZone.instance.ProgressTo(progress, time);
		}

		IEnumerator BattleSequence()
        {
			yield return new WaitForSeconds(2.5f);

			BattleRoyaleUI.instance.ShowMessage(string.Format(Localization.LocalizeText("{0} left") + ".", "100"));
			yield return new WaitForSeconds(2.5f);

			SpacemarineDialogueHandler.Instance.RunEventById("FlashbackBattleRoyale1", TransmissionPositions.Top);

            // Each pass may play a volley, waits 0.75–2.5 s and removes one fake player. Ten
            // passes take the count from 100 to 90, which is roughly 7.5–25 s. Real kills shorten
            // this phase.
            while (numAlive > 90)
            {
				if (CustomRandom.Bool())
				{
					StartCoroutine(DoBackgroundShotSounds());
				}
				yield return new WaitForSeconds(CustomRandom.RandomBetween(0.75f, 2.5f));
				OnEnemyKilled(false);
            }

			// Only the 10 s warning is awaited here. The zone then moves for 40 s while the
			// sequence continues.
			yield return StartCoroutine(Shrink(0.4f, 40));

			yield return new WaitForSeconds(1);

			SpacemarineDialogueHandler.Instance.RunEventById("FlashbackBattleRoyale2", TransmissionPositions.Top);

            while (numAlive > 50)
            {
				if (CustomRandom.Bool())
				{
					StartCoroutine(DoBackgroundShotSounds());
				}
				yield return new WaitForSeconds(CustomRandom.RandomBetween(0.5f, 1f));
				OnEnemyKilled(false);
			}

			yield return StartCoroutine(Shrink(0.65f, 25));
			yield return new WaitForSeconds(10);

            while (numAlive > 20)
            {
				if (CustomRandom.Bool())
				{
					StartCoroutine(DoBackgroundShotSounds());
				}
				yield return new WaitForSeconds(CustomRandom.RandomBetween(0.5f, 1f));
				OnEnemyKilled(false);
			}

			yield return StartCoroutine(Shrink(0.95f, 30));

			yield return new WaitForSeconds(1);
			SpacemarineDialogueHandler.Instance.RunEventById("FlashbackBattleRoyale3", TransmissionPositions.Top);

			// The second check is needed because real kills during the wait may already have
			// brought the count to 2.
			while (numAlive > 2)
			{
				yield return new WaitForSeconds(CustomRandom.RandomBetween(1, 2f));
				if (numAlive > 2)
                {
					OnEnemyKilled(false);
                }
			}

			// The destroyed enemies show up as null on a later frame. CheckForDeadEnemies then
			// calls OnEnemyKilled, but the guard at the top ignores those calls while the count is
			// 2 and finalEnemy still exists.
			foreach (var enemy in enemies)
            {
				if (enemy != finalEnemy)
                {
					Destroy(enemy.gameObject);
                }
            }

			// These lines are hard-coded English, so other languages get no message here.
			if (Localization.CurrentLanguage == Language.English)
			{
				BattleRoyaleUI.instance.ShowMessage("2 Left.");
			}
			
			yield return new WaitForSeconds(2f);
			SpacemarineDialogueHandler.Instance.RunEventById("FlashbackBattleRoyale4", TransmissionPositions.Top);

			// The count can only reach 1 once finalEnemy is destroyed. After that it compares
			// equal to null, the guard in OnEnemyKilled lets the death through, and the count
			// drops.
			yield return new WaitUntil(() => numAlive == 1);

			if (Localization.CurrentLanguage == Language.English)
			{
				BattleRoyaleUI.instance.ShowMessage("1 Left. Winner.");
			}

			yield return new WaitForSeconds(2f);
			Completed = true;
		}

		private void Update()
        {
			if (InGameOptions.Paused) return;

			// The skip key ends the scene immediately and restores normal time scale.
			if (S6Debug.AltSkipKeyHeld())
            {
				Completed = true;
				Time.timeScale = 1f;
            }

			CheckForDeadEnemies();
			HandleFrequentBackgroundShots();
		}

        private void HandleFrequentBackgroundShots()
        {
            // Background gunfire stops once only two players remain.
            if (numAlive > 2)
			{
				shotsTimer += Time.deltaTime;
				if (shotsTimer > shotsFrequency)
				{
					shotsTimer = 0;
					shotsFrequency = CustomRandom.RandomBetween(5f, 20);
					StartCoroutine(DoBackgroundShotSounds());
				}
			}
        }

        private void CheckForDeadEnemies()
        {
            // Destroyed Unity objects compare equal to null, which is how dead enemies are
            // detected here.
            if (enemies.Exists(x => x == null))
			{
				enemies.RemoveAll(x => x == null);
				if (lastEnemiesCount > enemies.Count)
				{
					// A death whose last killer was ShooterType.Ally is shown as a zone kill. Any
					// other death is credited to the player.
					var killedByAlly = EnemyManager.instance.LastEnemyKiller == ShooterType.Ally;
					OnEnemyKilled(!killedByAlly, killedByAlly);
				}
			}
			lastEnemiesCount = enemies.Count;
		}

		private void OnEnemyKilled(bool playerDidKill, bool killedByBlue = false)
        {
			// While the final duel is pending, deaths are ignored, so the count holds at 2 until
			// finalEnemy dies.
			if (numAlive == 2 && finalEnemy != null) return;
			
			// The total never drops below 1. For example, a count of 1 minus 1 stays at 1.
			numAlive = Mathf.Max(1, numAlive - 1);
			BattleRoyaleUI.instance.ShowPlayersAlive(numAlive);
			BattleRoyaleUI.instance.ShowPlayerDead(playerDidKill, killedByBlue);
        }

		#region Background Audio
		IEnumerator DoBackgroundShotSounds()
		{
			// The random intensity scales both volume and cutoff. For example, intensity 0.4 gives
			// volume 0.2 and cutoff 200.
			var intensity = CustomRandom.RandomBetween(0.15f, 1f); 
			var volume = intensity * 0.5f;
			var cutoff = intensity * 500;

			// Random.Range with int bounds excludes the upper bound, so this gives 1 or 2 shots.
			var numShots = Random.Range(1, 3);
			for (int i = 0; i < numShots; i++)
            {
				var isBurst = CustomRandom.Bool();
				if (isBurst)
                {
					// This gives a burst of 1–4 shots spaced 0.05 s apart.
					var numBurstShots = Random.Range(1, 5);
					for (int b = 0; b < numBurstShots; b++)
					{
						PlayBackgroundShot(volume, cutoff);
						yield return new WaitForSeconds(0.05f);
					}
				}
				else
                {
					PlayBackgroundShot(volume, cutoff);
				}
				
				yield return new WaitForSeconds(CustomRandom.RandomBetween(0.1f, 0.5f));
            }
		}

		private void PlayBackgroundShot(float volume, float cutoff)
        {
			var source = AudioController.Instance.PlaySoundMuffled("gunshot_heavy", cutoff);
			// This overrides whatever volume the muffled sound started with.
			source.volume = volume;
		}

		#endregion
	}
}
