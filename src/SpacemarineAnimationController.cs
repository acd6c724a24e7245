using UnityEngine;

/// <summary>
/// Animation controller of the spacemarine: adds aiming the gun, high or low. Firing is the
/// Animator's "fire gun" trigger.
/// </summary>
public class SpacemarineAnimationController : CharacterAnimationController
{
	/// <summary>
	/// Raises the gun to aim, or lowers it.
	/// </summary>
	public void SetAimingGun(bool aiming)
	{
		Anim.SetBool("aiming gun", aiming);
	}

	/// <summary>
	/// Aims high when true, level when false.
	/// </summary>
	public void SetAimHeight(bool high)
	{
		Anim.SetBool("aim high", high);
	}
}
