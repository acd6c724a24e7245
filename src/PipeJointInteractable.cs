/*
 * Rotating pipe joint: each click turns it a quarter turn and advances quadrant, and Update eases
 * the visible rotation toward the target each frame.
 */
using UnityEngine;
using DG.Tweening;

public class PipeJointInteractable : InteractableObject
{
	public int quadrant;
	[SerializeField] private int totalQuadrants = 4;
	[SerializeField] private Transform rotator;

	private bool active = true;
	private float lastSpinTime;
	private float currentRotation;
	private float intendedRotation;

	const float SPIN_TIME = 0.5f;

	private void Awake()
	{
		// Maps the starting quadrant to an angle: 0 to 90, 1 to 180, 2 to 270, 3 to 0; any other
		// value leaves 0.
		switch (quadrant) 
		{
			case 0:
				intendedRotation = 90f;
				break;
			case 1:
				intendedRotation = 180f;
				break;
			case 2:
				intendedRotation = 270f;
				break;
			case 3:
				intendedRotation = 0f;
				break;
			default: 
				break;
		}
		currentRotation = intendedRotation;
		UpdateRotation();
	}

	public override CursorType GetInteractionType()
	{
		return active ? CursorType.OrbLight : CursorType.Default;
	}

	public override void OnCursorSelectEnd()
	{
		if (active)
		{
			active = false;
			// Clicks are ignored for SPIN_TIME seconds after each turn.
			CustomCoroutine.WaitThenExecute(SPIN_TIME, ReActivate);
			GetComponent<Animation>().Stop();
			GetComponent<Animation>().Play();
			lastSpinTime = Time.timeSinceLevelLoad;
			// The target keeps growing (90, 180, 270, 360, ...) instead of wrapping, while
			// quadrant wraps; with 4 quadrants, 3 becomes 0.
			intendedRotation += 90f;
			quadrant = (quadrant + 1) % totalQuadrants;

			AudioController.Instance.PlayRandomSound("Squeak", true);
		}
	}

	private void ReActivate()
	{
		active = true;
	}

	private void UpdateRotation()
	{
		// The blend factor is twice the time since the last click, so it reaches 1 and lands on
		// the target half a second after a click. At 0.25 s, each frame covers half the remaining
		// gap.
		currentRotation = Mathf.Lerp(currentRotation, intendedRotation, (Time.timeSinceLevelLoad - lastSpinTime) * 2f);
		rotator.localRotation = Quaternion.Euler(0f, 0f, currentRotation);
	}

	private void Update ()
	{
		if (InGameOptions.Paused)
			return;

		UpdateRotation();
	}

}
