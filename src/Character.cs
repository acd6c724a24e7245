/*
 * Per-character component that holds selection state, the current room, the sorting order and two
 * carry slots, one for the hand and one for the head. CharacterSelector calls Activate and
 * Deactivate to switch a character between player-controlled and clickable. Grabbing into a full
 * hand can swap the held object into the slot the target sits in.
 */
using UnityEngine;
using FlashbackSurvivor;

/// <summary>
/// Movement and the other accessors look this component up with GetComponent, so it must be
/// present.
/// </summary>
[RequireComponent(typeof(CharacterMovement))]
public class Character : MonoBehaviour
{
	public enum Type
	{
		Spacemarine,
		FirstPersonProtagonist,
		Fighter,
		Sorceress,
		Survivor,
		Platformer,
        /// <summary>
        /// NUM_CHARACTERS equals 6, the count of the entries above it; Other and Any come after it.
        /// </summary>
        NUM_CHARACTERS,
        Other,
        Any
	}
	
	public Type type;
	
	public CharacterAnimationController animationController;

    [HideInInspector]
    public Character characterFocus;

    [HideInInspector]
	public GrabbableObject heldObject;
	[HideInInspector]
	public GrabbableObject headObject;
	
	[HideInInspector]
	public Room currentRoom;
	
	/// <summary>
	/// Passed to SetWalking when walking stops, in place of the move speed used while walking.
	/// </summary>
	public const float GROUND_OFFSET = 2.25f;

    [SerializeField]
    private RecursiveSortingOrder layerSorter;

	bool outside;



	[Header("DEBUG")]
	[SerializeField]
	private int debugStartProgress = 1;

	public bool IsSelected
	{
		get
		{
			// The null check lets this property be read before any selector exists.
			if(CharacterSelector.instance != null)
			{
				return CharacterSelector.instance.currentCharacter == this;
			}
			
			return false;	
		}
	}
	
	public HumanDialogue Dialogue
	{
		// This looks the component up again on every access and yields null when there is no
		// HumanDialogue.
		get{ return GetComponent<HumanDialogue>(); }
	}
	public CharacterMovement Movement
	{
		get{ return GetComponent<CharacterMovement>(); }
	}
	
	public bool Outside
	{
		get{ return outside; }
	}
	
	
	
	
	
	void Awake ()
	{
		// debugStartProgress is a start point for trying a character in the editor; in a build the
		// saved progress stands, so loading a scene does not reset it.
		if (Application.isEditor)
			GameData.SetCharacterProgression(type, debugStartProgress);
	}
	void Start ()
	{
		// A room assigned in the inspector becomes the parent, matching what EnterRoom does at
		// runtime.
		if(currentRoom != null)
		{
			transform.parent = currentRoom.transform;
		}
	}


    public void Activate()
    {
        Movement.enabled = true;
        GetComponent<CharacterInteractable>().enabled = false;

        if (layerSorter != null)
        {
            // 200 stays above the index*20 orders of unselected characters while the list has at
            // most ten entries (index 9 gives 180).
            layerSorter.SetSortingOrder(200);
        }
        animationController.Activate();
    }
    public void Deactivate()
    {
        Movement.enabled = false;
        Movement.animController.SetWalking(false, GROUND_OFFSET);
        GetComponent<CharacterInteractable>().enabled = true;

        // The position in the selector's list spaces idle characters apart; for example, index 3
        // gives order 60.
        int layer = CharacterSelector.instance.Characters.IndexOf(this) * 20;
        if (layerSorter != null)
        {
            layerSorter.SetSortingOrder(layer);
        }
        animationController.Deactivate();
    }
	
	public void SetOutside (bool outside)
	{
		this.outside = outside;
		layerSorter.SetSortingLayer(outside ? "BehindTavern" : "Character");
		
		var anim = animationController.GetComponent<Animator>();
		CustomAnimator.SafeSetTrigger(anim, "stepover");
	}


    /// <summary>
    /// Sets this character's parent room to the new room.
    /// </summary>
    public void EnterRoom (Room room)
	{
		currentRoom = room;
		transform.parent = room.transform;
	}
	
	/// <summary>
	/// Grabs the object, assigning it to the right slot
	/// </summary>
	public void GrabObject (GrabbableObject obj)
	{
		// With a full hand, the grab only goes ahead if TryGrabWhenObjectHeld first frees the hand
		// by swapping.
		if(obj.grabType == GrabbableObject.GrabType.Hand)
		{
			if(heldObject == null || TryGrabWhenObjectHeld(obj))
			{
				obj.PickUp(this);
				animationController.leftHand.SetHandState(CharacterHand.State.Gripping);
				heldObject = obj;	
			}
		}
		else if (obj.grabType == GrabbableObject.GrabType.Head)
		{
			// The head slot has no swap path, so a second head object is ignored while one is
			// worn.
			if(headObject == null)
			{
				obj.PickUp(this);
				headObject = obj;
			}
		}
	}
	
	public void PlaceObjectOnSlot (ObjectSlot slot)
	{
		// The held object takes precedence; if it cannot go on this slot, the head object is not
		// tried.
		if(heldObject != null)
		{
			if(heldObject.CanPutDownOn(slot))
			{
				heldObject.PutDown(slot);
				animationController.leftHand.SetHandState(CharacterHand.State.Fist);
				heldObject = null;
			}
		}
		else if(headObject != null)
		{
			if(headObject.CanPutDownOn(slot))
			{
				headObject.PutDown(slot);
				headObject = null;
			}
		}
	}

	public void LoseHeldItem ()
	{
		if(heldObject != null)
		{
			heldObject.Drop();
			animationController.leftHand.SetHandState(CharacterHand.State.Fist);
			heldObject = null;	
		}	
	}
	
	public void LoseHeadItem ()
	{
		if(headObject != null)
		{
			headObject.Drop();
			headObject = null;
		}
	}
	
	/// <summary>
	/// If the target sits in an ObjectSlot that accepts the current held object, that object is put
	/// down there and true is returned, so GrabObject picks up the target as a swap. Otherwise the
	/// held object wiggles and plays its pickup sound, and false is returned.
	/// </summary>
	bool TryGrabWhenObjectHeld (GrabbableObject obj)
	{
		if(obj.transform.parent != null)
		{
			ObjectSlot slot = obj.transform.parent.GetComponent<ObjectSlot>();
			
			if(slot != null && heldObject != null && slot.CanPlaceObjectOnThis(heldObject))
			{
				PlaceObjectOnSlot(slot);
				return true;
			}
		}
		if(heldObject != null)
		{
			heldObject.WiggleInHand();
			heldObject.PlayPickupSound();
		}
		
		
		return false;
	}

}
