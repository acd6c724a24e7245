using UnityEngine;

/// <summary>
/// Turns a character's head toward what it tracks: the selected character, the cursor, a
/// transform or a point. The head tilts up or down by at most maxAngle; a target behind it is
/// looked at over the shoulder by mirroring the head, unless looking backward is not allowed.
/// </summary>
public class HeadRotator : MonoBehaviour
{
	private enum TrackMode
	{
		SelectedCharacter,
		Cursor,
		CursorLookingForward,
		SpecificTarget,
		Point
	}

	[SerializeField]
	private TrackMode mode = TrackMode.Cursor;
	[SerializeField]
	private float maxAngle = 30f;
	[SerializeField]
	private float rotateSpeed = 8f;

	/// <summary>
	/// Set while the face looks out of the screen; the head then stays upright.
	/// </summary>
	public bool faceLookingForward;

	/// <summary>
	/// The side the body faces, which is the head's forward.
	/// </summary>
	[HideInInspector]
	public bool facingLeft;

	private Transform specificTarget;
	private Vector2 point;

	/// <summary>
	/// When set, a target behind the head is never looked back at.
	/// </summary>
	public bool CannotLookBackward { get; set; }

	public void TrackSelectedCharacter()
	{
		mode = TrackMode.SelectedCharacter;
	}

	public void TrackCursor()
	{
		mode = TrackMode.Cursor;
	}

	/// <summary>
	/// Tracks the cursor without ever looking backward.
	/// </summary>
	public void TrackCursorLookingForward()
	{
		mode = TrackMode.CursorLookingForward;
	}

	public void TrackSpecificTarget(Transform target)
	{
		mode = TrackMode.SpecificTarget;
		specificTarget = target;
	}

	public void TrackPoint(Vector2 point)
	{
		mode = TrackMode.Point;
		this.point = point;
	}

	private void LateUpdate()
	{
		float angle = 0f;
		bool lookBack = false;
		Vector2 target;

		if (!faceLookingForward && GetTarget(out target))
		{
			// Differences are taken per axis, so far-off points such as float.MaxValue stay finite.
			float forward = (target.x - transform.position.x) * (facingLeft ? -1f : 1f);
			float up = target.y - transform.position.y;

			lookBack = forward < 0f && !CannotLookBackward && mode != TrackMode.CursorLookingForward;
			angle = Mathf.Clamp(Mathf.Atan2(up, Mathf.Abs(forward)) * Mathf.Rad2Deg, -maxAngle, maxAngle);
		}

		// A mirrored head turns the other way for the same tilt.
		Vector3 scale = transform.localScale;
		scale.x = Mathf.Abs(scale.x) * (lookBack ? -1f : 1f);
		transform.localScale = scale;

		float z = Mathf.LerpAngle(transform.localEulerAngles.z, lookBack ? -angle : angle, rotateSpeed * Time.deltaTime);
		transform.localEulerAngles = new Vector3(0f, 0f, z);
	}

	/// <summary>
	/// The world point tracked in the current mode; false when there is none, or when the
	/// selected character is this one.
	/// </summary>
	private bool GetTarget(out Vector2 target)
	{
		target = point;

		switch (mode)
		{
		case TrackMode.SelectedCharacter:
			Character selected = CharacterSelector.instance.currentCharacter;
			if (selected == null || transform.IsChildOf(selected.transform))
			{
				return false;
			}
			HeadRotator selectedHead = selected.GetComponentInChildren<HeadRotator>();
			target = selectedHead != null ? selectedHead.transform.position : selected.transform.position;
			return true;
		case TrackMode.Cursor:
		case TrackMode.CursorLookingForward:
			if (Cursor.instance == null)
			{
				return false;
			}
			target = Cursor.instance.GetInputPosition();
			return true;
		case TrackMode.SpecificTarget:
			if (specificTarget == null)
			{
				return false;
			}
			target = specificTarget.position;
			return true;
		default:
			return true;
		}
	}
}
