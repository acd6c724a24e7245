/*
 * An enemy that picks randomly between its first two moves while it can afford the first move, and
 * otherwise falls back to its third move. Its WaitForMove wraps the base move flow with the ready
 * and Channel animator flags and short pauses.
 */
using UnityEngine;
using System.Collections;

namespace FlashbackSorceress {
	public class DoppelgangerBattleUnit : EnemyBattleUnit {
		protected override IEnumerator WaitForMove() {
			if (!OutOfMana()) {
				anim.SetBool("ready", true);
			}
			yield return new WaitForSeconds(0.25f);

			yield return base.WaitForMove();

			yield return new WaitForSeconds(0.1f);
			anim.SetBool("Channel", false);

			yield return new WaitForSeconds(0.1f);
			anim.SetBool("ready", false);
		}

		protected override BattleMoveData ChooseMove() {
			if(!OutOfMana()) {
				// The integer Random.Range excludes 2, so only the first two moves are picked
				// here.
				return info.Moves[Random.Range(0, 2)];
			} else {
				// Stand Ground if out of mana
				return info.Moves[2];
			}
		}

		bool OutOfMana() {
			// Only the first move's cost is compared with current mana.
			return info.currentMana < info.Moves[0].manaCost;
		}

		void OnDeathKeyframe() {
			// Starts a white FadeIn on the camera effects lasting 2 seconds.
			BattleCameraController.instance.Effects.FadeIn(Color.white, 2f);
		}
	}
}
