using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
	/// <summary>
	/// A class that holds all the stats of any given unit (hero, enemy, npc) in the game, both in or out of combat
	/// Stat upgrades will be done on a unit-by-unit basis
	/// </summary>
	[Serializable]
	public class UnitStats
	{
		public bool isFriendly;
		public bool isCompanion;
		
		public string unitId;
		
		[TextArea]
		public string description;
		
		// the distance this unit can move in combat
		[SerializeField]
		int moveRange;
		// the max distance away enemies can be attacked
		[SerializeField]
		int attackRange;
		// their attack damage per attack
		[SerializeField]
		int attackDamage;
		// the max health they have going into combat
		[SerializeField]
		int maxHealth;
		// the amount of pushback when attacked
		[SerializeField]
		int attackPush;
		
		/// <summary>
		/// Scrap bounds are inclusive; RandomScrapDrop yields a whole number from min to max.
		/// </summary>
		[SerializeField]
		int minScrapDrop;
		[SerializeField]
		int maxScrapDrop;
		
		// the health they have during combat
		public int currentHealth;

        [HideInInspector]
        public int customUse; // A variable that can be defined for whatever
		
		[SerializeField]
		List<StatusEffect> statusEffects = new List<StatusEffect>();
		
		/// <summary>
		/// The status effect list is copied into a new list, so later changes to the argument do
		/// not reach this unit. A null list throws here.
		/// </summary>
		public UnitStats (bool isFriendly, bool isCompanion, string unitId, string description, int moveRange, int attackRange, int attackDamage, int maxHealth, int attackPush, int currentHealth, List<StatusEffect> statusEffects, int minScrapDrop, int maxScrapDrop)
		{
			this.isFriendly = isFriendly;
			this.isCompanion = isCompanion;
			
			this.unitId = unitId;
			
			this.description = description;
			
			this.moveRange = moveRange;
			this.attackRange = attackRange;
			this.attackDamage = attackDamage;
			this.maxHealth = maxHealth;
			this.attackPush = attackPush;
			
			this.minScrapDrop = minScrapDrop;
			this.maxScrapDrop = maxScrapDrop;
			
			this.currentHealth = currentHealth;
			
			this.statusEffects = new List<StatusEffect>();
			this.statusEffects.AddRange(statusEffects);
		}
		
		
		public int MoveRange
		{
			get
			{
				// Cheats only lift the stats of the player's own hero: friendly and not a
				// companion. 9999 stands in for "unlimited" and skips upgrades.
				if(CheatsHandler.instance && CheatsHandler.instance.CheatIsActive(CheatType.InfiniteSpeed) && isFriendly && !isCompanion) return 9999;
				
				else return moveRange + SpeedUpgrades();
			}
		}

		public int AttackRange
		{
			get
			{
				if(CheatsHandler.instance && CheatsHandler.instance.CheatIsActive(CheatType.InfiniteRange) && isFriendly && !isCompanion) return 9999;
				
				else return attackRange + RangeUpgrades();
			}
			
			set
			{
				// Setting writes the base range only; the getter still adds any upgrade on top.
				attackRange = value;
			}
		}
		
		public int AttackDamage
		{
			get
			{
				// if infinite damage cheat is on, return a high number that's good enough for death
				if(CheatsHandler.instance && CheatsHandler.instance.CheatIsActive(CheatType.InfiniteDamage) && isFriendly && !isCompanion) return 9999;
				
				else return attackDamage + DamageUpgrades();
			}
			set
			{
				// Setting writes the base damage; upgrades are still added when read.
				attackDamage = value;
			}
				
		}
		
		public int MaxHealth
		{
			// Max health, push and piercing take no cheat; piercing comes only from upgrades.
			get { return maxHealth; }
		}
		
		public int AttackPush
		{
			get { return attackPush; }
		}
		public int AttackPiercing
		{
			get {return PiercingUpgrades();}
		}
		public bool AttackChaining
		{
			// Chain shot is cheat-only and applies to every unit, friendly or not, unlike the
			// other cheats.
			get { return ChainingUpgrades(); }
		}
										
		public int RandomScrapDrop
		{
			// Random.value can be 1, so max is reachable. Rounding makes the ends half as likely
			// as middle values: with min 2 and max 4, 2 and 4 each come up about 25% of the time
			// and 3 about 50%.
			get{ return minScrapDrop + Mathf.RoundToInt( ((maxScrapDrop - minScrapDrop)*UnityEngine.Random.value)); }
		}								
		
		// returns the base attack range (not including upgrades)
		public int BaseAttackRange
		{
			get { return attackRange; }
		}
		
		/// <summary>
		/// The list is copied by the constructor, so the copy's effects can change on their own,
		/// but the effect objects inside are shared.
		/// </summary>
		public UnitStats Copy ()
		{
			return new UnitStats(isFriendly, isCompanion, unitId, description, moveRange, attackRange, attackDamage, maxHealth, attackPush, currentHealth, statusEffects, minScrapDrop, maxScrapDrop)
			{ customUse = customUse };
		}
		
		// Methods to manipulate the unit's status effects.
		public void AddStatusEffect (StatusEffect effect)
		{
			// Duplicates are ignored, so one effect appears at most once and one ClearStatusEffect
			// removes it fully.
			if(!statusEffects.Contains(effect))
			{
				statusEffects.Add(effect);
			}
		}
		public void ClearStatusEffect (StatusEffect effect)
		{
			if(statusEffects.Contains(effect))
			{
				statusEffects.Remove(effect);
			}
		}
		public bool HasStatusEffect (StatusEffect effect)
		{
			return statusEffects.Contains(effect);
		}

		/// <summary>
		/// Only the highest upgrade of a type counts; upgrades of the same type do not stack. The
		/// magnitude is cut to an int, so 2.9 gives 2.
		/// </summary>
		int SpeedUpgrades()
		{
			if(unitId == "survivor" && GameData.SurvivorData.HasUpgradeOfType(UpgradeType.SurvivorMovement))
			{
				return (int)GameData.SurvivorData.HighestMagnitudeOfUpgradeType(UpgradeType.SurvivorMovement);
			}
			else return 0;
		}
		int PiercingUpgrades()
		{
			if(unitId == "survivor" && GameData.SurvivorData.HasUpgradeOfType(UpgradeType.SurvivorPiercing))
			{
				return (int)GameData.SurvivorData.HighestMagnitudeOfUpgradeType(UpgradeType.SurvivorPiercing);
			}
			else return 0;
		}

		bool ChainingUpgrades()
		{
			if(CheatsHandler.instance != null && CheatsHandler.instance.CheatIsActive(CheatType.ChainShot))
			{
				return true;
			}
			else return false;
		}
		int DamageUpgrades()
		{
			if(unitId == "survivor" && GameData.SurvivorData.HasUpgradeOfType(UpgradeType.SurvivorDamage))
			{
				return (int)GameData.SurvivorData.HighestMagnitudeOfUpgradeType(UpgradeType.SurvivorDamage);
			}
			else if(unitId == "rocky" && GameData.SurvivorData.HasUpgradeOfType(UpgradeType.RockyDamage))
			{
				return (int)GameData.SurvivorData.HighestMagnitudeOfUpgradeType(UpgradeType.RockyDamage);
			}
			else
			{
				return 0;
			}
		}
		int RangeUpgrades()
		{
			if(unitId == "survivor" && GameData.SurvivorData.HasUpgradeOfType(UpgradeType.SurvivorRange))
			{
				return (int)GameData.SurvivorData.HighestMagnitudeOfUpgradeType(UpgradeType.SurvivorRange);
			}
			else return 0;
		}
	}
}
