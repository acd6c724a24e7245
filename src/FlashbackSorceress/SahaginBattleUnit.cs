using UnityEngine;
using SonicBloom.Koreo;

namespace FlashbackSorceress {
	public class SahaginBattleUnit : EnemyBattleUnit {
		bool isProtected;
		public override void TakeHit(int damage, bool crit) {
			if(isProtected) {
				HitEffect(0, false);
				DamageSplash.CreateSplash(SplashType.Damage, Localization.LocalizeText("Turtled!", false), transform.position + Vector3.up * 1.5f, null, true, false);
				BattleUI.instance.enemyUI.ShowUnit(info);

				// Shake camera on hit
				BattleCameraController.instance.ShakeCamera(0.05f, 0.075f, float.MaxValue, 0.15f);
			} else {
				base.TakeHit(damage, crit);
			}		
		}

		protected override BattleMoveData ChooseMove() {
			if(isProtected) {
				// If no spawns exist, revert to unprotected
				if(!SpawnsExist()) {
					anim.SetTrigger("EndProtect");
					isProtected = false;
				}
				// While protected, it returns no move.
				return null;
			} else {
				if(!SpawnsExist() && info.CanUseMove(info.Moves[0])) {
					// Spawn Sahagin if none exist
					return info.Moves[0];
				} else if(info.CanUseMove(info.Moves[1])) {
					// Triple strike if can use
					return info.Moves[1];
				} else {
					// Play purely defensively when all else fails
					return info.Moves[2];
				}
			}
		}

		bool SpawnsExist() {
			// Spawned units are found by "Spawn" in their object name.
			return BattleManager.instance.EnemyUnits.Find(x => x.name.Contains("Spawn")) != null; 
		}


		#region Koreography
		void BecomeProtected() {
			isProtected = true;
		}
		#endregion
	}
}
