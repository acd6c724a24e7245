/*
 * Activates hiddenObject only while every restriction holds: the main progress flag is met, and,
 * when a character type is set, that type is selected and its progression lies within min and max.
 * The check reruns on every progress update and, for character-restricted objects, on every
 * character selection. With oneWayEnable the component removes itself the first time the object is
 * shown, so the object stays active from then on.
 */
using UnityEngine;

public class ConditionalHiddenObject : MonoBehaviour
{
    [SerializeField]
    private Character.Type characterRestriction = Character.Type.Any;
    [SerializeField]
    private GameObject hiddenObject;

    [SerializeField]
    private int characterProgressMin;
    [SerializeField]
    private int characterProgressMax;

    [SerializeField]
    private GameData.MainProgressFlag mainProgressFlagRestriction;

	[SerializeField]
	private bool oneWayEnable;

    /// <summary>
    /// The character a switch hands over; the selector still holds the old one while it tells of the switch.
    /// </summary>
    private Character switchingTo;

    void Start()
    {
        GameData.ProgressUpdated += OnRestrictionsUpdated;
        // Only character-restricted objects listen for selections, and OnDestroy repeats this test
        // to unsubscribe.
        if (characterRestriction != Character.Type.Any)
        {
            CharacterSelector.instance.SelectedCharacter += OnCharacterUpdated;
        }
        OnRestrictionsUpdated();
    }

	void OnDestroy() {
		GameData.ProgressUpdated -= OnRestrictionsUpdated;
		if (characterRestriction != Character.Type.Any)
		{
			CharacterSelector.instance.SelectedCharacter -= OnCharacterUpdated;
		}
	}

    private void OnCharacterUpdated(Character c)
    {
        switchingTo = c;
        OnRestrictionsUpdated();
        switchingTo = null;
    }

    private void OnRestrictionsUpdated()
    {
        bool restricted = false;

        // Example: min 2, max 4 and a progression of 5 hide the object; both bounds are inclusive,
        // so 2 and 4 show it.
        if (characterRestriction != Character.Type.Any && (switchingTo ?? CharacterSelector.instance.currentCharacter).type != characterRestriction) {
            restricted = true;
        } else if (characterRestriction != Character.Type.Any && characterProgressMin > GameData.GetCharacterProgression(characterRestriction).progress) {
            restricted = true;
        } else if (characterRestriction != Character.Type.Any && characterProgressMax < GameData.GetCharacterProgression(characterRestriction).progress) {
            restricted = true;
        }
        if (!GameData.ProgressFlagMet(mainProgressFlagRestriction)) {
            restricted = true;
        }

        hiddenObject.SetActive(!restricted);

		if (oneWayEnable && !restricted) {
			// Destroying the component runs OnDestroy, which drops both subscriptions.
			Destroy (this);
		}
    }
}
