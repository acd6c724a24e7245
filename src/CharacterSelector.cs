/*
 * Holds the selected character in a static instance, which is set in Awake so other components can
 * subscribe in their Start. Awake restores the selection from the save file; Start deactivates
 * every character and selects that one. SelectCharacter moves the world to the new character's
 * room, swaps Activate and Deactivate, raises SelectedCharacter and refocuses the camera. Update
 * handles the switching keys and the selection pointer.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterSelector : MonoBehaviour
{
	public static CharacterSelector instance;
	
	[HideInInspector]
	public Character currentCharacter;
	[HideInInspector]
	public bool hideSelectionPointer;
	
	[SerializeField]
	Transform selectionPointer;
	
	[SerializeField]
	CharacterSelectionPortraits portraits;
	
	[SerializeField]
	List<Character> characters;
	
	[SerializeField]
	TokenInteractable barTokensPile;
	
	readonly Vector2 POINTER_OFFSET = new Vector2(0,3.5f);
	
	
	public event System.Action<Character> SelectedCharacter;
	
	bool waitingToOpenPointer;
	
	/// <summary>
	/// Accessor to the list of characters.
	/// </summary>
	public List<Character> Characters
	{
		get	{ return characters; }
	}
	
	
	void Awake ()
	{
		instance = this;
		
		currentCharacter = GetCharacter(SaveLoad.SaveManager.saveFile.activeCharacter);
		
		if(currentCharacter == null)
		{
			// This fallback requires a non-empty characters list.
			currentCharacter = characters[0];
		}
	}
	void Start ()
	{
		// start with the current character selected
		foreach(Character c in characters)
		{
			c.Deactivate();
		}
		
		// The character is already current here, so no room change runs and the SelectedCharacter
		// event is not raised.
		SelectCharacter(currentCharacter, true);
	}
	
	public Character GetCharacter (Character.Type characterType)
	{
		return characters.Find(x=>x.type == characterType);
	}
	
	public void Disable ()
	{
		enabled = false;
	}
	
	public void Enable ()
	{
		enabled = true;
		// Passing false skips the pointer animation and the switch sound.
		SelectCharacter(currentCharacter, false);
	}

	void Update ()
	{
		if(InGameOptions.Paused) return;
		
		if(ScriptDefines.CHARACTER_SWITCHING_ENABLED)
		{
			if(Input.GetButtonDown("CycleSelection"))
			{
				CycleSelection();
			}
			
			// Buttons SelectChar1 to SelectChar6 map to list indices 0 to 5; indices beyond the
			// list are ignored.
			for(int i = 0; i < 6; i++)
			{
				if(Input.GetButtonDown("SelectChar"+(i+1)) && i < characters.Count)
				{
					if(characters[i] != currentCharacter)
					{
						SelectCharacter(characters[i], true);
					}
					else
					{
						OnSelectSameCharacter();
					}
				}
			}
		}
		
		
		if(currentCharacter != null && !hideSelectionPointer)
		{
			if(waitingToOpenPointer)
			{
				// The pointer does not move or open until the character is inside the camera
				// frame.
				if(TavernCameraController.instance.PointIsWithinFrame(currentCharacter.transform.position))
				{
					selectionPointer.GetComponent<Animator>().SetTrigger("open");
					waitingToOpenPointer = false;
				}
			}
			else
			{
				selectionPointer.position = (Vector2)currentCharacter.transform.position + POINTER_OFFSET;
			}
		}
	}
	
	/// <summary>
	/// Changes the current selection to the given character.
	/// </summary>
	public void SelectCharacter (Character newCharacter, bool showPointer = true)
	{
		// The room transition runs before the swap. Two main floors use EnterRoom; any other pair
		// goes through a door.
		if(currentCharacter != null && currentCharacter.currentRoom != newCharacter.currentRoom)
		{
			if(WorldManager.instance.BothRoomsAreMainFloors(currentCharacter.currentRoom, newCharacter.currentRoom))
			{
				WorldManager.instance.EnterRoom(newCharacter.currentRoom, true);
			}
			else
			{
				WorldManager.instance.GoToRoomThroughDoor(newCharacter.currentRoom);
			}
		}
		if(currentCharacter != null)
		{		
			currentCharacter.Deactivate();
		}
		
		
		newCharacter.Activate();
		
		if(!hideSelectionPointer && showPointer)
		{
			waitingToOpenPointer = true;
		}
		
		portraits.OnSelectCharacter(newCharacter.type);

		// Handlers run before currentCharacter is updated, so they receive the new character but
		// currentCharacter still holds the old one.
		if(currentCharacter != newCharacter && SelectedCharacter != null)
		{
			SelectedCharacter(newCharacter);
		}
		currentCharacter = newCharacter;
		
		// The switch sound is tied to showPointer.
		if(showPointer)
		{
			AudioController.Instance.PlaySound("UI_SwitchCharacters");
		}
		
		TavernCameraController.instance.FollowSelectedCharacter();
	}
	
	public void TransferTokens ()
	{
		if(barTokensPile != null)
		{
			// Moves the saved token count onto the pile and zeroes it, so the same tokens are not
			// added twice.
			barTokensPile.AddTokens(SaveLoad.SaveManager.saveFile.tokensFound);
			SaveLoad.SaveManager.saveFile.tokensFound = 0;
		}
	}
	
	
	void CycleSelection ()
	{
		int index = characters.IndexOf(currentCharacter);
		// For example, with six characters, index 5 wraps to 0; a current character missing from
		// the list gives -1, which selects index 0.
		int newIndex = (index+1) % characters.Count;
		
		SelectCharacter(characters[newIndex], true);
	}
	
	void OnSelectSameCharacter ()
	{
		
	}
}
