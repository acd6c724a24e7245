/*
 * Lets the player grab ankhs once the JackalSpokenTo flag is set, with the grab cursor shown only
 * then. Every grab raises the saved ankh count by one and plays a sound, but a bugged-out ankh
 * skips GotItem.
 */
using UnityEngine;

namespace FlashbackSorceress
{
	public class AnkhItem : OverworldItemInteractable
	{
		[Header("Ankh Item")]
		[SerializeField] private bool buggedOut;
		/// <summary>
		/// Static, so the cheating message shows at most once across all ankhs: on the first bugged
		/// grab made while the count is above 35.
		/// </summary>
		private static bool twitchChatShown;

		#region Public Functions
		public override CursorType GetInteractionType()
		{
			if (GrabbingEnabled())
			{
				return base.GetInteractionType();
			}
			return CursorType.Default;
		}
		#endregion

		#region Inherited Functions
		protected override void TryGrabItem()
		{
			if (GrabbingEnabled())
			{
				if (!buggedOut)
				{
					GotItem();
				}
				else if (!twitchChatShown && GameData.SorceressData.ankhs > 35)
				{
					GameData.SorceressData.AddFlag("BuggedAnkhGrabbed");
					TwitchChatDisplayer.instance.ShowCheating();
					twitchChatShown = true;
				}
				GameData.SorceressData.ankhs++;
				AudioController.Instance.PlaySoundAtLimitedFrequency("Ankh_Pickup", 0.1f);
			}
		}
		#endregion

		#region Private Functions
		private bool GrabbingEnabled()
		{
			return GameData.SorceressData.HasFlag("JackalSpokenTo");
		}
		#endregion
	}
}
