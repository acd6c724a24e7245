/*
 * Holds a fighter's base attack and defense values and scales the attack by percentage patches
 * from the saved fighter data.
 */
using UnityEngine;

namespace FlashbackFighter
{
	[System.Serializable]
	public class DamageStats
	{
		[SerializeField] private float attackDamage;
		public float topDefense;
		public float midDefense;
		public float bottomDefense;

        public float BaseAttackDamage
        {
            get { return attackDamage; }
            set { attackDamage = value; }
        }


        /// <summary>
        /// Patch magnitudes add as percentages to a multiplier that starts at 1. For the player,
        /// AllDamage applies, plus FootDamage on low strikes or HandDamage on others; for anyone
        /// else, HealthNerf applies. For example, base 10 with AllDamage 20 and HandDamage 10 on a
        /// high strike gives 10 × 1.3 = 13.
        /// </summary>
        public float GetAttackDamage(bool isPlayer, FighterController.StrikeType strikeType)
        {
            float mult = 1f;

            if (isPlayer)
            {
                if (GameData.FighterData.HasPatchOfType(PatchType.AllDamage)) { mult += GameData.FighterData.GetPatchMagnitude(PatchType.AllDamage) * 0.01f; }
                if (strikeType == FighterController.StrikeType.FastLow) { if (GameData.FighterData.HasPatchOfType(PatchType.FootDamage)) { mult += GameData.FighterData.GetPatchMagnitude(PatchType.FootDamage) * 0.01f; } }
                else { if (GameData.FighterData.HasPatchOfType(PatchType.HandDamage)) { mult += GameData.FighterData.GetPatchMagnitude(PatchType.HandDamage) * 0.01f; } }
            }
            else if (GameData.FighterData.HasPatchOfType(PatchType.HealthNerf)) { mult += GameData.FighterData.GetPatchMagnitude(PatchType.HealthNerf) * 0.01f; }

            return attackDamage * mult;
        }

        /// <summary>
        /// Takes the largest of the high, mid and low damage and triples it, so the example above
        /// gives 13 × 3 = 39.
        /// </summary>
        public float GetMaxAttackDamage(bool isPlayer)
        {
            float na = GetAttackDamage(isPlayer, FighterController.StrikeType.FastHigh);
            float nb = GetAttackDamage(isPlayer, FighterController.StrikeType.FastMid);
            float nc = GetAttackDamage(isPlayer, FighterController.StrikeType.FastLow);

            float maxStrengthMult = 3f;

            return Mathf.Max(na, Mathf.Max(nb, nc)) * maxStrengthMult;
        }
    }
}
