/*
 * Parents a character to the elevator on contact so it rides along, and on exit moves it back
 * under its current room, unless an ElevatorCarriage on the same object is still enabled. The
 * carriage calls ReleaseCharacter itself on arrival. Exceptions from reparenting are swallowed.
 */
using UnityEngine;

public class ElevatorVolume : CharacterCollisionVolume {
	[SerializeField]
	private bool resetPositionOnExit;

	protected override void OnCharacterCollision(Character character) {
		try{
			character.transform.SetParent(transform);
		}
		catch{
			
		}
	}

	protected override void OnCharacterExit(Character character) {
		ElevatorCarriage carriage = GetComponent<ElevatorCarriage>();
		if (carriage == null || !carriage.enabled) {
			ReleaseCharacter(character);
		}
	}

	public void ReleaseCharacter(Character character){
		try{
			// Acts only when some Character is a child of this object; it can optionally drop the
			// character to grounded height.
			if (GetComponentInChildren<Character>()){
				character.transform.SetParent(character.currentRoom.transform);
				if (resetPositionOnExit){
					character.transform.position = new Vector2(character.transform.position.x,
						WorldManager.instance.GetCharacterGroundedHeight(character));
				}
			}
		}
		catch{
			
		}
		
	}
}
