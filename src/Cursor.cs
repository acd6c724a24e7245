using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-world pointer. It follows the mouse through the screen camera, keeps a list of the
/// interactables its trigger collider touches, sends each the hover messages as it comes under and
/// leaves the pointer, and focuses the one with the highest priority, which alone takes the select
/// messages on "Confirm".
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class Cursor : MonoBehaviour
{
	public static Cursor instance;

	/// <summary>The camera the mouse is read through; Camera.main when none is set.</summary>
	public Camera screenCamera;

	/// <summary>The cursor graphic, moved to the pointer each frame.</summary>
	public VisibleCursor visibleCursor;

	private readonly List<InteractableObject> allInteractables = new List<InteractableObject>();

	private InteractableObject currentInteractable;

	/// <summary>The interactables that last heard OnCursorEnter and not yet OnCursorExit.</summary>
	private List<InteractableObject> hoveredInteractables = new List<InteractableObject>();

	/// <summary>The focused interactable that took the last press, until release or drag off.</summary>
	private InteractableObject selectedInteractable;

	/// <summary>World offset added to the mouse point by SetInputPosition and AdjustCursorPos.</summary>
	private Vector2 inputOffset;

	private bool interactionDuringDialogue;

	private bool blockItemInteractions;

	public InteractableObject CurrentInteractable => currentInteractable;

	/// <summary>Every interactable under the cursor, focused or not.</summary>
	public List<InteractableObject> AllInteractables => allInteractables;

	/// <summary>Whether the cursor keeps interacting while a dialogue is running.</summary>
	public bool InteractionDuringDialogue => interactionDuringDialogue;

	/// <summary>While set, grabbable items are not focused.</summary>
	public bool BlockItemInteractions
	{
		set { blockItemInteractions = value; }
	}

	private bool InteractionBlocked => (bool)DialogueHandler.instance && DialogueHandler.instance.interactionOccurring && !interactionDuringDialogue;

	private void Awake()
	{
		instance = this;
		// The pointer only senses interactables through trigger messages.
		GetComponent<Collider2D>().isTrigger = true;
	}

	private void Update()
	{
		if (InGameOptions.Paused)
		{
			return;
		}
		MoveToPointer();
		SetCurrentInteractable();
		if (currentInteractable != null)
		{
			visibleCursor.SetType(currentInteractable.GetInteractionType());
		}
		visibleCursor.SetMouseDown(Input.GetButton("Confirm"));
		HandleClicks();
	}

	public void SetInteractionDuringDialogueAllowed(bool allowed)
	{
		interactionDuringDialogue = allowed;
	}

	public bool IsHoveringOver(InteractableObject interactable)
	{
		return allInteractables.Contains(interactable);
	}

	/// <summary>The pointer's world position.</summary>
	public Vector2 GetInputPosition()
	{
		return transform.position;
	}

	/// <summary>Puts the pointer at a world position; later mouse moves carry on from there.</summary>
	public void SetInputPosition(Vector2 position)
	{
		inputOffset = position - MouseWorldPoint();
		MoveToPointer();
	}

	/// <summary>Shifts the pointer by a world offset.</summary>
	public void AdjustCursorPos(Vector2 delta)
	{
		// From where the pointer stood: a move of the camera it is read through already carries it.
		SetInputPosition((Vector2)transform.position + delta);
	}

	public void Hide()
	{
		visibleCursor.Hide();
	}

	private Vector2 MouseWorldPoint()
	{
		Camera cam = screenCamera != null ? screenCamera : Camera.main;
		return cam.ScreenToWorldPoint(Input.mousePosition);
	}

	private void MoveToPointer()
	{
		Vector2 pointer = MouseWorldPoint() + inputOffset;
		transform.position = new Vector3(pointer.x, pointer.y, transform.position.z);
		visibleCursor.transform.position = new Vector3(pointer.x, pointer.y, visibleCursor.transform.position.z);
	}

	/// <summary>
	/// Sends OnCursorExit to the interactables no longer hovered and OnCursorEnter to the newly hovered,
	/// the enabled ones under the pointer (while interaction is blocked only those allowed through),
	/// then focuses the one of highest priority (the first touched on a tie).
	/// </summary>
	private void SetCurrentInteractable()
	{
		allInteractables.RemoveAll((InteractableObject x) => x == null);
		bool blocked = InteractionBlocked;
		List<InteractableObject> hovered = allInteractables.FindAll((InteractableObject x) => x.isActiveAndEnabled && (!blocked || x.CanInteractWhileInteractionBlocked) && !(blockItemInteractions && x is GrabbableObject));
		InteractableObject next = null;
		foreach (InteractableObject interactable in hovered)
		{
			if (next == null || interactable.GetPriority() > next.GetPriority())
			{
				next = interactable;
			}
		}
		if (next == null && currentInteractable != null)
		{
			visibleCursor.SetType(CursorType.Default);
		}
		currentInteractable = next;
		List<InteractableObject> previous = hoveredInteractables;
		hoveredInteractables = hovered;
		foreach (InteractableObject left in previous)
		{
			if (left != null && !hovered.Contains(left))
			{
				// Leaving the pressed interactable with the button still held is a drag off.
				bool wasDragOff = left == selectedInteractable && Input.GetButton("Confirm");
				if (left == selectedInteractable)
				{
					selectedInteractable = null;
				}
				left.OnCursorExit(wasDragOff);
			}
		}
		foreach (InteractableObject entered in hovered.FindAll((InteractableObject x) => !previous.Contains(x)))
		{
			entered.OnCursorEnter();
		}
	}

	private void HandleClicks()
	{
		if (Input.GetButtonDown("Confirm"))
		{
			selectedInteractable = currentInteractable;
			if (currentInteractable != null)
			{
				currentInteractable.Click();
			}
		}
		else if (Input.GetButtonUp("Confirm"))
		{
			InteractableObject released = selectedInteractable;
			selectedInteractable = null;
			if (released != null && released == currentInteractable)
			{
				released.OnCursorSelectEnd();
			}
		}
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		foreach (InteractableObject interactable in other.GetComponents<InteractableObject>())
		{
			if (!allInteractables.Contains(interactable))
			{
				allInteractables.Add(interactable);
			}
		}
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		allInteractables.RemoveAll((InteractableObject x) => x == null || x.gameObject == other.gameObject);
	}
}
