/*
 * Holds one battle unit's serializable data: stats, moves, current health and mana, experience and
 * talent-driven multipliers. Level and progress come from experience by a square-root curve, and
 * Moves comes from the serialized moves list or from moveRefs, depending on hasFixedMoves. Talents
 * and level-ups change stats in place and refill the pool they raise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
	[Serializable]
	public class UnitInfo
	{
		/// <summary>
		/// Amount added to maxHealth, and to maxMana when the unit has mana and does not use ammo,
		/// on each LevelUp.
		/// </summary>
		public const int LEVELUP_STAT_INCREASES = 25;

		#region Fields
		public string displayedName;
		public string portraitIdSuffix;
		private string localizedName;

		[Header("Stats")]
		public int maxHealth;
		public int maxMana;
		public int damageModifier;
		public float stunChance;
		public bool usesAmmo;

		[Header("Moves")]
		public bool hasFixedMoves;
		public List<ScriptableObjectReference> moveRefs = new List<ScriptableObjectReference>();
		[SerializeField] private List<BattleMoveData> moves = new List<BattleMoveData>();
		private List<string> mimickedMoveNames = new List<string>();

		[Header("Status")]
		public int currentHealth;
		public int currentMana;
		public bool manaDisabled;

		[Header("Leveling")]
		public int experience;
		public ScriptableObjectReference talentTreeRef;

		public float critDamageMultiplier = 1;
		public float critChance = 0.15f;
		public float manaCostMultiplier = 1;
		public float healingReceivedMultiplier = 1;
		#endregion

		#region Properties
		public string LocalizedName
		{
			get
			{
				// Localized on first read and cached; an empty result is retried on the next read.
				if (string.IsNullOrEmpty(localizedName))
				{
					localizedName = Localization.LocalizeText(displayedName, false);
				}
				return localizedName;
			}
		}
		public List<string> MimickedMoveNames
		{
			get { return mimickedMoveNames; }
		}
		public List<BattleMoveData> Moves
		{
			get
			{
				if (hasFixedMoves)
				{
					return moves;
				}
				else
				{
					// Built from moveRefs through ConvertList on each read. AddMove and RemoveMove
					// edit only moveRefs, so they change Moves only when hasFixedMoves is false.
					return ScriptableObjectReference.ConvertList<BattleMoveData>(moveRefs);
				}
			}
		}
		public TalentTree TalentTree
		{
			get
			{
				if (talentTreeRef != null)
				{
					return talentTreeRef.GetObject() as TalentTree;
				}
				else
				{
					return null;
				}
			}
		}
		public int Level
		{
			// Example: 250 experience gives a square root of 15.8, times 0.1 is 1.58, floored to
			// 1, so level 2.
			get { return (1 + Mathf.FloorToInt(0.1f * Mathf.Sqrt(experience))); }
		}
		public float NextLevelProgress
		{
			// Fraction of the way from this level's threshold to the next. At 250 experience,
			// level 2 spans 100 to 400, so (250 - 100) / 300 = 0.5.
			get { return (float)(experience - GetExpForLevel(Level)) / (float)(GetExpForLevel(Level + 1) - GetExpForLevel(Level)); }
		}
		public bool Dead
		{
			get { return currentHealth <= 0; }
		}
		public float NormalizedHealth
		{
			get { return (float)currentHealth / (float)maxHealth; }
		}
		#endregion

		#region Public Functions
		public static int GetExpForLevel(int level)
		{
			// Inverse of Level: the threshold for level L is ((L - 1) * 10) squared, so level 1
			// needs 0, level 2 needs 100 and level 3 needs 400.
			return Mathf.RoundToInt(Mathf.Pow((level - 1) * 10, 2));
		}
		public void AddMove(BattleMoveData move)
		{
			moveRefs.Add(new ScriptableObjectReference("Data/FlashbackSorceress/Moves/", move));
		}
		public void RemoveMove(BattleMoveData move)
		{
			// Matches by file name; if nothing matches, Find gives null and Remove leaves the list
			// unchanged.
			ScriptableObjectReference moveRef = moveRefs.Find(x => x.fileName == move.name);
			moveRefs.Remove(moveRef);
		}
		public bool CanUseMove(BattleMoveData move)
		{
			// The cost is scaled and rounded first, so a cost of 10 with a multiplier of 0.8 needs
			// 8 mana.
			return (Mathf.RoundToInt(move.manaCost * manaCostMultiplier) <= currentMana && !manaDisabled);
		}
		public void RestoreHealthAndMana()
		{
			currentHealth = maxHealth;
			currentMana = maxMana;
		}
		public void LevelUp()
		{
			maxHealth += LEVELUP_STAT_INCREASES;
			currentHealth = maxHealth;

			if (maxMana > 0 && !usesAmmo)
			{
				maxMana += LEVELUP_STAT_INCREASES;
				currentMana = maxMana;
			}
		}
		public void GainHealth(int amount)
		{
			currentHealth = Mathf.Clamp(currentHealth + amount, 0, maxHealth);
		}
		public void GainMana(int amount)
		{
			currentMana = Mathf.Clamp(currentMana + amount, 0, maxMana);
		}
		public void SetTalentTree(TalentTree tree)
		{
			talentTreeRef = new ScriptableObjectReference("Data/FlashbackSorceress/Talents/", tree);
		}
		public void ApplyTalent(Talent talent)
		{
			switch (talent.type)
			{
				case TalentType.Health:
					maxHealth += (int)talent.magnitude;
					currentHealth = maxHealth;
					break;
				case TalentType.Mana:
					maxMana += (int)talent.magnitude;
					currentMana = maxMana;
					break;
				case TalentType.Damage:
					damageModifier += (int)talent.magnitude;
					break;
				case TalentType.CritAmount:
					// Percentage talents: a magnitude of 20 adds 0.2, while ManaCost subtracts
					// instead, lowering cost.
					critDamageMultiplier += talent.magnitude * 0.01f;
					break;
				case TalentType.CritChance:
					critChance += talent.magnitude * 0.01f;
					break;
				case TalentType.ManaCost:
					manaCostMultiplier -= talent.magnitude * 0.01f;
					break;
				case TalentType.HealingReceived:
					healingReceivedMultiplier += talent.magnitude * 0.01f;
					break;
				case TalentType.StunChance:
					stunChance += talent.magnitude * 0.01f;
					break;
			}
		}
		#endregion
	}
}
