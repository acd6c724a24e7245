/*
 * An enemy whose mana holds an affection value, shown in a recolored mana bar. Hits deal no
 * damage: TakeHit only plays a zero-damage hit effect, a hit trigger and a "Flirted!" splash, then
 * refreshes the enemy panel. ChangeAffection clamps affection to the range 0 to maxMana and plays
 * a rising or falling sound and splash.
 */
using UnityEngine;

namespace FlashbackSorceress {
	public class KrakenBattleUnit : EnemyBattleUnit {
		[HeaderAttribute("Kraken")]
		[SerializeField] Color affectionBarColor;

		public int Affection {
			get { return info.currentMana; }
		}

		protected override void Start() {
			base.Start();
			BattleUI.instance.enemyUI.SetManaBarColor(affectionBarColor);
		}

		public override void TakeHit(int damage, bool crit) {
			// Health is never changed here, and the base TakeHit is not called, so this unit
			// cannot die from hits.
			HitEffect(0, false);

			GetComponentInChildren<Animator>().SetTrigger("hit");

			DamageSplash.CreateSplash(SplashType.Damage, Localization.LocalizeText("Flirted!", false), transform.position + Vector3.up * 4f, null, true, false);
			BattleUI.instance.enemyUI.ShowUnit(info);
		}

		public void ChangeAffection(int change) {
			info.currentMana = Mathf.Clamp(info.currentMana + change, 0, info.maxMana);

			if(change > 0) {
				AudioController.Instance.PlaySound("Chandrelle_TwinkleMissle");
				DamageSplash.CreateSplash(SplashType.Affection, "+" + change.ToString(), transform.position + Vector3.up * 4f, null, true, false);
			} else {
				AudioController.Instance.PlaySound("Platformer_Die");
				DamageSplash.CreateSplash(SplashType.AffectionDown, "" + change.ToString(), transform.position + Vector3.up * 4f, null, true, false);
			}
		}
	}
}
