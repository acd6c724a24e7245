/*
 * Plays a hover animation clip and an optional sound when the cursor enters or leaves the object.
 * The enter and exit paths mirror each other but pass different random ranges and arguments to the
 * audio call.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class AnimationHoverInteractable : InteractableObject
{
	[SerializeField]
	private AnimationClip onCursorEnterAnim;

	[SerializeField]
	private AnimationClip onCursorExitAnim;

	[SerializeField]
	private string audioClipEnter;

	[SerializeField]
	private string audioClipExit;

	public override void OnCursorEnter()
	{
		// Looks the clip up by name, so the assigned clip must also be registered on the sibling
		// Animation component.
		GetComponent<Animation>().Play(onCursorEnterAnim.name);
		if (!string.IsNullOrEmpty(audioClipEnter))
		{
			// The third argument varies randomly between 0.9 and 1.2 on each entry.
			AudioController.Instance.PlaySoundAtLimitedFrequency(audioClipEnter, 0.05f, 0.9f + Random.value * 0.3f, 0.25f, string.Empty);
		}
	}

	public override void OnCursorExit(bool wasDragOff)
	{
		GetComponent<Animation>().Play(onCursorExitAnim.name);
		if (!string.IsNullOrEmpty(audioClipExit))
		{
			// The exit variant ranges from 0.8 to 1.1 and passes "off" where the enter call passes
			// an empty string.
			AudioController.Instance.PlaySoundAtLimitedFrequency(audioClipExit, 0.05f, 0.8f + Random.value * 0.3f, 1f, "off");
		}
	}
}
