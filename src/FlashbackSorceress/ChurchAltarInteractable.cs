/*
 * Lets the player place found orbs on the altar one at a time. An orb can go down when its Orb N
 * Found flag is set and its altar object in orbs is not yet active, and each click places the
 * lowest-numbered such orb.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
	public class ChurchAltarInteractable : InteractableObject
	{
		/// <summary>
		/// Needs at least three entries, since orb N is read at index N - 1.
		/// </summary>
		[SerializeField] private List<OverworldSavedObject> orbs = new List<OverworldSavedObject>();

		#region Public Functions
		public override CursorType GetInteractionType()
		{
			if (CanPlaceAnyOrb())
			{
				return CursorType.Putdown;
			}
			else
			{
				return CursorType.Default;
			}
		}
		public override void OnCursorSelectEnd()
		{
			if (CanPlaceAnyOrb())
			{
				PlaceOrb();
			}
		}
		#endregion

		#region Private Functions
		private bool CanPlaceAnyOrb()
		{
			return (CanPlaceOrb(1) || CanPlaceOrb(2) || CanPlaceOrb(3));
		}
		private bool CanPlaceOrb(int orbNumber)
		{
			return GameData.SorceressData.HasFlag("Orb" + orbNumber + "Found") && !orbs[orbNumber - 1].GetState().active;
		}
		private void PlaceOrb()
		{
			// Example: with orbs 1 and 3 found and orb 1 already placed, CanPlaceOrb(1) and
			// CanPlaceOrb(2) are false, so this click places orb 3.
			if (CanPlaceOrb(1))
			{
				orbs[0].SaveEnabled();
				AudioController.Instance.PlaySound("Orb_FinalPickup1");
			}
			else if (CanPlaceOrb(2))
			{
				orbs[1].SaveEnabled();
				AudioController.Instance.PlaySound("Orb_FinalPickup2");
			}
			else if (CanPlaceOrb(3))
			{
				orbs[2].SaveEnabled();
				AudioController.Instance.PlaySound("Orb_FinalPickup3");
			}

			// Set once all three orbs are placed, whatever the order they were placed in.
			if (orbs[0].GetState().active && orbs[1].GetState().active && orbs[2].GetState().active)
			{
				GameData.SorceressData.AddFlag("AllOrbsPlaced");
			}

			OverworldCameraController.instance.Effects.FadeIn(Color.white, 1, true);
		}
		#endregion
	}
}
