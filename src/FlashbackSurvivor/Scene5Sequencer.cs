/*
 * Scripts a boss fight in which the boss, found by type DustbowlDannyEnemy or by unitId "danny",
 * is screened by GunbotEnemy units. Start hides the gunbots unless skipIntro is set, and
 * PreCombatSequence brings them back after the opening dialogue, then subscribes OnMusicEvent to
 * the boss music. Each combat update hands the sub-boss hat to the first gunbot in the enemy team
 * when the previous holder is gone. It also starts MixUpSequence on entering the enemy turn while
 * three turns are recorded, and starts EvacuateSequence once the boss has left the enemy team.
 * PreUnitAttackSequence turns attacks aimed at the boss onto a gunbot by swapping their spaces,
 * and the shared gunbots list is refilled by Start, MixUpSequence and EvacuateSequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SonicBloom.Koreo;

namespace FlashbackSurvivor
{
	public class Scene5Sequencer : SceneSequencer
	{
		/// <summary>
		/// Gunbots gathered for the current step; Start and MixUpSequence filter by type
		/// GunbotEnemy, EvacuateSequence by unitId "gunbot".
		/// </summary>
		List<EnemyUnit> gunbots;
		/// <summary>
		/// Camera points used by PreCombatSequence to follow the dialogue: BOSS_POS while speaker 2
		/// talks, START_POS while speaker 0 talks.
		/// </summary>
		readonly Vector2 BOSS_POS = new Vector2(0.75f, 2.25f);
		readonly Vector2 START_POS = new Vector2(0f, 0.38f);
		/// <summary>
		/// Enemy-turn state from the last update made while three turns were recorded, so
		/// MixUpSequence starts on the change into the enemy turn rather than on every frame.
		/// </summary>
		bool wasEnemyTurn;
		/// <summary>
		/// Latches when the boss is first found missing, so EvacuateSequence is started once.
		/// </summary>
		bool dannyDead;
		/// <summary>
		/// Gunbot currently wearing the sub-boss hat; OnCombatUpdate replaces it when it is null or
		/// dead.
		/// </summary>
		GunbotEnemy currentGunbot;

		protected override void Start()
		{
			base.Start();

			ReplaceGoreCheat();

			//transition anim
			camera.GetComponent<Animation>().Play("distortiontransition_2");

			//find gunbots in team
			gunbots = UnitManager.instance.enemyTeam.FindAll(x => x is GunbotEnemy);

			//hide gunbots
			if (!skipIntro)
			{
				// Hidden until PreCombatSequence reactivates them with their fly-in; with
				// skipIntro set they stay visible from the start.
				foreach (EnemyUnit gunbot in gunbots)
				{
					gunbot.gameObject.SetActive(false);
				}
			}

            //move to boss start
            currentGunbot = GetNextGunbot();

            //Setup music
            AudioController.Instance.SetLoop("wasteland");
			AudioController.Instance.SetLoopVolume(1f, false);
			AudioController.Instance.RestartLoop();
		}

		protected override void OnCombatUpdate ()
		{	
			//dead danny check
			Unit deadUnit = UnitManager.instance.team.Find(x => x.IsDead);

			// The boss check is skipped during a rewind and while any friendly unit is dead, so
			// the evacuation cannot begin in either state.
			if (!TurnTracker.instance.Reversing && deadUnit == null) {
				// Matches the boss by unitId rather than by type; null entries in the enemy team
				// are skipped.
				EnemyUnit danny = UnitManager.instance.enemyTeam.Find (x => x != null && x.stats.unitId == "danny");

				// The dannyDead latch limits this branch to a single pass even if further updates
				// arrive.
				if (danny == null && !dannyDead) {
					dannyDead = true;

					enabled = false;

					UnitManager.instance.BlockEnemyTurn = true;
					UnitManager.instance.SkipPlayerTurn();

					StartCoroutine (EvacuateSequence ());
				}
			}

			//set next gunbot as subboss
			bool subbossInPlay = false;
			// A null or dead holder frees the hat for the next gunbot.
			if (currentGunbot != null && !currentGunbot.IsDead) {
				subbossInPlay = true;
			}

			if (subbossInPlay == false) {
				// GetNextGunbot gives the first GunbotEnemy in enemyTeam order, or null when none
				// remain, in which case no hat is shown.
				currentGunbot = GetNextGunbot ();

				if (currentGunbot != null) {
					currentGunbot.ShowHat ();
				}
			}

			// The mix-up applies while exactly three past turns are recorded, and wasEnemyTurn is
			// tracked only inside this window. Example: a player turn followed by an enemy turn at
			// count 3 reads false, then true, which starts MixUpSequence once.
			if (TurnTracker.instance.PastTurns.Count == 3) {
				//mixup when entering enemy turn
				if (wasEnemyTurn == false && UnitManager.instance.IsEnemyTurn) {
					StartCoroutine (MixUpSequence ());
				}

				wasEnemyTurn = UnitManager.instance.IsEnemyTurn;
			}
		}

		/// <summary>
		/// Pauses units and has speaker 2 call the shuffle. Every living gunbot then flies out,
		/// lands on a random unoccupied space and flies back in, setting off mines one at a time,
		/// and the enemy turn is flagged to be skipped. Once Paused has been set, every exit path
		/// clears it again.
		/// </summary>
		IEnumerator MixUpSequence()
		{
			//find danny
			EnemyUnit danny = UnitManager.instance.enemyTeam.Find (x => x != null && x is DustbowlDannyEnemy);

			if (danny != null) {
				UnitManager.instance.Paused = true;

				speakers = GetSpeakersFromIds (speakerIds);

				if (speakers.Count > 2) {
                    yield return new WaitForSeconds(0.5f);

					// The boss may die during the half-second wait; in that case the sequence
					// unpauses and stops without moving anything.
					if (danny == null || danny.IsDead) {
						UnitManager.instance.Paused = false;
						yield break;
					}

					//call out the swap
					SurvivorCameraController.instance.FocusTarget (speakers[2].transform.position + (Vector3.up*1.5f));
                    speakers[2].SpeakMessage("Gunbots![w:0.4] Uh...[w:0.5] New formation!");

                    yield return new WaitUntil(()=>!speakers[2].isSpeaking);
					yield return new WaitForSeconds(0.5f);

					//get remaining gunbots in play
					gunbots = UnitManager.instance.enemyTeam.FindAll (x => x != null && x is GunbotEnemy);

					//send them into the sky
					foreach (GunbotEnemy gunbot in gunbots)
					{
						if (gunbot != null && !gunbot.IsDead) {
							gunbot.anim.GetComponent<Animator>().SetTrigger("fly out");
						}
					}

					AudioController.Instance.PlaySound("Gunbot_Summon");
					yield return new WaitForSeconds(1f);

					//now spawn all the gunbots at random spots
					List<GridSpace> gridSpaces = GridManager.instance.AllSpaces;

					foreach (GunbotEnemy gunbot in gunbots)
					{
						if (gunbot != null && !gunbot.IsDead) {
							//get rando space
							GridSpace randSpace = gridSpaces [UnityEngine.Random.Range (0, gridSpaces.Count)];

							// Keeps redrawing uniformly over AllSpaces until it hits a space with
							// no occupyingUnit.
							while (randSpace.occupyingUnit != null) {
								randSpace = gridSpaces [UnityEngine.Random.Range (0, gridSpaces.Count)];
							}

							//place on the new space
							gunbot.PlaceOnSpace (randSpace);
						}
					}

					//now send them all down!
					foreach (GunbotEnemy gunbot in gunbots)
					{
						if (gunbot != null && !gunbot.IsDead) {
							//fly back in
							gunbot.anim.GetComponent<Animator>().SetTrigger("fly in");

							//explode mine?
							if (gunbot.currentSpace.HasMine) {
								AudioController.Instance.PlaySound("Gunbot_Summon");
								yield return new WaitForSeconds(0.5f);

								yield return StartCoroutine (gunbot.TryExplodeMine (gunbot.currentSpace));
							}
						}
					}

					AudioController.Instance.PlaySound("Gunbot_Summon");
					yield return new WaitForSeconds(1f);

					SurvivorCameraController.instance.ClearTarget ();

					//skip Danny turn
					UnitManager.instance.skipEnemyTurn = true;
				}

				UnitManager.instance.Paused = false;
			}
		}

		/// <summary>
		/// Returns false as soon as a living enemy carrying a GunbotEnemy component reports a unit
		/// in its sights; an empty enemy team yields true.
		/// </summary>
		bool SafeFromEnemies()
		{
			bool safe = true;

			foreach (EnemyUnit enemyUnit in UnitManager.instance.enemyTeam) {
				if (enemyUnit != null && !enemyUnit.IsDead) {
					GunbotEnemy gunbot = enemyUnit.GetComponent<GunbotEnemy> ();

					if (gunbot != null && gunbot.UnitInSights ()) {
						safe = false;
						break;
					}
				}
			}

			return safe;
		}

		/// <summary>
		/// Stops the music, has the first gunbot speak and flies each gunbot out with a falling
		/// pitch, then empties the enemy team and ends the battle. With no gunbots it goes straight
		/// to the one-second wait and EndBattle.
		/// </summary>
		protected IEnumerator EvacuateSequence()
		{
			//gunbot subboss
			gunbots = UnitManager.instance.enemyTeam.FindAll (x => x != null && x.stats.unitId == "gunbot");

			//pause
			UnitManager.instance.Paused = true;

			//hide panel
			FindObjectOfType<UnitPanel> ().Hide ();

			//stop highlights
			GridManager.instance.HideAll ();

			if (gunbots.Count > 0) {
				AudioController.Instance.SetLoopVolume (0f, false);
				AudioController.Instance.StopLoop ();

                yield return new WaitForSeconds(2f);

                //focus on gunbot
                SurvivorCameraController.instance.SetFocusPoint(gunbots[0].transform.position + (Vector3.up * 2f), 5f);

				//gunbot talk
				var speaker = gunbots[0].GetComponent<DialogueSpeaker> ();
				speaker.SpeakMessage ("...[w:1]The boss is kaput![w:1] Scram!");
				yield return new WaitUntil (() => !speaker.isSpeaking);

				//gunbots evacuate!
				float audioPitch = 1.05f;

				foreach (EnemyUnit unit in gunbots) {
					if (unit != null) {
						unit.enabled = false;
						unit.GetComponent<Collider2D> ().enabled = false;

						//travel off-screen
						unit.anim.GetComponent<Animator> ().SetTrigger ("fly out");

                        // The pitch drops before each sound, so the first three gunbots play at
                        // 1.03, 1.01 and 0.99, 0.1 s apart.
                        audioPitch -= 0.02f;
                        AudioController.Instance.PlaySoundWithPitch("Gunbot_Summon", audioPitch, 1f);
						yield return new WaitForSeconds (0.1f);
					}
				}
			}

			yield return new WaitForSeconds (1f);

			// Cleared so that no gunbot remains on the enemy team when EndBattle runs.
			UnitManager.instance.enemyTeam.Clear ();

			//end the battle
			UnitManager.instance.EndBattle();
		}

		/// <summary>
		/// Pans between the boss and the start point as speakers 2 and 0 talk during the opening
		/// dialogue, then reveals the gunbots hidden in Start and starts the boss music.
		/// </summary>
		protected override IEnumerator PreCombatSequence()
		{
			//look on boss
			camera.MoveTo (BOSS_POS);

			yield return new WaitForSeconds (.5f);

			speakers = GetSpeakersFromIds (speakerIds);

			DialogueHandler.instance.RunEventById ("FlashbackDustbowlDanny1", speakers);

			// When neither tracked speaker is talking, the camera holds its last target.
			while (DialogueHandler.instance.interactionOccurring) {
				//track camera
				if (speakers [2].isSpeaking) {
					camera.MoveTo (BOSS_POS);
				} else if (speakers [0].isSpeaking) {
					camera.MoveTo (START_POS);
				}

				yield return new WaitForEndOfFrame ();
			}

			//making gunbots appear
			float audioPitch = 0.9f;

			// Uses the list filled in Start. Each gunbot takes 0.1 s, with the pitch rising to
			// 0.92, 0.94, 0.96 and so on.
			foreach (EnemyUnit unit in gunbots) {
				unit.gameObject.SetActive (true);
				unit.anim.GetComponent<Animator> ().SetTrigger ("fly in");

				yield return new WaitForSeconds (.025f);

                audioPitch += 0.02f;
                AudioController.Instance.PlaySoundWithPitch("Gunbot_Summon", audioPitch, 1f);

				yield return new WaitForSeconds (.075f);
			}

			yield return new WaitForSeconds (2f);

			AudioController.Instance.SetLoop("survivor_dustbowldanny");
			AudioController.Instance.FadeInLoop(float.MaxValue, 1f);
			// Beat events reach OnMusicEvent from here on; OnDestroy drops every Koreographer
			// registration this component holds.
			AudioController.Instance.SubscribeToMusicEvent(OnMusicEvent);
		}

		/// <summary>
		/// Each beat of the boss music bobs the living gunbots.
		/// </summary>
		void OnMusicEvent(KoreographyEvent evt)
		{
			foreach (GunbotEnemy gunbot in UnitManager.instance.enemyTeam.FindAll(x => x != null && x is GunbotEnemy))
				gunbot.OnMusicBeat();
		}

		void OnDestroy()
		{
			Koreographer.Instance.UnregisterForAllEvents(this);
		}

		protected override IEnumerator CombatBeginsSequence()
		{
			// Speakers are refreshed before the reversing check, so the shared list is updated
			// even when the rant is skipped on a rewind.
			speakers = GetSpeakersFromIds (speakerIds);

			//boss rant
			if (TurnTracker.instance.Reversing)
				yield break;

			if (speakers.Count > 2 && speakers[2] != null) {
				SurvivorCameraController.instance.FocusTarget (speakers[2].transform.position + (Vector3.up*1.5f));
				speakers[2].SpeakMessage("Careful where you step.[w:0.4] My gunbots don't move...[w:0.5] but they pack a punch.");

				yield return new WaitUntil(()=>!speakers[2].isSpeaking);

				SurvivorCameraController.instance.ClearTarget ();
			}
		}

		/// <summary>
		/// When the target space holds the boss and any GunbotEnemy remains on the enemy team, the
		/// first gunbot takes the boss's place; otherwise the boss speaks its exposed lines. Other
		/// targets pass through unchanged.
		/// </summary>
		public override IEnumerator PreUnitAttackSequence (Unit unit, GridSpace space)
		{
			//Check for Danny
			if (space.occupyingUnit != null && space.occupyingUnit is DustbowlDannyEnemy) {
				DustbowlDannyEnemy danny = space.occupyingUnit as DustbowlDannyEnemy;

				//Danny mixup intercept
				if (UnitManager.instance.enemyTeam.Exists (x => x is GunbotEnemy)) {
					//save data
					GunbotEnemy gunbot = GetNextGunbot ();
					// Saved before anything moves, because the boss is placed on this space once
					// the swap is done.
					GridSpace gunbotSpace = gunbot.currentSpace;
					// The occupant is switched right away, so the space already reports the gunbot
					// while the swap plays out.
					space.occupyingUnit = gunbot;

					//call out the swap
					SurvivorCameraController.instance.SetFocusPoint (danny.transform.position + (Vector3.up*1.5f), 5f);
					yield return StartCoroutine (danny.SaySwitchingDialogueLine ());
					yield return new WaitForSeconds (.5f);

					//do the swap anim
					danny.DoSwitchAnimation ();
					gunbot.DoSwitchAnimation ();
					yield return new WaitForSeconds (.5f);

					//swap spaces
					gunbot.currentSpace = null;
					gunbot.PlaceOnSpace (space);
					danny.currentSpace = null;
					danny.PlaceOnSpace (gunbotSpace);

					yield return new WaitForSeconds (.5f);

					//mine explosion?
					if (gunbot.currentSpace.HasMine) {
						yield return StartCoroutine (gunbot.TryExplodeMine (gunbot.currentSpace));
					}

					//danny mine explosion
					if (danny.currentSpace.HasMine) {
						yield return StartCoroutine (danny.TryExplodeMine (danny.currentSpace));
					}

					yield return new WaitForSeconds (.5f);

					//new pos
					SurvivorCameraController.instance.ClearTarget ();
				}

				//exposed gunbot dialogue
				else {
					SurvivorCameraController.instance.FocusTarget (danny.transform.position + (Vector3.up*1.5f));

                    yield return StartCoroutine (danny.SayExposedDialogueLines ());

					//new pos
					SurvivorCameraController.instance.ClearTarget ();
				}
			}

			yield break;
		}

		protected override IEnumerator PostCombatSequence ()
		{
			//fade out music
			AudioController.Instance.StopLoop ();

			speakers = GetSpeakersFromIds (speakerIds);

			// Trims the shared speakers list to its first two entries; a list of two or fewer is
			// left as is.
			if (speakers.Count > 2) {
				speakers.RemoveRange (2, speakers.Count - 2);
			}

			yield return new WaitForSeconds (2f);

			AudioController.Instance.CrossFadeLoopIfNotPlaying("wasteland", 1f, 0.5f, 1f);

			//post battle banter
			yield return StartCoroutine(StartDialogueAndTrackWithCamera("FlashbackDustbowlDannyPost"));

			yield return new WaitForSeconds(1f);

			//exit survivor
			MoveOffScreen("Survivor");

			yield return new WaitForSeconds (1f);

			//exit rocky
			MoveOffScreen("Rocky");

			yield return new WaitForSeconds (1f);
		}

		/// <summary>
		/// First non-null GunbotEnemy in enemyTeam order, or null when there is none.
		/// </summary>
		GunbotEnemy GetNextGunbot()
		{
			return UnitManager.instance.enemyTeam.Find(x => x != null && x is GunbotEnemy) as GunbotEnemy;
		}
	}
}
