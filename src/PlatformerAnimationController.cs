using UnityEngine;

/// <summary>
/// Animation controller of the platformer: adds the fall through the floor boards.
/// </summary>
public class PlatformerAnimationController : CharacterAnimationController
{
	/// <summary>
	/// Starts the falling animation.
	/// </summary>
	public void StartFall()
	{
		Anim.SetBool("falling", true);
	}

	/// <summary>
	/// Ends the falling animation on landing.
	/// </summary>
	public void EndFall()
	{
		Anim.SetBool("falling", false);
	}
}
