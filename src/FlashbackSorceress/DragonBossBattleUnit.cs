/*
 * A boss enemy whose move choice follows a turn counter that WaitForMove increments first thing.
 * Dialogue events play on turns 3, 5 and 7, and each is waited out frame by frame. Turn 5 also
 * spawns the adds and marks the hit itself, skipping the base move. On death a final dialogue runs
 * before the base death slowdown, and the body stays because CleanupWhenDead is false. The
 * remaining methods are keyframe handlers for the mouth, fire, dust, smoke and camera shake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FlashbackFighter;

namespace FlashbackSorceress {
	public class DragonBossBattleUnit : EnemyBattleUnit {
		[HeaderAttribute("Dragon Boss")]
		[SerializeField] ParticleSystem dirtParticles;
		[SerializeField] ParticleSystem smokeParticles;
		[SerializeField] ParticleSystem fireParticles;
		[SerializeField] CharacterMouth mouth;
		[SerializeField] List<EncounterData.EnemySpawn> enemyAdds;
		/// <summary>
		/// Starts at 0 and is incremented at the top of WaitForMove, so the first turn counts as 1.
		/// </summary>
		int turnCount;

		public override bool CleanupWhenDead { get { return false; } }

		/// <summary>
		/// Counts 1 and 2 pick Moves[1], 3 picks Moves[0], and 4 to 6 pick Moves[1]. From 7 onward
		/// the turnCount &gt; 5 branch applies: it keeps Moves[1] while other enemies remain and
		/// picks either move at random once the dragon is alone.
		/// </summary>
		protected override BattleMoveData ChooseMove() {
			if(turnCount < 3) {
				// GLARE
				return info.Moves[1];
			} else if(turnCount == 3) {
				// COUNTER STOMP
				return info.Moves[0];
			} else if(turnCount > 3 && turnCount <= 6) {
				// FIRE BREATH
				return info.Moves[1];
			} else if(turnCount > 5) {
				// Summon Kobolds until none exist
				if(BattleManager.instance.EnemyUnits.Count > 1) {
					return info.Moves[1];
				} else {
					// Random after adds die
					return Random.Range(0, 2) == 0 ? info.Moves[0] : info.Moves[1];
				}
			} else {
				return info.Moves[1];
			}
		}

		protected override IEnumerator WaitForMove() {
			turnCount++;
			yield return new WaitForSeconds(1f);
			switch (turnCount) {
				case 3:
				// '"ARGH!!!"
					DialogueHandler.instance.RunEventById("FlashbackDragon1", new List<DialogueSpeaker> { GetComponentInChildren<DialogueSpeaker>() });
					while (DialogueHandler.instance.interactionOccurring) {
						yield return new WaitForEndOfFrame();
					}
					break;
				case 5:
				// "YOU DARE!"
					DialogueHandler.instance.RunEventById("FlashbackDragon2", new List<DialogueSpeaker> { GetComponentInChildren<DialogueSpeaker>() });
					while (DialogueHandler.instance.interactionOccurring) {
						yield return new WaitForEndOfFrame();
					}
					// Wait for attack animation
					yield return new WaitForSeconds(0.5f);
					SpawnAdds();
					yield return new WaitForSeconds(0.5f);
					// This path never reaches base.WaitForMove, so no move fires a hit keyframe;
					// setting moveHasHit here is what lets TurnSequence end the turn.
					moveHasHit = true;
					yield break;
				case 7:
				// "I AM THE GRAND DRAKE!"
					DialogueHandler.instance.RunEventById("FlashbackDragon3", new List<DialogueSpeaker> { GetComponentInChildren<DialogueSpeaker>() });
					while (DialogueHandler.instance.interactionOccurring) {
						yield return new WaitForEndOfFrame();
					}
					break;
				default:
					break;
			}
			yield return base.WaitForMove();
		}

		void SpawnAdds() {
			AudioController.Instance.PlaySound("Kobold_Attack 4");
			BattleManager.instance.SpawnEnemyUnits(enemyAdds, true);
		}

		protected override IEnumerator DeathSequence() {
			// The death dialogue must finish before the face changes and the base death sequence
			// runs.
			DialogueHandler.instance.RunEventById("FlashbackDragonDead", new List<DialogueSpeaker> { GetComponentInChildren<DialogueSpeaker>() });
			while (DialogueHandler.instance.interactionOccurring) {
				yield return new WaitForEndOfFrame();
			}
			GetComponentInChildren<CharacterFace>().SetEmotion(CharacterFace.Emotion.Quiet);
			yield return base.DeathSequence();
			yield return new WaitForSeconds(1f);
		}


		void OnStompAnimation() {
			BattleCameraController.instance.Effects.FadeIn(Color.white, 0.5f);
		}

		void OpenMouthKeyframe() {
			mouth.OpenMouth();
			// Stopping before playing restarts the fire from the beginning each time the keyframe
			// fires.
			fireParticles.Stop();
			fireParticles.Play();

		}

		void CloseMouthKeyframe() {
			mouth.CloseMouth();
			fireParticles.Stop();
		}

		void SmokePuffKeyframe() {
			// Both systems are restarted so every puff replays from the start.
			dirtParticles.Stop();
			dirtParticles.Play();

			smokeParticles.Stop();
			smokeParticles.Play();
		}

		void ShakeStartKeyframe() {
			// Started with float.MaxValue for its last two arguments; ShakeEndKeyframe stops it
			// explicitly.
			BattleCameraController.instance.ShakeCamera(0.05f, 0.05f, float.MaxValue, float.MaxValue);
		}

		void ShakeEndKeyframe() {
			BattleCameraController.instance.StopCameraShake();
		}
	}
}
