/*
 * Kitchen appliance that turns a held pie in one of two sprite states into a finished pie. With
 * power on or no power source, and a held item whose name contains "Pie", a matching sprite makes
 * it clickable. Clicking starts a one-second activation that ends in Deactivate swapping the
 * sprite and renaming the item. Without a pie it falls back to the base dialogue interaction; a
 * pie in any other sprite state gets none.
 */
using UnityEngine;

public class KitchenToolInteractable : EnvironmentDialogueInteractable
{
	[Header("Kitchen Tool")]
	[SerializeField] private Animator anim;
	[SerializeField] private Sprite previousSprite;
	[SerializeField] private Sprite alternatePrevSprite;
	[SerializeField] private Sprite pieSprite;
	[SerializeField] private string newItemName;
	[SerializeField] private PoweredObject powerSource;
	[SerializeField] private string soundId;
	[SerializeField] private string cannotUseDialogueId;

	private bool activated;

	/// <summary>
	/// While activated, CanActivate is false and the else branch fails on activated, so the cursor
	/// is Default.
	/// </summary>
	public override CursorType GetInteractionType()
	{
		if (CanActivate())
		{
			if (PieInCorrectState())
			{
				return CursorType.Action;
			}
		}
		else if (!activated && (powerSource == null || powerSource.PoweredOn))
		{
			return base.GetInteractionType();
		}
		return CursorType.Default;
	}


	public override void OnCursorSelectStart()
	{
		if (CanActivate())
		{
			if (PieInCorrectState())
			{
				activated = true;
				AudioController.Instance.PlaySoundWithPitch(soundId, 1f, 0.75f);
				anim.SetBool("activated", true);
				// activated blocks both branches of this method until Deactivate clears it.
				CustomCoroutine.WaitThenExecute(1f, Deactivate);
			}
		}
		else if (!activated && (powerSource == null || powerSource.PoweredOn))
		{
			base.OnCursorSelectStart();
		}

	}

	/// <summary>
	/// Rechecks the held item at the end, so swapping or dropping the pie during that second leaves
	/// it unchanged while the animator still resets.
	/// </summary>
	private void Deactivate()
	{
		if (gameObject.activeInHierarchy)
		{
			activated = false;
			anim.SetBool("activated", false);
			GrabbableObject heldObj = CharacterSelector.instance.currentCharacter.heldObject;
			if (heldObj != null)
			{
				SpriteRenderer sr = heldObj.Sprite;
				if (PieInCorrectState())
				{
					sr.sprite = pieSprite;
					heldObj.name = newItemName;
					heldObj.WiggleInHand();
					AudioController.Instance.PlaySoundWithPitch("Bubble_Pop", 0.8f, 0.6f);
				}
			}
		}
	}

	private bool PieInCorrectState()
	{
		GrabbableObject heldObj = CharacterSelector.instance.currentCharacter.heldObject;
		if (heldObj != null)
		{
			SpriteRenderer sr = heldObj.Sprite;
			if (sr != null)
			{
				if (sr.sprite == previousSprite || sr.sprite == alternatePrevSprite)
				{
					return true;
				}
			}
		}

		return false;
	}

	private bool CanActivate()
	{
		if (activated) {
			return false;
		}

		bool outletOn = (powerSource == null || powerSource.PoweredOn);
		Character c = CharacterSelector.instance.currentCharacter;
		// Matches the name only; the exact sprite is checked separately by PieInCorrectState.
		return c.heldObject != null && c.heldObject.name.Contains("Pie") && outletOn;
	}
}
