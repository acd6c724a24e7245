/*
 * Tracks the characters inside a 2D trigger and calls virtual collision and exit hooks for
 * subclasses. An entry counts only when the character's Outside flag matches outsideVolume.
 * currentCharacter holds the latest entrant and currentCharacters every one still inside. Enabling
 * the component replays the collision for the remembered character, and disabling it runs the exit
 * hook and forgets all of them.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(BoxCollider2D))]
public class CharacterCollisionVolume : MonoBehaviour
{
    public bool outsideVolume;
    protected Character currentCharacter;
	protected List<Character> currentCharacters = new List<Character>();

    void OnTriggerEnter2D(Collider2D other)
    {
        Character character = other.GetComponent<Character>();
		// The enabled check is needed because Unity still delivers trigger messages to disabled
		// components.
		if (enabled && character != null && character.Outside == outsideVolume)
        {
			currentCharacter = character;
			if (!currentCharacters.Contains (character)) {
				currentCharacters.Add (character);
			}

            OnCharacterCollision(character);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        Character character = other.GetComponent<Character>();
        // Exit ignores the Outside flag, so a character that switched sides while inside is still
        // removed.
        if (enabled && character != null)
        {
			if (currentCharacters.Contains (character)) {
				currentCharacters.Remove (character);
			}

			OnCharacterExit (character);
			if(currentCharacter == character) {
				currentCharacter = null;
			}
        }
    }

    void OnEnable()
    {
        if (currentCharacter != null)
        {
            OnCharacterCollision(currentCharacter);
        }
    }

    void OnDisable()
    {
        if (currentCharacter != null)
        {
            // Any exception from the exit hook is discarded, and in that case the lists are not
            // cleared.
            try
            {
                OnCharacterExit(currentCharacter);
				ClearCharacters();
            }
            catch
            {
            }
        }
    }

	private void ClearCharacters() {
		currentCharacter = null;
		currentCharacters.Clear ();
	}

	protected bool SelectedCharacterInVolume() {
		Character selectedCharacter = CharacterSelector.instance.currentCharacter;
		// Requires the selected character to be both listed and overlapping right now, with a
		// matching Outside flag.
		return (currentCharacters.Contains(selectedCharacter) && BoundsIntersect() && selectedCharacter.Outside == outsideVolume);
	}

	private bool BoundsIntersect() {
		Collider2D col1 = GetComponent<BoxCollider2D> ();
		Bounds b1 = col1.bounds;
		// Both boxes are stretched to z -10..10, so only their x and y extents decide the overlap.
		b1.SetMinMax (new Vector3 (b1.min.x, b1.min.y, -10), new Vector3 (b1.max.x, b1.max.y, 10));

		BoxCollider2D col2 = CharacterSelector.instance.currentCharacter.GetComponent<BoxCollider2D>();
		Bounds b2 = col2.bounds;
		b2.SetMinMax (new Vector3 (b2.min.x, b2.min.y, -10), new Vector3 (b2.max.x, b2.max.y, 10));

		return b1.Intersects (b2);
	}

    protected virtual void OnCharacterCollision(Character character) { }
    protected virtual void OnCharacterExit(Character character) { }
}
