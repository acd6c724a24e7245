/*
 * An ankh enemy that always uses its first move and can be put into a bugged state. SetBugged
 * applies three random glitches that change its mana, health, name, portrait, target marker or
 * idle animation, and no roll repeats the one just before it. When a bugged ankh is hit it
 * glitches the screen and schedules a 50-damage hit on the first player unit half a second later.
 * The static flag allows only one such pending hit across all ankhs, and HitPlayer clears it when
 * the hit lands. An unbugged ankh only plays a pickup sound when hit.
 */
using UnityEngine;
using SonicBloom.Koreo;

namespace FlashbackSorceress {
	public class AnkhBattleUnit : EnemyBattleUnit {
		[HeaderAttribute("Ankh Enemy")]
		[SerializeField] SpriteRenderer buggedTargetUI;

		/// <summary>
		/// Shared by every ankh. TakeHit sets it when a counterhit is scheduled and HitPlayer
		/// clears it, so other bugged ankhs hit in the meantime schedule nothing.
		/// </summary>
		public static bool hittingPlayerForIncorrectGuess = false;

		private bool isBugged = false;
		public bool Bugged {
			get { return isBugged; }
		}

		public void SetBugged() {
			isBugged = true;
			anim.SetBool("bugged", true);

			// Apply 3 glitches immediately
			int rerollNumber = ApplyGlitchEffect(10);
			rerollNumber = ApplyGlitchEffect(rerollNumber);
			ApplyGlitchEffect(rerollNumber);
		}

		/// <summary>
		/// Marks the unit bugged and kills it at once through Die, without applying any glitches.
		/// </summary>
		public void DieAsBugged() {
			isBugged = true;
			Die();
		}

		protected override BattleMoveData ChooseMove() {
			return info.Moves[0];
		}

		// Number to prevent rolling the same result twice in a row
		int ApplyGlitchEffect(int rerollNumber) {
			// The integer Random.Range excludes its upper bound, so rolls run from 0 to 5. With
			// rerollNumber 3, a draw of 3 is drawn again until it differs.
			int roll = Random.Range(0, 6);
			while(roll == rerollNumber) {
				roll = Random.Range(0, 6);
			}
			switch (roll) {
				case 0:
					info.currentMana = -7;
					break;
				case 1:
					info.currentHealth = 14;
					break;
				case 2:
					info.displayedName = "@^5#";
					break;
				case 3:
					info.portraitIdSuffix += "Bugged";
					break;
				case 4:
					// Swap Target UI to a red version
					targetUI.gameObject.SetActive(false);
					buggedTargetUI.gameObject.SetActive(true);
					// ShowTargetUI toggles whatever targetUI refers to, so after this swap the red
					// marker is the one shown when targeted.
					targetUI = buggedTargetUI;
					break;
				case 5:
					// Swap animator to bugged version
					anim.SetBool("bugged_idle", true);
					break;
				default:
					break;
			}

			// Return roll number
			return roll;
		}

		public override void TakeHit(int damage, bool crit) {
			base.TakeHit(damage, crit);

			if (isBugged) {
				BattleCameraController.instance.Effects.GlitchScreen(0.2f);

				AudioController.Instance.PlaySound("Sphinx_IncorrectAnswer");

				// If there are multiple bugged ankhs, only have ONE of them hit
				if (!AnkhBattleUnit.hittingPlayerForIncorrectGuess) {
					// The player is hit half a second after this ankh's own hit effects play.
					CustomCoroutine.WaitThenExecute(0.5f, () => {
						HitPlayer();
					});
					AnkhBattleUnit.hittingPlayerForIncorrectGuess = true;
				}
			} else {
				AudioController.Instance.PlaySound("Ankh_Pickup");
			}
		}

		void HitPlayer() {
			AnkhBattleUnit.hittingPlayerForIncorrectGuess = false;
			AudioController.Instance.PlaySound("glitch");
			BattleCameraController.instance.Effects.GlitchScreen(0.2f);
			if(BattleManager.instance.PlayerUnits.Count > 0) {
				BattleManager.instance.PlayerUnits[0].TakeHit(50, false);
			}
		}
	}
}
