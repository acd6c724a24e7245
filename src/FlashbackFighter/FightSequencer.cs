/*
 * Runs the standard round flow. Start calls NewRound, which spawns both fighters fresh, disables
 * them and resets the health bars. Round 1 plays the intro dialogue first, and RoundSequence then
 * enables both fighters. EndRound counts the win, disables the fighters and runs DoKO, which
 * flashes and slows time, then either calls OnMatchOver or wipes the screen into the next
 * NewRound. Subclasses hook in through the virtual On... methods or by overriding EndRound, and
 * instance holds the most recently awakened sequencer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFighter
{
	/// <summary>
	/// Manages the fight sequence where we attach to the player and a series of opponents,
	/// managing rounds overall.
	/// </summary>
	public class FightSequencer : MonoBehaviour
	{
		public static FightSequencer instance;

		public float roundStartTime;

		[SerializeField] private bool controlBGM = false;

		[Header("Fighters")]
		[SerializeField] protected GameObject playerPrefab = null;
		[SerializeField] protected GameObject opponentPrefab = null;
		[HideInInspector] public FighterController player;
		[HideInInspector] public FighterController opponent;

		[Header("Scene Effects")]
		[SerializeField] protected ScreenEffects screenEffects = null;
		[SerializeField] protected LerpAlpha fade = null;
		[SerializeField] protected LerpAlpha flash = null;
		[SerializeField] private GameObject fightUI = null;

		protected int playerRoundsWon;
		protected int opponentRoundsWon;

		[SerializeField] private float waitForRoundStartTime = 4;

		[Header("Debug")]
		[SerializeField] private List<PatchData> addPatches = new List<PatchData>();

		/// <summary>
		/// Round number is one more than the rounds played so far. For example, a 2-1 score gives
		/// round 4.
		/// </summary>
		public int RoundNumber { get { return playerRoundsWon + opponentRoundsWon + 1; } }
		public int PlayerWins { get { return playerRoundsWon; } }
		public int OpponentWins { get { return opponentRoundsWon; } }
		public float TimeSinceRoundStart { get { return Time.timeSinceLevelLoad - roundStartTime; } }

		protected virtual void Awake()
		{
			FightSequencer.instance = this;
		}

		protected virtual void Start()
		{
			NewRound();
		}

		protected virtual void OnFightersSpawned()
		{

		}

		protected virtual void OnMatchBegin()
		{

		}

		protected virtual void OnRoundBegin()
		{

		}

		protected virtual void OnMatchOver()
		{

		}

		/// <summary>
		/// Swaps the opponent prefab and zeroes both scores. RoundNumber is then 1, so NewRound
		/// plays the intro dialogue again.
		/// </summary>
		protected void ResetFight(GameObject newFighter)
		{
			AudioController.Instance.SetLoopCutoff(float.MaxValue);
			ReplaceOpponent(newFighter);
			if (fightUI != null) fightUI.SetActive(true);

			playerRoundsWon = 0;
			opponentRoundsWon = 0;
			NewRound();
		}

		protected void ReplaceOpponent(GameObject newFighter)
		{
			// Finds the live opponent by the prefab's name. This works because SpawnFighter names
			// each instance after its prefab.
			var existing = GameObject.Find(opponentPrefab.name);
			if (existing != null) GameObject.Destroy(existing);
			opponentPrefab = newFighter;
		}

		private void ShowRoundScore()
		{
			if (RoundMarkers.instance)
			{
				RoundMarkers.instance.ShowMarkers(playerRoundsWon, opponentRoundsWon);
			}
		}

		private IEnumerator StartFightSequence()
		{
			//Keep player standing until the start of the round
			player.GetComponentInChildren<Animator>().SetBool("standing", true);

			yield return new WaitForSeconds(waitForRoundStartTime);

			// Holding the skip key skips the intro dialogue.
			if (!S6Debug.SkipKeyHeld())
			{
				if (controlBGM) AudioController.Instance.SetLoopVolume(0.5f, true);
				// Builds the dialogue id from the prefab name with "Opponent" removed. For
				// example, "BoxerOpponent" gives "FlashbackFighterBoxer".
				var dialogueId = "FlashbackFighter" + opponentPrefab.name.Replace("Opponent", string.Empty);
				DialogueHandler.instance.RunEventById(dialogueId, new DialogueSpeaker[] {
					player.GetComponent<DialogueSpeaker>(), opponent.GetComponent<DialogueSpeaker>()
				});

				while (DialogueHandler.instance.interactionOccurring) yield return new WaitForEndOfFrame();
				if (controlBGM) AudioController.Instance.SetLoopVolume(1, true);
			}

			player.GetComponentInChildren<Animator>().SetBool("standing", false); //Stop that
			OnMatchBegin();
			StartCoroutine(RoundSequence());
		}

		private FighterController SpawnFighter(GameObject prefab)
		{
			// Any existing object with the prefab's name is destroyed before a fresh copy is made
			// and given that same name.
			var existing = GameObject.Find(prefab.name);
			if (existing != null) GameObject.Destroy(existing);
			var obj = Instantiate(prefab);
			obj.name = prefab.name;
			return obj.GetComponent<FighterController>();
		}

		public void NewRound()
		{
			ShowRoundScore();

			SpawnPlayer();
			SpawnOpponent();

			player.enabled = false;
			opponent.enabled = false;

			HealthBarUI.instance.SetHealth(true, 1);
			HealthBarUI.instance.SetHealth(false, 1);

			OnFightersSpawned();

			// Only the first round goes through the intro. Later rounds go straight to the banner
			// and start.
			if (RoundNumber == 1) StartCoroutine(StartFightSequence());
			else StartCoroutine(RoundSequence());
		}

		protected void SpawnPlayer()
		{
			player = SpawnFighter(playerPrefab);
			if (HealthBarUI.instance != null) HealthBarUI.instance.SetNameAndPortrait(true, player.name);
		}

		protected void SpawnOpponent()
		{
			opponent = SpawnFighter(opponentPrefab);
			player.SetOpponent(opponent);
			opponent.SetOpponent(player);
			if (HealthBarUI.instance != null) HealthBarUI.instance.SetNameAndPortrait(false, opponent.name);
		}

		private IEnumerator RoundSequence()
		{
			roundStartTime = Time.timeSinceLevelLoad;
			if (fade != null) fade.intendedAlpha = 0;
			if (controlBGM) AudioController.Instance.ResumeLoop(float.MaxValue);

			yield return new WaitForSeconds(0.5f);
			RoundBannerUI.instance.StartRound(RoundNumber);

			yield return new WaitForSeconds(0.5f);

			player.enabled = true;
			opponent.enabled = true;

			OnRoundBegin();
		}

		public virtual void EndRound(bool playerWon)
		{
			if (playerWon) playerRoundsWon++;
			else opponentRoundsWon++;

			ComboTextUI.instance.EndCombo();

			player.enabled = false;
			opponent.enabled = false;

			StartCoroutine(DoKO());
		}

		public bool MatchIsOver()
		{
			// The match ends when either side has more than two wins, so it goes to whoever wins
			// three rounds first.
			return playerRoundsWon > 2 || opponentRoundsWon > 2;
		}

		private IEnumerator DoKO()
		{
			if (controlBGM) AudioController.Instance.PauseLoop();

			flash.GetComponent<SpriteRenderer>().enabled = true;
			fade.GetComponent<SpriteRenderer>().enabled = true;

			flash.intendedAlpha = 1;
			yield return new WaitForSeconds(0.075f);
			flash.intendedAlpha = 0;
			yield return new WaitForSeconds(0.075f);

			//Lol, let the guy die
			if (playerRoundsWon < 3)
			{
				// Skipped on the player's third win. Otherwise, WaitForSeconds is scaled, so a
				// 0.0001-second wait at a timeScale of 0.0001 freezes play for about one real
				// second.
				Time.timeScale = 0.0001f;
				yield return new WaitForSeconds(0.0001f);
				Time.timeScale = 1;

				//Slow slowly
				while (Time.timeScale > 0.2f)
				{
					// deltaTime shrinks as timeScale drops, so the slowdown itself slows down.
					// timeScale stays at or below 0.2 until OnWipeTransition sets it back to 1.
					Time.timeScale -= Time.deltaTime * 4;
					yield return new WaitForEndOfFrame();
				}
			}

			if (MatchIsOver()) OnMatchOver();
			else
			{
				screenEffects.WipeTransition(OnWipeTransition);
				// The wipe sound plays 0.25 seconds after the wipe starts.
				CustomCoroutine.WaitThenExecute(0.25f, () => AudioController.Instance.PlaySound("Fighter_Screenwipe"), true);
			}
		}

		private void OnWipeTransition()
		{
			// Restores normal speed, undoing the KO slow motion, before the next round spawns.
			Time.timeScale = 1;
			NewRound();
		}
	}
}
