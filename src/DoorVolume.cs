/*
 * A door the selected character goes through by pressing EnterDoor while standing in its volume.
 * Each unpaused frame it updates the enter hint. On a press it lets subclasses react, tries to
 * unlock with a key or the unlocking character type, then either opens the door into the target
 * room or plays the locked feedback. The locked flag is saved under the object's name, and opening
 * one side queues the corresponding door to play its close animation the next time that door is
 * enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class DoorVolume : CharacterCollisionVolume
{
	[HideInInspector]
	public bool queueClose;

	[Header ("References")]
    [SerializeField]
    private Animation doorAnim;

    [SerializeField]
    protected DoorVolume correspondingDoor;

    [SerializeField]
    protected Room room;

    [SerializeField]
    private GameObject keyInLock;

	[SerializeField]
	private string keyItemId;

    [SerializeField]
    private List<DoorVolume> otherDoorsUnlock;

	[SerializeField]
	private bool metalDoor;

	[SerializeField]
	private bool transitionToOutside;

	[SerializeField]
	private bool frontDoors;

	[Header ("Parameters")]
	[SerializeField]
	private Character.Type characterCanEnter = Character.Type.Any;

	[SerializeField]
	private Character.Type characterCannotEnter = Character.Type.Other;

    [SerializeField]
    private Character.Type characterUnlocks = Character.Type.Other;

	public bool locked;
	/// <summary>
	/// Starts true, so the first CloseDoor plays the close animation.
	/// </summary>
	private bool opened = true;

	private void Awake() {
		// Loads the saved lock; a door with no saved state keeps its inspector value and stores
		// it.
		locked = GetSaveState ().boolVal;
		ShowKeyInLock ();
	}

	public SaveLoad.EnvironmentState GetSaveState() {
		SaveLoad.EnvironmentState state = GameData.GetEnvironmentState (gameObject.name);
		if (state == null) {
			state = GameData.CreateEnvironmentState (gameObject.name);
			state.boolVal = locked;
		}
		return state;
	}

	private void OnEnable() {
		if (queueClose) {
			CloseDoor ();
			queueClose = false;
		}
	}

	public void Unlock() {
		locked = false;
		SaveLoad.EnvironmentState state = GameData.GetEnvironmentState (gameObject.name);
		// Only an existing save state is updated; Unlock never creates one.
		if (state != null) {
			state.boolVal = false;
		}
		ShowKeyInLock ();
	}

	private void ShowKeyInLock(){
		if (keyInLock != null) {
			keyInLock.SetActive (!locked);
		}
	}

    protected override void OnCharacterCollision(Character character)
    {
        if(character == CharacterSelector.instance.currentCharacter)
        {
            ControlsHintManager.instance.ShowEnterDoor(true);
        }
    }

    protected override void OnCharacterExit(Character character)
    {
        if(character == CharacterSelector.instance.currentCharacter)
        {
            ControlsHintManager.instance.ShowEnterDoor(false);
        }
    }

	protected virtual void OpenDoor()
	{
		CharacterSelector.instance.currentCharacter.SetOutside(transitionToOutside);
		CharacterSelector.instance.currentCharacter.EnterRoom(room);
        WorldManager.instance.GoToRoomThroughDoor(room);
		if (doorAnim != null) {
			doorAnim.Play ((frontDoors ? "frontdoors" : "door") + "_open");
			AudioController.Instance.PlaySoundAtLimitedFrequency ((metalDoor ? "Metal" : string.Empty) + "Door_Open", 0.1f, 1.0f, 1.0f, string.Empty);
		}
        if (correspondingDoor != null)
        {
            correspondingDoor.queueClose = true;
        }
		opened = true;
    }

    private void CloseDoor()
    {
		if (opened && doorAnim != null) {
			doorAnim.Play ((frontDoors ? "frontdoors" : "door") + "_close");
			// A close during the first half second after a level loads animates without sound.
			if (Time.timeSinceLevelLoad > 0.5f) {
				AudioController.Instance.PlaySoundAtLimitedFrequency ((metalDoor ? "Metal" : string.Empty) + "Door_Close", 0.1f, 1.0f, 1.0f, string.Empty);
			}
		}
		opened = false;
    }

	protected virtual void OnAttemptLocked() {
		//animation
		if (doorAnim != null) {
			doorAnim.Play ("door_locked");
		}
		// The pitch varies randomly between 0.95 and 1.05.
		AudioController.Instance.PlaySoundAtLimitedFrequency (metalDoor ? "MetalDoor_Close" : "door_locked", 0.25f, 0.95f + (Random.value*0.1f), 1.0f, string.Empty);
	}

	private bool CharacterHasKey() {
		// Requires a non-empty keyItemId that exactly matches the held object's name.
		return !string.IsNullOrEmpty(keyItemId) && CharacterSelector.instance.currentCharacter.heldObject != null && CharacterSelector.instance.currentCharacter.heldObject.name == keyItemId;
	}

	private bool CharacterCanUnlock() {
		return characterUnlocks == CharacterSelector.instance.currentCharacter.type;
	}

    private bool CharacterIsSitting()
    {
        return CharacterSelector.instance.currentCharacter.animationController.Sitting;
    }

	protected virtual void TryUnlock() {
		if (locked) {
			bool hasKey = CharacterHasKey ();
			// Holding the key always consumes it, even when the character type alone could unlock
			// the door.
			if (hasKey || CharacterCanUnlock ()) {
				if (hasKey) {
					CharacterSelector.instance.currentCharacter.LoseHeldItem ();
				}
				// Linked doors unlock alongside this one, and each updates its own save state.
				foreach (DoorVolume other in otherDoorsUnlock) {
					other.Unlock ();
				}
				Unlock ();
				AudioController.Instance.PlaySound ("Door_Unlock");
			}
		}

	}

	protected virtual bool CharacterCanEnter() {
		Character.Type characterType = CharacterSelector.instance.currentCharacter.type;
		// cannotEnter is checked first, so it wins: canEnter Any with cannotEnter Sorceress still
		// refuses the Sorceress.
		if (characterCannotEnter == characterType) {
			return false;
		}
		if (characterCanEnter == Character.Type.Any) {
			return true;
		}
		return characterType == characterCanEnter;
    }

	protected virtual void OnAttemptOpen() {}

	void Update () {
		if (InGameOptions.Paused) {
			return;
		}

		if (SelectedCharacterInVolume()) {
			bool isTransitioningRoom = WorldManager.instance && WorldManager.instance.TransitioningRoom;
			// The hint shows only when a press would get through: the character is not moving
			// between rooms, not sitting, allowed in, and the door is unlocked or can be unlocked
			// on the spot.
			bool showIndicator = !isTransitioningRoom && !CharacterIsSitting () && CharacterCanEnter () && (!locked || (locked && (CharacterHasKey () || CharacterCanUnlock ())));
			ControlsHintManager.instance.ShowEnterDoorEnabled (showIndicator);

			// Presses are ignored during dialogue unless the cursor allows interaction then.
			if (!DialogueHandler.instance.interactionOccurring || Cursor.instance.InteractionDuringDialogue) {
				if (Input.GetButtonDown ("EnterDoor") && !CharacterIsSitting () && !isTransitioningRoom) {
					// OnAttemptOpen runs before any unlock, and TryUnlock runs before the lock
					// test, so a key unlocks and opens the door in the same press.
					OnAttemptOpen ();
					if (CharacterCanEnter ()) {
						TryUnlock ();
					}
					if (!locked && CharacterCanEnter ()) {
						OpenDoor ();
					} else {
						// Also reached for an unlocked door that the character may not enter.
						OnAttemptLocked ();
					}
				}
			}
		}
	}
}
