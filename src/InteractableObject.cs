/*
 * Base cursor target for the game's clickable objects. It supplies priority constants, a cursor
 * type, focus queries and click handling with double-click detection. Subclasses override the
 * virtual hooks.
 */
using UnityEngine;

public class InteractableObject : SaveLoadable
{
	protected const int HIGH_PRIORITY = 5;

	protected const int CHARACTER_PRIORITY = 3;

	protected const int ENVIRONMENT_PRIORITY = 2;

	protected const int GRABBABLE_PRIORITY = 1;

	protected const int OBJECTSLOT_PRIORITY = 0;

	private float lastClickedTime;

	private const float DOUBLE_CLICK_THRESHOLD = 0.5f;

	public virtual bool CanInteractWhileInteractionBlocked => false;

	public bool IsCurrentFocus
	{
		get
		{
			// Focused only when a Cursor exists and its current interactable is this object.
			if ((bool)Cursor.instance && Cursor.instance.CurrentInteractable == this)
			{
				return true;
			}
			return false;
		}
	}

	public bool Interacting => (bool)Cursor.instance && Cursor.instance.AllInteractables.Contains(this);

	public void Click()
	{
		// A click within 0.5 s of the last recorded click is a double click. The time is not
		// re-recorded then, so clicks at 1.0, 1.3 and 1.6 give one double (1.3), and at 1.6 a new
		// start (0.6 s after 1.0).
		if (Time.timeSinceLevelLoad - lastClickedTime < 0.5f)
		{
			OnDoubleClick();
		}
		else
		{
			lastClickedTime = Time.timeSinceLevelLoad;
		}
		// Selection start fires on every click, double or not.
		OnCursorSelectStart();
	}

	public virtual CursorType GetInteractionType()
	{
		return CursorType.Default;
	}

	public virtual int GetPriority()
	{
		return 0;
	}

	public virtual float GetCursorPullFactor()
	{
		return 0f;
	}

	public virtual void OnCursorEnter()
	{
	}

	public virtual void OnCursorSelectStart()
	{
	}

	public virtual void OnCursorSelectEnd()
	{
	}

	public virtual void OnCursorExit(bool wasDragOff)
	{
	}

	protected virtual void OnDoubleClick()
	{
	}
}
