/*
 * An asset holding one upgrade's display text, icon, effect type, magnitude and scrap cost.
 * GetDescription localizes the text and fills in the magnitude.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
	/// <summary>
	/// The data for an item upgrade.
	/// </summary>
	[CreateAssetMenu(fileName = "SurvivorUpgradeData", menuName = "FlashbackSurvivor/UpgradeData", order = 1)]
	public class UpgradeData : ScriptableObject
	{
		[Header("Display Info")]
		public string displayedName;
		[TextArea]
		public string description;
		public Sprite iconSprite;
		
		[Header("Effect")]
		public UpgradeType type;
		public float magnitude;
		
		[Header("Cost")]
		public int scrapCost;
		
		public string GetDescription ()
		{
			string textDesc = Localization.LocalizeText(description);
			
			// The "[magnitude]" placeholder becomes the magnitude as a whole number in red; for
			// example, 2.6 shows as "3".
			textDesc = textDesc.Replace("[magnitude]", TextColorUtil.ColorString(magnitude.ToString("0"), TextColorUtil.RED_COLOR));
			
			return textDesc;
		}
	}
}
