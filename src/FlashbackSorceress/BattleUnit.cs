/*
 * Base class for every battle participant; a unit counts as friendly when a PlayerBattleUnit
 * component sits on the same object. StartTurn runs a coroutine that opens the selection pointer
 * and waits for the subclass's WaitForMove. It then waits until OnAttackHitKeyframe sets
 * moveHasHit, so a turn whose move never reaches that callback stays open. UseMove spends mana and
 * passes OnAttackHitKeyframe to BattleMoveAnimation as the impact callback, which applies mana
 * gain, damage with crits, healing and buffs to currentTargets. TakeHit, Heal and Die update
 * health, effects and the HUD panels, and Die reports the death to BattleManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FlashbackFighter;

namespace FlashbackSorceress {
	public class BattleUnit : InteractableObject {
		[HideInInspector] public bool doingTurn;
		[HideInInspector] public bool noDamageSplash;
        [HeaderAttribute("Unit Info")]
		public UnitInfo info;
        [HeaderAttribute("References")]
		public Animator anim;
		[SerializeField] Animator selectionPointer;
		[SerializeField] protected SpriteRenderer targetUI;
		[SerializeField] float damageSplashHeight = 1.5f;
		public bool IsFriendly {
			// Looked up with GetComponent on every read.
			get { return GetComponent<PlayerBattleUnit>() != null; }
		}
		[HideInInspector] public List<BattleUnit> currentTargets;
		[HideInInspector] public BattleMoveData currentMove;
		[HideInInspector] public int damageBuff;
		[HideInInspector] public float critChanceBuff;
		/// <summary>
		/// Set by OnAttackHitKeyframe or by subclasses; TurnSequence polls it every frame and does
		/// not end the turn until it is true.
		/// </summary>
		protected bool moveHasHit;
		public const float BASE_CRIT_CHANCE = 0.15f;

		protected virtual void Start () {

		}

		public virtual bool CleanupWhenDead { get { return true; } }
		public bool DoNotPlayHitAnimation { get; set; }

		public void StartTurn() {
			StartCoroutine(TurnSequence());
        }

		public override void OnCursorEnter() {
			// Hovering the acting player unit shows nothing. Other friendly units appear in the
			// enemy panel only while the current player unit is choosing targets; enemies always
			// appear.
			if (this != BattleManager.instance.CurrentPlayerUnit) { 
				PlayerBattleUnit player = BattleManager.instance.CurrentPlayerUnit;
				if(!IsFriendly || (player != null && player.ChoosingTargets)) {
					BattleUI.instance.enemyUI.ShowUnit(info);
				}
			}
		}

		public override void OnCursorSelectEnd() {
			if (BattleManager.instance.PlayerTargetting) {
				if (ValidTarget()) {
					BattleManager.instance.CurrentPlayerUnit.OnTargetSelected(this);
				}
			}
		}

		/// <summary>
		/// Compares the target kind of the current player unit's move with this unit's side. With
		/// no move selected nothing is valid, and an All move accepts every unit.
		/// </summary>
		public bool ValidTarget() {
			BattleMoveData move = BattleManager.instance.CurrentPlayerUnit.currentMove;
			if (move != null) {
				if (move.targets == MoveTargets.Enemy && !IsFriendly) {
					return true;
				} else if(move.targets == MoveTargets.Friendly && IsFriendly) {
					return true;
				} else if(move.targets == MoveTargets.All) {
					return true;
				}
			}
			return false;
		}

		public virtual void OnBattleEnd() {
			enabled = false;
			GetComponent<BoxCollider2D>().enabled = false;
		}

		public void Reactivate() {
			enabled = true;
			GetComponent<BoxCollider2D>().enabled = true;
		}

		public void Heal(int healing) {
			// Non-negative healing is scaled and then clamped to the range 0 to maxHealth. A
			// negative value becomes damage of the same size, so Heal(-20) calls TakeHit(20,
			// false).
			if (healing >= 0) {
				int enchantedHealing = healing;
				if (IsFriendly && GameData.SorceressData.HasEnchantmentOfType(EnchantmentType.ExtraHealing)) {
					// The magnitude is applied as a fraction and the result rounded, so a magnitude
					// of 1.5 heals half as much again.
					enchantedHealing = Mathf.RoundToInt(enchantedHealing * GameData.SorceressData.GetEnchantmentMagnitude(EnchantmentType.ExtraHealing));
					BattleUI.instance.ActivateEnchantment(EnchantmentType.ExtraHealing);
				}
				// Example: 10 healing with an enchantment magnitude of 1.5 rounds to 15, and a
				// healingReceivedMultiplier of 0.5 then gives 7.5, which rounds to 8. The splash
				// shows this figure even when clamping adds less.
				enchantedHealing = Mathf.RoundToInt(enchantedHealing * info.healingReceivedMultiplier);
				info.currentHealth = Mathf.Clamp(info.currentHealth + enchantedHealing, 0, info.maxHealth);

				DamageSplash.CreateSplash(SplashType.Heal, enchantedHealing.ToString(), (Vector2)transform.position + Vector2.up * 3f, null, true, false);
			} else {
				TakeHit(Mathf.Abs(healing), false);
			}
		}

		public void GainMana(int mana) {
			// Negative amounts lower mana but never below 0. The splash appears only for gains,
			// and only on units that don't use ammo.
			info.currentMana = Mathf.Clamp(info.currentMana + mana, 0, info.maxMana);
			if (mana > 0) { 
				if (!info.usesAmmo) { 
					DamageSplash.CreateSplash(SplashType.Mana, mana.ToString(), (Vector2)transform.position + Vector2.up * 3f, null, true, false);
				}
			}
		}

		public void BuffDamage(int buff) {
			// Buffs add up, and the total is added to every damage roll in OnAttackHitKeyframe.
			damageBuff += buff;
			DamageSplash.CreateSplash(SplashType.DamageBuff, buff.ToString(), (Vector2)transform.position + Vector2.up * 3f, null, true, false);
			GameObject buffEffect = Instantiate(Resources.Load<GameObject>("Prefabs/FlashbackSorceress/Battle/DamageBuffEffect"));
			// Puts the effect 10 sorting orders above this unit so it draws in front; this needs a
			// RecursiveSortingOrder in the children.
			int sortOrder = GetComponentInChildren<RecursiveSortingOrder>().SortingOrder + 10;
			foreach(Renderer renderer in buffEffect.GetComponentsInChildren<Renderer>()) {
				renderer.sortingOrder = sortOrder;
			}
			// Destroy is scheduled 10 seconds ahead, so the effect removes itself.
			Destroy(buffEffect, 10f);
			buffEffect.transform.position = transform.position;
		}

		public void BuffCrit(float buff) {
			critChanceBuff += buff;
		}

		public virtual void TakeHit(int damage, bool crit) {
			HitEffect(damage, crit);

			anim.SetBool("ready", false);
			// Health can go below zero here; a unit whose CanDie returns false is held at 1
			// instead.
			info.currentHealth -= damage;
			if(!CanDie() && info.currentHealth <= 0) {
				info.currentHealth = 1;
			}

			if(info.currentHealth <= 0 && CanDie()) {
				Die();
			} else {
				AnimatedHit hitAnim = GetComponentInChildren<AnimatedHit>();
				if(hitAnim != null) {
					hitAnim.Play(!DoNotPlayHitAnimation);
				}

				// Shake camera on hit
				if(BattleCameraController.instance != null) {
					BattleCameraController.instance.ShakeCamera(0.05f, 0.075f, float.MaxValue, 0.15f);
				}
        	}

			// Update UI
			if (IsFriendly && BattleManager.instance.CurrentPlayerUnit == null) {
				BattleUI.instance.playerUI.ShowUnit(info);
			} else {
				BattleUI.instance.enemyUI.ShowUnit(info);

				// Achievement: Kill an enemy with 500+ damage in Flashback Sorceress
				if(damage >= 500) {
					AchievementManager.Unlock(Achievement.ACH_SORCERESS_SKILL);
				}
			}
		}

		public virtual bool CanDie() {
			return true;
		}

		public void Die() {
			// Disable attacking
			foreach(Collider2D collider in GetComponentsInChildren<Collider2D>()) {
				collider.enabled = false;
			}

			// Setting health to 0 removes any negative overkill. The death coroutine starts before
			// BattleManager is told about the death.
			info.currentHealth = 0;
			anim.SetTrigger("die");

			
			// Shake camera on death
			if(BattleCameraController.instance != null) {
				BattleCameraController.instance.ShakeCamera(0.075f, 0.025f, float.MaxValue, 0.15f);
			}

			StartCoroutine(DeathSequence());
			BattleManager.instance.OnUnitDead(this);
		}

		protected virtual void HitEffect(int damage, bool crit) {
			// Crit chat popups appear only when the encounter allows Twitch messages, and only
			// when the random check passes.
			if(crit && BattleManager.instance.ShowTwitchMessages) {
				// Chance to display twitch message popup
				if(CustomRandom.Bool()) {
					CustomCoroutine.WaitThenExecute(0.5f, () => TwitchChatDisplayer.instance.ShowCrit());
				}
			}
			HitAtPosition(damage, crit, transform.position);
		}

		protected void HitAtPosition(int damage, bool crit, Vector2 position) {
			// noDamageSplash suppresses only the hit particle, not the damage number. A crit
			// doubles the particle's scale, and zero damage shows no number.
			if (!noDamageSplash) { 
				FlashbackFighter.HitEffect hitEffect = FlashbackFighter.HitEffect.HitAt(position, false, true);
				if (crit) {
					hitEffect.transform.localScale = new Vector2(hitEffect.transform.localScale.x * 2, hitEffect.transform.localScale.y * 2);
				}
			}
			if (damage > 0) {
				DamageSplash.CreateSplash(SplashType.Damage, damage.ToString(), position + Vector2.up * damageSplashHeight, null, true, crit);
			}
		}

		public void ShowTargetUI(bool show) {
			targetUI.enabled = show;
		}

		/// <summary>
		/// Subclasses run their own death steps and then yield on this base sequence.
		/// </summary>
		protected virtual IEnumerator DeathSequence() {
			if(BattleCameraController.instance != null) {
				BattleCameraController.instance.Effects.TimeSlow(0.3f, 0.5f);
			}
			yield return new WaitForSeconds(0.15f);
		}

		IEnumerator TurnSequence() {
			doingTurn = true;
			moveHasHit = false;

			// Turn on selection pointer
			selectionPointer.SetTrigger("open");

			AudioController.Instance.PlaySound("UI_SwitchCharacters");

			// Choose and cast move
			yield return StartCoroutine(WaitForMove());

			// Wait until the hit has happened
			while (!moveHasHit) {
				// Polled once per frame until the impact keyframe fires.
				yield return new WaitForEndOfFrame();
			}

			yield return new WaitForSeconds(0.25f);

			doingTurn = false;
		}

		protected virtual BattleMoveAnimation UseMove(BattleMoveData moveData) {
			// The cost is scaled by manaCostMultiplier and rounded, so a cost of 10 at 0.75 gives
			// 7.5, which rounds to 8. The subtraction is not clamped here.
			info.currentMana -= Mathf.RoundToInt(moveData.manaCost * info.manaCostMultiplier);
			if(currentMove.castAnimation != CastAnimation.None) { 
				anim.SetTrigger(currentMove.castAnimation.ToString());
			}

			return BattleMoveAnimation.UseMove(moveData, currentTargets, OnAttackHitKeyframe);
		}

		protected virtual IEnumerator WaitForMove() {
			// The base version finishes at once; subclasses choose and cast their move here.
			yield break;
		}

		bool RollCrit() {
			// Only friendly units can crit. The chance is critChance plus the accumulated
			// critChanceBuff, so 0.15 plus 0.1 gives 25%.
			return IsFriendly && Random.value < (info.critChance + critChanceBuff);
		}

		void OnAttackHitKeyframe() {
			// Setting this lets TurnSequence finish the turn.
			moveHasHit = true;

			bool vorpalActive = false;
			// Mana gain is applied before damage. It is gated on BaseManaGain but grants ManaGain.
			if(currentMove.BaseManaGain != 0) {
				foreach(BattleUnit unit in currentTargets) {
					unit.GainMana(currentMove.ManaGain);
				}
			}
			// Damage and healing exclude each other: a move with both applies only damage.
			if (currentMove.BaseDamage != 0) {
				foreach (BattleUnit unit in currentTargets) {
					bool crit = !currentMove.cannotCrit && RollCrit();

					// The doubled multiplier is cast to int, which truncates it. Example:
					// critDamageMultiplier 1.3 gives 2.6, so the factor is 2, and move damage 10
					// plus buff 3 and modifier 0 deals 26 on a crit.
					float critMultiplier = info.critDamageMultiplier * 2f;
					int damage = (currentMove.Damage + damageBuff + info.damageModifier) * (crit ? (int)critMultiplier : 1);
					unit.TakeHit(damage, crit);
					if(unit.info.Dead) {
						// Becomes true if any target died from this hit, which is what vorpal
						// buffs check.
						vorpalActive = true;
					}
				}
			} else if(currentMove.BaseHealing != 0) {
				foreach (BattleUnit unit in currentTargets) {
					unit.Heal(currentMove.Healing);
				}
			}

			if(currentMove.damageBuff != 0) {
				// A vorpal move buffs only the attacker, and only when a target died; a non-vorpal
				// move gives the damage buff to every target.
				if(currentMove.vorpal) {
					if(vorpalActive) {
						BuffDamage(currentMove.damageBuff);
					}
				} else { 
					foreach(BattleUnit unit in currentTargets) {
						unit.BuffDamage(currentMove.damageBuff);
					}
				}
			}

			if (currentMove.critBuff != 0f) {
				// Crit buffs always go to the attacker; a vorpal move grants one only after a
				// kill.
				if (currentMove.vorpal) {
					if (vorpalActive) {
						BuffCrit(currentMove.critBuff);
					}
				} else {
					BuffCrit(currentMove.critBuff);
				}
			}
		}
	}
}
