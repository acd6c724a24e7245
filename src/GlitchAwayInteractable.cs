/*
 * Glitching object that intensifies its glitch on hover, eases it on exit, and disappears with a
 * glitch sound when clicked.
 */
using UnityEngine;
using DG.Tweening;

public class GlitchAwayInteractable : InteractableObject
{
	[SerializeField] private PiecewiseGlitch glitch;

	public override void OnCursorEnter()
	{
		glitch.IntensifyGlitch(3f);
	}

	public override void OnCursorExit(bool wasDragOff)
	{
		glitch.IntensifyGlitch(0.33f);
	}

	public override void OnCursorSelectEnd()
	{
		AudioController.Instance.PlaySound("glitch");
		Destroy(gameObject);
	}

}
