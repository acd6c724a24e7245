/*
 * Moves an item between world slots and a character's hand or head, and keeps that placement saved
 * through GameData. Initialize restores the saved state, which may hand the item straight to a
 * character. PickUp and PutDown are the two transitions. Each one stops running wiggles, reparents
 * and snaps the item, sets sprite sorting against its new parent, toggles hideOnGrab and the
 * collider, saves, and spawns a pickup effect. Sounds are skipped during the first second after
 * Initialize, which keeps load-time placement silent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GrabbableObject : InteractableObject
{
	public enum State
	{
		Free,
		Held
	}

	public enum GrabType
	{
		Hand,
		Head
	}

	private const string DEFAULT_GRAB_SOUND = "GrabItem_Generic";

	private const string DEFAULT_PLACE_SOUND = "PlaceItem_Generic";

	public GrabType grabType;

	[SerializeField]
	private bool deactivated;

	[Header("Grabbing Params")]
	[SerializeField]
	private bool important;

	[SerializeField]
	protected SpriteRenderer sprite;

	public Transform basePoint;

	[SerializeField]
	private ParticleSystem grabParticles;

	[SerializeField]
	private float grabbedRotation = -45f;

	[SerializeField]
	private float restingRotation;

	[SerializeField]
	private SpriteRenderer overlapSprite;

	[SerializeField]
	private bool overlapUnder;

	[SerializeField]
	private GameObject hideOnGrab;

	[SerializeField]
	private bool disableColliderOnGrab;

	[Header("Sound / Dialogue")]
	[SerializeField]
	private string grabSoundId;

	[SerializeField]
	private string placeSoundId;

	[SerializeField]
	private string onPickupDialogueId;

	private GameObject pickupEffect;

	protected State state;

	/// <summary>
	/// Local position applied under the hand or head marker after reparenting.
	/// </summary>
	private readonly Vector2 HAND_CENTER_OFFSET = new Vector2(0.135f, -0.01f);

	private float initTime;

	public SpriteRenderer Sprite => sprite;

	public bool IsHeld => state == State.Held;

	public bool Deactivated => deactivated;

	/// <summary>
	/// Uses unscaled time, so the one-second sound guard runs even while time scale is zero.
	/// </summary>
	private float TimeSinceInit => Time.unscaledTime - initTime;

	public virtual void Initialize()
	{
		initTime = Time.unscaledTime;
		if (sprite == null)
		{
			sprite = GetComponent<SpriteRenderer>();
		}
		// Runs after the sprite fallback, because a restore may call PickUp, which uses the
		// sprite.
		LoadState();
	}

	private void LoadState()
	{
		SaveLoad.ItemPlacement itemState = GameData.GetItemState(this);
		if (itemState != null)
		{
			base.gameObject.SetActive(itemState.active);
			deactivated = !itemState.activated;
			if (itemState.characterId != Character.Type.Other)
			{
				// A held item is handed to its character and skips the position and room restore.
				CharacterSelector.instance.GetCharacter(itemState.characterId).GrabObject(this);
				return;
			}
			base.transform.position = itemState.position;
			if (!string.IsNullOrEmpty(itemState.roomName))
			{
				// Re-parents under the room whose GameObject name matches the saved room name. It
				// keeps the current parent if none matches.
				Room room = WorldManager.instance.rooms.Find((Room x) => x.name == itemState.roomName);
				if (room != null)
				{
					base.transform.parent = room.transform;
				}
			}
		}
	}

	public override int GetPriority()
	{
		if (IsHeld)
		{
			return -1;
		}
		// Held items rank lowest of the positive scale. Important free items jump to HIGH_PRIORITY
		// (5), above characters.
		return important ? 5 : 1;
	}

	public override CursorType GetInteractionType()
	{
		if (state == State.Free)
		{
			return CursorType.Pickup;
		}
		return CursorType.Default;
	}

	public override void OnCursorSelectEnd()
	{
		TryGrab();
	}

	public override void OnCursorExit(bool wasDragOff)
	{
		if (wasDragOff)
		{
			// Dragging off the object counts as a grab, just like a release on it.
			TryGrab();
		}
	}

	protected virtual void TryGrab()
	{
		if (state == State.Free)
		{
			CharacterSelector.instance.currentCharacter.GrabObject(this);
		}
	}

	public void Drop()
	{
		// Hides the item and saves it as not held by any character.
		base.gameObject.SetActive(value: false);
		GameData.SaveItemState(this, Character.Type.Other);
	}

	public void PutDown(ObjectSlot slot)
	{
		if (TimeSinceInit > 1f)
		{
			AudioController.Instance.PlayRandomSound(string.IsNullOrEmpty(placeSoundId) ? "PlaceItem_Generic" : placeSoundId);
		}
		// Cancels any running Wiggle so it cannot overwrite the resting rotation.
		StopAllCoroutines();
		state = State.Free;
		SetParent(slot.transform);
		slot.currentObject = this;
		SetRotation(restingRotation);
		// SetParent put the pivot on the slot. This shifts the item by the pivot-to-basePoint
		// offset so basePoint, moving with the item, lands on the slot. For example, if basePoint
		// is 0.2 below the pivot, the pivot ends at slot+0.2 and basePoint ends at the slot.
		base.transform.position += base.transform.position - basePoint.position;
		sprite.sortingOrder = slot.sortingOrder;
		sprite.sortingLayerName = slot.sortingLayer;
		if (hideOnGrab != null)
		{
			hideOnGrab.SetActive(value: true);
		}
		if (disableColliderOnGrab)
		{
			GetComponent<Collider2D>().enabled = true;
		}
		SetOverlapOrder();
		OnPutDown();
		GameData.SaveItemState(this, Character.Type.Other);
		PlayPickupEffect();
	}

	public void PlayPickupSound()
	{
		if (AudioController.Instance != null && TimeSinceInit > 1f)
		{
			AudioController.Instance.PlayRandomSound(string.IsNullOrEmpty(grabSoundId) ? "GrabItem_Generic" : grabSoundId);
		}
	}

	public void PickUp(Character character)
	{
		deactivated = false;
		Transform transform = character.animationController.leftHand.transform;
		CharacterFace face = character.Dialogue.face;
		PlayPickupSound();
		PlayGrabParticles();
		state = State.Held;
		// Frees the slot only if it still points at this item, so another item's claim is left
		// intact.
		if ((bool)base.transform.parent)
		{
			ObjectSlot component = base.transform.parent.GetComponent<ObjectSlot>();
			if (component != null && component.currentObject == this)
			{
				component.currentObject = null;
			}
		}
		StopAllCoroutines();
		switch (grabType)
		{
		case GrabType.Hand:
			SetParent(transform);
			base.transform.localPosition = HAND_CENTER_OFFSET;
			// Draws two orders below the hand sprite so the hand covers the item.
			sprite.sortingOrder = transform.GetComponent<SpriteRenderer>().sortingOrder - 2;
			sprite.sortingLayerName = transform.GetComponent<SpriteRenderer>().sortingLayerName;
			SetRotation(grabbedRotation);
			// StartCoroutine needs an active object, and inactive items can be grabbed during load
			// or via ItemManager.
			if (base.gameObject.activeInHierarchy)
			{
				StartCoroutine(Wiggle(grabbedRotation));
			}
			break;
		case GrabType.Head:
			SetParent(face.ItemMarker);
			base.transform.localPosition = HAND_CENTER_OFFSET;
			// Head items draw two orders above the face and keep their own rotation, wiggling
			// around zero.
			sprite.sortingOrder = face.GetComponent<SpriteRenderer>().sortingOrder + 2;
			sprite.sortingLayerName = face.GetComponent<SpriteRenderer>().sortingLayerName;
			if (base.gameObject.activeInHierarchy)
			{
				StartCoroutine(Wiggle(0f));
			}
			break;
		}
		// Pickup dialogue is skipped when another dialogue interaction is already running.
		if (!string.IsNullOrEmpty(onPickupDialogueId) && ((bool)DialogueHandler.instance && !DialogueHandler.instance.interactionOccurring))
		{
			DialogueHandler.instance.RunEventById(onPickupDialogueId, new List<DialogueSpeaker> { CharacterSelector.instance.currentCharacter.Dialogue });
		}
		if (hideOnGrab != null)
		{
			hideOnGrab.SetActive(value: false);
		}
		if (disableColliderOnGrab)
		{
			GetComponent<Collider2D>().enabled = false;
		}
		OnPickedUp();
		SetOverlapOrder();
		// Saves the holder's type, which LoadState later uses to re-grab the item.
		GameData.SaveItemState(this, character.type);
		PlayPickupEffect();
	}

	public void WiggleInHand()
	{
		StartCoroutine(Wiggle(grabbedRotation));
	}

	protected void WiggleInSlot()
	{
		StartCoroutine(Wiggle(restingRotation));
	}

	public virtual bool CanPutDownOn(ObjectSlot slot)
	{
		return true;
	}

	protected virtual void OnPickedUp()
	{
	}

	protected virtual void OnPutDown()
	{
	}

	private void PlayPickupEffect()
	{
		if (pickupEffect != null)
		{
			// Replaces any effect still alive from a previous pick up or put down.
			Object.Destroy(pickupEffect);
		}
		pickupEffect = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Items/PickupEffect"));
		Transform transform = sprite.transform;
		pickupEffect.transform.SetParent(transform);
		pickupEffect.transform.localScale = Vector2.one;
		pickupEffect.transform.localPosition = Vector2.zero;
		pickupEffect.transform.localRotation = Quaternion.identity;
		if (sprite != null)
		{
			SpriteRenderer component = pickupEffect.GetComponent<SpriteRenderer>();
			component.flipX = sprite.flipX;
			component.flipY = sprite.flipY;
			component.sprite = sprite.sprite;
			component.sortingLayerID = sprite.sortingLayerID;
			// The clone copies the item's sprite and draws one order above it. It is destroyed
			// after three seconds.
			component.sortingOrder = sprite.sortingOrder + 1;
		}
		Object.Destroy(pickupEffect, 3f);
	}

	private void SetOverlapOrder()
	{
		if (overlapSprite != null)
		{
			// Keeps the overlap sprite one order below or above the main sprite on the same layer.
			overlapSprite.sortingOrder = sprite.sortingOrder + (overlapUnder ? (-1) : 1);
			overlapSprite.sortingLayerName = sprite.sortingLayerName;
		}
	}

	private void PlayGrabParticles()
	{
		// Clones the template at its position so the template itself is never played. Clones are
		// destroyed after two seconds.
		GameObject gameObject = Object.Instantiate(grabParticles.gameObject);
		gameObject.SetActive(value: true);
		gameObject.transform.position = grabParticles.transform.position;
		Object.Destroy(gameObject, 2f);
	}

	private void SetParent(Transform parent)
	{
		base.transform.parent = parent;
		base.transform.position = parent.position;
		// Snaps onto the parent's origin and resets local scale to one.
		base.transform.localScale = Vector2.one;
	}

	private void SetRotation(float rotation)
	{
		base.transform.localRotation = Quaternion.Euler(0f, 0f, rotation);
	}

	private IEnumerator Wiggle(float baseRotation)
	{
		// Four 0.05 s steps around the base angle. With -45 the item goes to -47.5, -42.5, -46 and
		// finishes at -44.
		SetRotation(baseRotation - 2.5f);
		yield return new WaitForSeconds(0.05f);
		SetRotation(baseRotation + 2.5f);
		yield return new WaitForSeconds(0.05f);
		SetRotation(baseRotation - 1f);
		yield return new WaitForSeconds(0.05f);
		SetRotation(baseRotation + 1f);
		yield return new WaitForSeconds(0.05f);
	}
}
