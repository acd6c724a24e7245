/*
 * Restarts an animation and plays a sound when the object is selected. A cooldown based on level
 * time drops selections that come too quickly.
 */
using UnityEngine;

public class AnimationInteractable : InteractableObject
{
	[SerializeField]
	private CursorType cursorType;

	[SerializeField]
	private Animation animationToPlay;

	[SerializeField]
	private string soundId;

	[SerializeField]
	private bool randomSound;

	/// <summary>
	/// Starts at 0, so selections in the first cooldownTime seconds after a level loads are ignored
	/// as well.
	/// </summary>
	private float lastInteractTime;

	[SerializeField]
	private float cooldownTime = 0.1f;

	public override CursorType GetInteractionType()
	{
		return cursorType;
	}

	public override void OnCursorSelectStart()
	{
		// With the default 0.1 s cooldown, a selection at 2.05 after one at 2.0 is dropped, and a
		// selection at 2.15 goes through.
		if (Time.timeSinceLevelLoad - lastInteractTime > cooldownTime)
		{
			lastInteractTime = Time.timeSinceLevelLoad;
			if (animationToPlay != null)
			{
				// Stopping first makes Play restart the clip from its beginning even if it is
				// mid-play.
				animationToPlay.Stop();
				animationToPlay.Play();
			}
			if (!string.IsNullOrEmpty(soundId))
			{
				if (randomSound)
				{
					AudioController.Instance.PlayRandomSound(soundId, true, false);
				}
				else
				{
					AudioController.Instance.PlaySound(soundId);
				}
			}
		}
	}
}
