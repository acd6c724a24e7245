using UnityEngine;

/// <summary>
/// Animation controller of the fighter: adds the punch it throws in the tavern.
/// </summary>
public class FighterAnimationController : CharacterAnimationController
{
	/// <summary>
	/// Throws a punch.
	/// </summary>
	public void Strike()
	{
		Anim.SetTrigger("strike");
	}
}
