/*
 * Shows the sprite only while the chosen character type is selected, checking the current
 * selection at start and then each later selection.
 */
using UnityEngine;


public class CharacterHiddenSprite : MonoBehaviour {
    [SerializeField]
    private Character.Type character;

	[SerializeField]
	private LerpAlpha alpha;

	void Start() {
		CharacterSelector.instance.SelectedCharacter += OnCharacterSelected;
		if (CharacterSelector.instance.currentCharacter != null) {
			OnCharacterSelected (CharacterSelector.instance.currentCharacter);
		}
	}

    private void OnCharacterSelected(Character c) {
		if (c.type == character) {
			if (alpha != null) {
				alpha.intendedAlpha = 1f;
				// Showing uses speed 2 while hiding uses 100, so hiding runs far faster than
				// showing.
				alpha.speed = 2;
			} else {
				GetComponent<SpriteRenderer>().enabled = true;
			}
		} else {
			if (alpha != null) {
				alpha.intendedAlpha = 0f;
				alpha.speed = 100;
			} else {
				GetComponent<SpriteRenderer>().enabled = false;
			}
		}
    }
}
