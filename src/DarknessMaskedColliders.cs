/*
 * In the listed dark rooms, each collider is enabled only while the selected character wears a
 * headlamp and its head is within lightRange of the collider's nearer side. Outside those rooms
 * nothing is changed.
 */
using UnityEngine;
using System.Collections.Generic;

public class DarknessMaskedColliders : MonoBehaviour {
	[SerializeField]
	private List<Room.Type> darkRooms;

	[SerializeField]
	private List<Collider2D> colliders;

	[SerializeField]
	private float lightRange = 4f;

	void Update () {
		if (InGameOptions.Paused) {
			return;
		}

		Character character = CharacterSelector.instance.currentCharacter;
		if (darkRooms.Contains (character.currentRoom.type)) {
			bool headLamp = character.headObject != null && character.headObject.name.Contains ("Headlamp");
			foreach (Collider2D col in colliders) {
				bool enableCollider = headLamp && GetColliderDistance (col) < lightRange;
				// Interactables are switched off through the component, and their collider stays
				// on.
				if (col.GetComponent<InteractableObject> ()) {
					col.GetComponent<InteractableObject> ().enabled = enableCollider;
				} else {
					col.enabled = enableCollider;
				}
			}
		}
	}

	private float GetColliderDistance(Collider2D col) {
		Character c = CharacterSelector.instance.currentCharacter;
		float left = col.transform.position.x - col.bounds.extents.x;
		float right = col.transform.position.x + col.bounds.extents.x;
		// Example: a collider at x 10 with half-width 1 and the head at x 6 gives edges at 9 and
		// 11 and a distance of 3, under the default range of 4. A head between the edges still
		// measures to the nearer edge.
		return Mathf.Min (Mathf.Abs (c.headObject.transform.position.x - left), Mathf.Abs (c.headObject.transform.position.x - right));
	}
}
