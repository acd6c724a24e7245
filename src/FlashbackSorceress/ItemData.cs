/*
 * Describes an inventory item as a Unity asset: its use flags, gold value, sprite and sound ids,
 * and an optional battle move. That move supplies the display name, and it also supplies the
 * description when none is written. Written descriptions are localized on first request and then
 * cached.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FlashbackSorceress
{
	[CreateAssetMenu(fileName = "SorceressMoveData", menuName = "FlashbackSorceress/ItemData", order = 1)]
	public class ItemData : ScriptableObject
	{
		[Header("Item Params")]
		[TextArea]
		public string description;
		public bool consumable;
		public bool usableInBattle;
		public bool usableInWorld;
		public int goldValue;

		[Header("Battle")]
		public BattleMoveData triggeredMove;

		[Header("Aesthetic")]
		public Sprite sprite;
		public string useSoundId;
		public string pickupSoundId;
		private string localizedDescription;

		public string ItemId => name;

		/// <summary>
		/// Without a triggered move, the name comes from the asset name passed through
		/// CustomString.SpaceCamelCase.
		/// </summary>
		public string DisplayName => triggeredMove == null ? CustomString.SpaceCamelCase(name,false) : triggeredMove.displayedName;

		public string GetDescription()
		{
			if(string.IsNullOrEmpty(description) && triggeredMove != null)
			{
				return triggeredMove.GetDescription(null);
			}

			LocalizeDescription();
			return localizedDescription;
		}

		void LocalizeDescription()
		{
			// An empty cached result counts as not yet localized, so it is retried on the next
			// call.
			if(string.IsNullOrEmpty( localizedDescription))
			{
				localizedDescription = Localization.LocalizeText(description, false);
			}
		}
	}
}
