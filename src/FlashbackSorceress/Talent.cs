/*
 * Describes one talent as a stat type and a magnitude, and turns these into a display color, a
 * two-line splash label, a splash kind and a localized description with the magnitude filled in.
 * Every method reads only type and magnitude, and the magnitude is shown as a whole number.
 */
using System;
using UnityEngine;

namespace FlashbackSorceress
{
	[CreateAssetMenu(fileName = "TalentData", menuName = "FlashbackSorceress/TalentData", order = 1)]
	public class Talent : ScriptableObject
	{	
		[Header("Display Info")]
		[TextArea]
		public string description;

		[Header("Effect")]
		public TalentType type;
		public float magnitude;

		public Color GetColor()
		{
			// Any type not listed in the switch stays white.
			var color = Color.white;
			switch (type)
			{
				case TalentType.Damage:
					color = TextColorUtil.RED_COLOR;
					break;
				case TalentType.Health:
				case TalentType.HealingReceived:
					color = TextColorUtil.GREEN_COLOR;
					break;
				case TalentType.Mana:
				case TalentType.ManaCost:
					color = TextColorUtil.BLUE_COLOR;
					break;
				case TalentType.CritAmount:
				case TalentType.CritChance:
					color = TextColorUtil.PURPLE_COLOR;
					break;
				case TalentType.StunChance:
					color = TextColorUtil.GRAY_COLOR;
					break;
			}

			return color;
		}

		public string GetSplashText()
		{
			string text = string.Empty;
			
			switch (type)
			{
				case TalentType.Damage:
					text += Localization.LocalizeText("BASE DAMAGE");
					break;
				case TalentType.Health:
					text += Localization.LocalizeText("MAX HEALTH");
					break;
				case TalentType.HealingReceived:
					text += Localization.LocalizeText("HEALING");
					break;
				case TalentType.Mana:
					text += Localization.LocalizeText("MAX MANA");
					break;
				case TalentType.ManaCost:
					text += Localization.LocalizeText("MANA COSTS");
					break;
				case TalentType.CritAmount:
					text += Localization.LocalizeText("CRIT DAMAGE");
					break;
				case TalentType.CritChance:
					text += Localization.LocalizeText("CRIT CHANCE");
					break;
				case TalentType.StunChance:
					text += Localization.LocalizeText("STUN CHANCE");
					break;
			}

			text += "\n";
			
			// Example: CritChance with magnitude 12.6 gives "CRIT CHANCE\n+13%", because the "0"
			// format rounds to a whole number. ManaCost is shown with a minus sign instead of a
			// plus.
			switch (type)
			{
				case TalentType.Damage:
				case TalentType.Health:
				case TalentType.Mana:
					text += "+" + magnitude.ToString("0");
					break;
				
				case TalentType.CritAmount:
				case TalentType.CritChance:
				case TalentType.StunChance:
				case TalentType.HealingReceived:
					text += "+" + magnitude.ToString("0") + "%";
					break;
				
				case TalentType.ManaCost:
					text += "-" + magnitude.ToString("0") + "%";
					break;
			}

			return text;
		}

		public SplashType GetSplashType()
		{
			switch (type)
			{
				case TalentType.Health:
				case TalentType.HealingReceived:
					return SplashType.Heal;
					
				case TalentType.Mana:
				case TalentType.ManaCost:
					return SplashType.Mana;
					
				// Damage, both crit types and StunChance all fall through to DamageBuff.
				default:
					return SplashType.DamageBuff;
			}
		}

		public string GetDescription(bool colored = false)
		{
			string desc =  Localization.LocalizeText(description);
			string value = colored ? TextColorUtil.ColorString(magnitude.ToString("0"), GetColor()) : magnitude.ToString("0");

			// A space is inserted before the value, and the double-space replace removes one again
			// if the template already had a space there. Example: "Gain [magnitude]% crit" with 15
			// becomes "Gain 15<size=3>%</size> crit".
			desc = desc
				.Replace("[magnitude]", " " + value)
				.Replace("  ", " ")
				.Replace("%", "<size=3>%</size>");
			
			return desc;
		}
	}
}
