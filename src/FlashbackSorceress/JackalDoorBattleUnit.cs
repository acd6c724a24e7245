/*
 * A boss enemy that can cast an ankh-spawning third move once UseAnkhSpawnNext enables it. Each
 * choice made while no ankhs exist lowers a cooldown. The spell is cast when it is enabled, the
 * cooldown is at 0, no ankhs exist and mana covers it, and the cooldown then resets to 2.
 * Otherwise it uses its first move if affordable, else its second. On death it runs a final
 * dialogue first, and the body stays because CleanupWhenDead is false.
 */
using UnityEngine;
using System.Collections;

namespace FlashbackSorceress {
	public class JackalDoorBattleUnit : EnemyBattleUnit {
		bool ankhSpawnEnabled;
		int spawnCooldown = 2;

		public override bool CleanupWhenDead { get { return false; } }

		public void UseAnkhSpawnNext() {
			ankhSpawnEnabled = true;
		}

		public bool CanUseSpawnSpell() {
			return ankhSpawnEnabled && spawnCooldown <= 1 && !AnkhSpawnSpell.AnkhsExist() && !(info.Moves[2].manaCost > info.currentMana);
		}

		protected override IEnumerator DeathSequence() {
			DialogueHandler.instance.RunEventById("FlashbackJackBattleFinal", new System.Collections.Generic.List<DialogueSpeaker> { GetComponentInChildren<DialogueSpeaker>() });
			while (DialogueHandler.instance.interactionOccurring) {
				yield return new WaitForEndOfFrame();
			}
			anim.SetTrigger("clear");
			yield return base.DeathSequence();
			yield return new WaitForSeconds(1f);
		}

		protected override BattleMoveData ChooseMove() {
			if(!AnkhSpawnSpell.AnkhsExist()) {
				spawnCooldown--;
			}
			// Example: from 2 with no ankhs present, the first choice drops the cooldown to 1 and
			// uses a normal move, and the second drops it to 0 and casts. While ankhs exist the
			// cooldown holds.
			if (CanUseSpawnSpell() && spawnCooldown <= 0) {
				spawnCooldown = 2;
				return info.Moves[2];
			} else {
				if(info.currentMana >= info.Moves[0].manaCost) {
					return info.Moves[0];
				} else {
					return info.Moves[1];
				}
			}
		}
	}
}
