using UnityEngine;

/// <summary>
/// Animation controller of the first-person protagonist: adds gripping a held item tightly.
/// </summary>
public class FPPAnimationController : CharacterAnimationController
{
	/// <summary>
	/// Grips the held item tightly, or relaxes the grip.
	/// </summary>
	public void SetGrippingItem(bool gripping)
	{
		Anim.SetBool("gripping item", gripping);
	}
}
