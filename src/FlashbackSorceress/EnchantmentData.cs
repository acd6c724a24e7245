/*
 * An asset describing one enchantment: its display text and icon, its effect type and magnitude,
 * and its gold price. GetDescription replaces every "[magnitude]" token in the description with
 * the magnitude, formatted with no decimals and colored red.
 */
using UnityEngine;
using FlashbackFighter;

namespace FlashbackSorceress {
	[CreateAssetMenu(fileName = "EnchantmentData", menuName = "FlashbackSorceress/EnchantmentData", order = 1)]
	public class EnchantmentData : ScriptableObject {
		[HeaderAttribute("Display Info")]
		public string displayedName;
		[TextArea]
		public string description;
		public Sprite iconSprite;

		[HeaderAttribute("Effect")]
		public EnchantmentType type;
		public float magnitude;

		[HeaderAttribute("Cost")]
		public int goldCost;

		public string GetDescription() {
			string output = description;

			// With the "0" format, a magnitude of 25 shows as 25 and 2.4 shows as 2.
			output = output.Replace("[magnitude]", TextColorUtil.ColorString(magnitude.ToString("0"), TextColorUtil.RED_COLOR));

			return output;
		}
	}
}
