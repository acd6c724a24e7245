/*
 * Holds one battle move's editable stats and display data as an asset. Damage, Healing and
 * ManaGain add a random roll on each read, while the Base properties expose the raw values.
 * GetDescription localizes the description once and fills its bracketed tokens with colored values
 * adjusted for the given unit. Copy builds a fresh instance from the listed fields.
 */
using UnityEngine;

namespace FlashbackSorceress {
[CreateAssetMenu(fileName = "SorceressMoveData", menuName = "FlashbackSorceress/MoveData", order = 1)]
public class BattleMoveData : ScriptableObject {

	[Header("Display Info")]
	public string displayedName;
	[TextArea]
	public string description;
	public GameObject animationPrefab;
	public CastAnimation castAnimation;

	[Header("Audio")]
	public string soundEffectId;
	public float soundEffectDelay;

	[Header("Type")]
	public MoveType type;
	public MoveTargets targets;

	[Header("Stats")]

	public int variance;
	[SerializeField] private int damage;
	[SerializeField] private int healing;
	public int manaCost;
	[SerializeField] private int manaGain;
	public int damageBuff;
	public float critBuff;
	public bool cannotCrit;
	public bool vorpal;

	public bool gainFocus;

	public string MoveId {
		get {
			return name;
		}
	}

	/// <summary>
	/// Each read rolls again: Random.Range with ints excludes the max, so damage 5 with variance 3
	/// gives 5 to 7, and variance 0 adds 0.
	/// </summary>
	public int Damage {
		get {
			return damage + Random.Range(0, variance);
		}
	}
	public int Healing {
		get {
			return healing + Random.Range(0, variance);
		}
	}
	public int ManaGain {
		get {
			return manaGain + Random.Range(0, variance);
		}
	}

	public int BaseDamage {
		get {
			return damage;
		}
		set {
			damage = value;
		}
	}
	public int BaseHealing {
		get {
			return healing;
		}
		set {
			healing = value;
		}
	}
	public int BaseManaGain {
		get {
			return manaGain;
		}
		set {
			manaGain = value;
		}
	}

	public string LocalizedDescription { get; set; }
	private string LocalizedManaCostString { get; set; }

	/// <summary>
	/// A non-empty result is cached and reused; an empty one is retried on the next call.
	/// </summary>
	private void TryLocalizeDescription() {
		if (string.IsNullOrEmpty(LocalizedDescription)) {
			LocalizedDescription = Localization.LocalizeText(description);
		}

		if (string.IsNullOrEmpty(LocalizedManaCostString)) {
			LocalizedManaCostString = Localization.LocalizeText(MANA_COST_STRING);
		}
	}

	private const string MANA_COST_STRING = "Costs [mana] mana.";

	public string GetDescription(PlayerBattleUnit unit) {
		TryLocalizeDescription();
		string updatedDescription = LocalizedDescription;

		if (unit != null) {
			// Units that use ammo skip this sentence; their cost can still appear through the
			// [ammo] token.
			if (manaCost > 0 && !unit.info.usesAmmo) {
				updatedDescription += $" {LocalizedManaCostString}";
			}

			// Highlighting must come before the token pass below, because it matches the cached
			// sentence text as it is before tokens are replaced.
			if (!unit.info.CanUseMove(this)) {
				string manaCostString = LocalizedManaCostString;
				updatedDescription = updatedDescription.Replace(manaCostString, TextColorUtil.ColorString(manaCostString, TextColorUtil.RED_COLOR));
			}
		}

		// Shown damage includes the unit's buff and modifier, e.g. 10 + 2 + 1 = 13; mana cost is
		// scaled and rounded, e.g. 0.8 × 4 = 3.2 shows 3. Without a unit the raw values are used.
		int fullDamage = damage + (unit != null ? unit.damageBuff + unit.info.damageModifier : 0);
		int fullManaCost = unit != null ? Mathf.RoundToInt(unit.info.manaCostMultiplier * manaCost) : manaCost;

		// Healing, damage buff and mana gain show base values not adjusted for the unit; critBuff
		// 0.25 renders as 25%, and [ammo] shows the bare cost without the variance wording.
		updatedDescription = updatedDescription
			.Replace("[healing]", TextColorUtil.ColorString(GetStatString(healing), TextColorUtil.GREEN_COLOR))
			.Replace("[damage]", TextColorUtil.ColorString(GetStatString(fullDamage), TextColorUtil.RED_COLOR))
			.Replace("[damagebuff]", TextColorUtil.ColorString(GetStatString(damageBuff), TextColorUtil.RED_COLOR))
			.Replace("[critbuff]", TextColorUtil.ColorString((critBuff * 100).ToString("0") + "%", TextColorUtil.PURPLE_COLOR))
			.Replace("[managain]", TextColorUtil.ColorString(GetStatString(manaGain), TextColorUtil.BLUE_COLOR))
			.Replace("[mana]", TextColorUtil.ColorString(GetStatString(fullManaCost), TextColorUtil.BLUE_COLOR))
			.Replace("[focus]", TextColorUtil.ColorString("FOCUS", TextColorUtil.PURPLE_COLOR))
			.Replace("[ammo]", TextColorUtil.ColorString(fullManaCost.ToString(), TextColorUtil.GRAY_COLOR));

		return updatedDescription;
	}

	/// <summary>
	/// Creates a separate instance, so callers can change its Base values without altering the
	/// asset.
	/// </summary>
	public BattleMoveData Copy() {
		BattleMoveData copy = CreateInstance<BattleMoveData>();
		copy.displayedName = displayedName;
		copy.description = description;
		copy.animationPrefab = animationPrefab;
		copy.castAnimation = castAnimation;
		copy.type = type;
		copy.targets = targets;
		copy.damage = damage;
		copy.healing = healing;
		copy.manaCost = manaCost;
		copy.manaGain = manaGain;
		copy.damageBuff = damageBuff;
		copy.critBuff = critBuff;
		copy.cannotCrit = cannotCrit;
		copy.vorpal = vorpal;
		return copy;
	}

	/// <summary>
	/// The upper bound is base + variance - 1 to match the exclusive roll in Damage, Healing and
	/// ManaGain.
	/// </summary>
	private string GetStatString(int baseStat) {
		if (variance > 0) {
			// With variance, a value of 5 and variance 2 shows as "between 5 and 6".
			return string.Format(Localization.LocalizeText("between {0} and {1}"), baseStat.ToString(), (baseStat + variance - 1).ToString());
		}
		else {
			return baseStat.ToString();
		}
	}
}
}
