/*
 * Trash bin that empties a held pie. Any held item whose name contains "Pie", except "PieTin" and
 * "SecretPieKey", becomes "SecretPieTin" with the empty tin sprite.
 */
using UnityEngine;

public class PieBinInteractable : EnvironmentInteractable 
{
	[SerializeField] private Sprite emptyTinSprite;
	[SerializeField] private Animation binAnimation;

	public override CursorType GetInteractionType()
	{
		if (CanBinPie()) {
			return base.GetInteractionType();
		}
		return CursorType.Default;
	}

	public override void OnCursorSelectEnd()
	{
		Character c = CharacterSelector.instance.currentCharacter;
		if (CanBinPie())
		{
			AudioController.Instance.PlaySound("Kitchen_Trash");
			c.heldObject.Sprite.sprite = emptyTinSprite;
			c.heldObject.name = "SecretPieTin";
			binAnimation.Play();
		}
	}

	private bool CanBinPie()
	{
		Character c = CharacterSelector.instance.currentCharacter;
		// A held "SecretPieTin" still passes, so binning it again just reapplies the same sprite
		// and name.
		if (c.heldObject != null && c.heldObject.name.Contains("Pie") && c.heldObject.name != "PieTin" && c.heldObject.name != "SecretPieKey") {
			return true;
		}

		return false;
	}

}
