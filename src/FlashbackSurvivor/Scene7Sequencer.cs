/*
 * Scripts a boss fight driven by change detection in OnCombatUpdate, which notices when a turn
 * rewind starts or ends, when a player turn begins, and when dialogue starts or stops. When a
 * rewind starts, every recorded turn is edited to drop the unit with unitId rocky and to move
 * sado. When it ends, the player team is disabled while a second dialogue runs, and didTurnReverse
 * is set. After that, OnSadoHit ends the scene through TransitionSequence, which preloads the next
 * scene, scrolls mod text and completes the load. The second friendly unit speaks escalating lines
 * at player turn start after its health drops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
	public class Scene7Sequencer : SceneSequencer
	{
		readonly Vector2 BOSS_POS = new Vector2(-0.3f, 1f);
		readonly Vector2 START_POS = new Vector2(-6.5f, -2f);
		/// <summary>
		/// Activated and filled with scrolling lines in TransitionSequence.
		/// </summary>
		[SerializeField] AutoScrollText modWindow;
		/// <summary>
		/// Counts health drops of the second friendly unit seen at player turn starts; values 1 to
		/// 4 pick its line, and higher values say nothing.
		/// </summary>
		int rockyDialogueIndex = 0;
		/// <summary>
		/// Starts at 0, so the first turn start never counts as a hit.
		/// </summary>
		float lastRockyHealth = 0;
		/// <summary>
		/// Previous-update values that OnCombatUpdate compares against to detect changes.
		/// </summary>
		bool wasReversing;
		bool wasPlayerTurn;
		bool wasDialogue;
		/// <summary>
		/// Set when a rewind ends; until then OnSadoHit does nothing.
		/// </summary>
		bool didTurnReverse;
		/// <summary>
		/// Becomes true when a hit after the rewind starts the transition, and is read through
		/// EndingScene.
		/// </summary>
		bool endingScene = false;

		public bool EndingScene
		{
			get
			{
				return endingScene;
			}
		}

		protected override void Start()
		{
			base.Start();

			ReplaceGoreCheat();
		}

		protected override IEnumerator PreCombatSequence()
		{
			//look on boss
			camera.MoveTo (BOSS_POS);

			yield return new WaitForSeconds (2f);

			//back on survivor
			camera.MoveTo (START_POS);
			yield return new WaitForSeconds (1f);

			speakers = GetSpeakersFromIds (speakerIds);

			//boss dialogue
			DialogueHandler.instance.RunEventById ("FlashbackSado1", speakers);

			while (DialogueHandler.instance.interactionOccurring) {
				yield return new WaitForEndOfFrame ();
			}
		}

		public void OnSadoHit()
		{
			//once the turn has been reversed, a hit ends the scene
			if (didTurnReverse) {
				endingScene = true;
				UnitManager.instance.BlockEnemyTurn = true;

				StartCoroutine (TransitionSequence ());
			}
		}

		public void OnSadoCheatKilled()
		{			
			// The flood happens only while enemies remain: every grid space with no occupant gets
			// a Sado_Hackface instance at its position.
			if (UnitManager.instance.enemyTeam.Count > 0) {
				GameObject cheatPrefab = Resources.Load<GameObject> ("Prefabs/FlashbackSurvivor/Sado_Hackface");

				//empty spaces
				foreach (GridSpace space in GridManager.instance.grid)
				{
					//put cheat spawns everywhere to flood
					if (space.occupyingUnit == null) {
						GameObject spawn = Instantiate(cheatPrefab);
						spawn.transform.position = space.transform.position;
					}
				}
			}
		}

		/// <summary>
		/// Runs on the update where reversing turns off; OnCombatUpdate re-enables the player team
		/// once this dialogue ends.
		/// </summary>
		void OnReverseEnd()
		{
			//disable player team for the dialogue
			UnitManager.instance.DisablePlayerTeam();

			speakers = GetSpeakersFromIds (new List<string>{ "Survivor", "Sado" });

			//boss dialogue
			DialogueHandler.instance.RunEventById ("FlashbackSado2", speakers);

			didTurnReverse = true;
		}

		void OnTurnStart()
		{
			// Needs a second friendly unit; with one or none, nothing is said.
			if (UnitManager.instance.team.Count > 1) {
				float curHealth = UnitManager.instance.team [1].stats.currentHealth;

				//rocky hit?
				if (lastRockyHealth > curHealth) {					
					// Example: 10 health at one turn start and 7 at the next raises the index from
					// 0 to 1. The same line then repeats at each turn start until another drop.
					rockyDialogueIndex++;
				}

				lastRockyHealth = curHealth;

				//start dialog
				DialogueSpeaker speaker = UnitManager.instance.team[1].GetComponent<DialogueSpeaker>();

				switch (rockyDialogueIndex) {
				case 1:
					speaker.SpeakMessage ("[e:Quiet][w:1]What's going on, pops?");
					break;
				case 2:
					speaker.SpeakMessage ("[e:Quiet][w:1]Why's she targeting [p]me?");
					break;
				case 3:
					speaker.SpeakMessage ("[e:Quiet][w:1]Rust,[w:0.3] I'm scared.");
					break;
				case 4:
					speaker.SpeakMessage ("[t:0.04][w:1][p]Do[w:0.2] [p]something!");
					break;
				}
			}
		}

		/// <summary>
		/// Rewrites every stored turn so the rewind restores them without the unit with unitId
		/// rocky, and with sado at grid (8, 4) facing left.
		/// </summary>
		void OnTurnReverseStarted()
		{
			//remove Rocky on rewind
			List<TurnState> pastTurns = TurnTracker.instance.PastTurns;

			foreach (TurnState state in pastTurns) {
				//rocky out!
				UnitState rocky = state.unitStates.Find (x => x.stats.unitId == "rocky");
				if (rocky != null) {
					state.unitStates.Remove (rocky);
				}

				//sado "in middle"
				UnitState sado = state.unitStates.Find (x => x.stats.unitId == "sado");
				if (sado != null) {
					sado.x = 8;
					sado.y = 4;
					sado.facing = Facing.Left;
				}
			}
		}

		/// <summary>
		/// The next scene starts loading at once, but the load is completed only after the progress
		/// flag is added and the scroll has had two seconds.
		/// </summary>
		IEnumerator TransitionSequence()
		{
			//preload next
			SceneLoader.StartAsyncLoad ("flashback_survivor_8");

			//Anim transition Start
			camera.GetComponent<Animation>().Play("distortiontransition_1");		

			//shatter sfx
			AudioController.Instance.PlaySound("negate");
			AudioController.Instance.PlaySound("tvglitch");
			AudioController.Instance.SetLoopVolume (0f, false);

			yield return new WaitForSeconds (1f);

			//play error noise
			AudioController.Instance.PlaySound("glitch");
			AudioController.Instance.PlaySoundWithPitch ("Load_Mod", 0.6f, 1f);

			//open window
			modWindow.gameObject.SetActive(true);

			//pack in data
			string localizedUnpackingAssets = Localization.LocalizeText ("Unpacking assets", false);
			string localizedUnloading = Localization.LocalizeText ("UNLOADING", false);
			// Lines scroll in the order given; only the progress labels pass through localization.
			modWindow.StartScroll (new List<string> {
				"unloading mode: 'BOSS_RUSH.mod'",
				localizedUnloading + " 0%",
				localizedUnloading + " 10%",
				localizedUnloading + " 30%",
				localizedUnloading + " 77%",
				localizedUnloading + " 80%",
				localizedUnloading + " 90%",
				localizedUnloading + " 100%",
                "Loading mod assets for 's0Ak1036193.mod'",
                localizedUnpackingAssets + " 0%",
                localizedUnpackingAssets + " 2%",
                localizedUnpackingAssets + " 5%",
                "dialog_raider.txt",
                localizedUnpackingAssets + " 6%",
                localizedUnpackingAssets + " 12%",
                localizedUnpackingAssets + " 28%",
                localizedUnpackingAssets + " 29%",
                "raider_new.stats",
                "?? unexpected file: steambotwilly.anchor",
                localizedUnpackingAssets + " 31%",
                localizedUnpackingAssets + " 56%",
                localizedUnpackingAssets + " 61%",
                "hardcore.scene",
                localizedUnpackingAssets + " 65%",
                localizedUnpackingAssets + " 66.6%",
                localizedUnpackingAssets + " 85%",
                "hardcore.statspackage",
                localizedUnpackingAssets + " 88%",
                "new_map_nodes.patch",
                localizedUnpackingAssets + " 90%",
                localizedUnpackingAssets + " 100%"
			});

			//finish scroll txt
			yield return new WaitForSeconds (2f);

			//save/start next
			GameData.SurvivorData.progressFlags.Add("flashback_survivor_7");
			SceneLoader.CompleteAsyncLoad ();
		}

		/// <summary>
		/// Each check compares this frame with the stored previous value, so each handler fires
		/// once per change.
		/// </summary>
		protected override void OnCombatUpdate ()
		{
			//check reverse
			if (TurnTracker.instance.Reversing && !wasReversing) {
				OnTurnReverseStarted ();
			}

			if (!TurnTracker.instance.Reversing && wasReversing) {
				OnReverseEnd ();
			}

			wasReversing = TurnTracker.instance.Reversing;

			//check turn start
			if (!UnitManager.instance.IsEnemyTurn && !wasPlayerTurn && !TurnTracker.instance.Reversing) {
				// A turn start is the change into the player turn outside a rewind; wasPlayerTurn
				// starts false, so the first player turn counts too.
				OnTurnStart ();
			}

			wasPlayerTurn = !UnitManager.instance.IsEnemyTurn;

			//check speak focus
			if (DialogueHandler.instance.interactionOccurring) {
				// Dialogue focus uses the first friendly and the first enemy unit, with the
				// friendly speaker getting the higher camera offset.
				DialogueSpeaker speaker1 = UnitManager.instance.team [0].GetComponent<DialogueSpeaker> ();
				DialogueSpeaker speaker2 = UnitManager.instance.enemyTeam [0].GetComponent<DialogueSpeaker> ();

				if (speaker1.isSpeaking) {
					SurvivorCameraController.instance.FocusTarget (speaker1.transform.position + (Vector3.up * 2f));
				}

				else if (speaker2.isSpeaking) {
					SurvivorCameraController.instance.FocusTarget (speaker2.transform.position + (Vector3.up));
				}
			}

			else if (wasDialogue) {
				// On the frame dialogue ends, the camera is released and the player team, disabled
				// in OnReverseEnd, is enabled again.
				SurvivorCameraController.instance.ClearTarget ();
				UnitManager.instance.EnablePlayerTeam ();
			}

			wasDialogue = DialogueHandler.instance.interactionOccurring;
		}
	}
}
