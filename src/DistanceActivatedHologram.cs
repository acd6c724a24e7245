/*
 * Shows a hologram sprite while the current character is inside a box around it, once the
 * HologramsEnabled progress flag is set. Each frame it compares the character's position with the
 * previous frame's position. The sprite turns displeased when the character moves against
 * directingDirection and happy otherwise. The "Hologram_On" sound plays only when the hologram
 * switches on.
 */
using UnityEngine;

public class DistanceActivatedHologram : MonoBehaviour {

    [Header("Parameters")]
    [SerializeField]
    private Vector2 range;
    [SerializeField]
    private Vector2 directingDirection;

    [Header("References")]
    [SerializeField]
    private Sprite happySprite;
    [SerializeField]
    private Sprite displeasedSprite;

    /// <summary>
    /// Starts at the zero vector, so the first comparison is made against the origin.
    /// </summary>
    private Vector2 lastCharacterPos;
    
	// Update is called once per frame
	void Update () {
        if (InGameOptions.Paused) { return; }

        if (!GameData.ProgressFlagMet(GameData.MainProgressFlag.HologramsEnabled)) { return; }

		Vector2 currPos = CharacterSelector.instance.currentCharacter.transform.position;

        bool inRange = currPos.x < transform.position.x + (range.x * 0.5f) &&
                       currPos.x > transform.position.x - (range.x * 0.5f) &&
                       currPos.y < transform.position.y + (range.y * 0.5f) &&
                       currPos.y > transform.position.y - (range.y * 0.5f);

        if (inRange)
        {
            if (!GetComponent<SpriteRenderer>().enabled)
                SetVisible(true);

            // Each axis is checked on its own: with directingDirection (-1, 0), any rightward step
            // makes the hologram displeased, and a step that is only vertical leaves it happy.
            if (currPos.x > lastCharacterPos.x && directingDirection.x < 0 || //moving right, pointing left
               currPos.x < lastCharacterPos.x && directingDirection.x > 0 || //moving left, pointing right
               currPos.y > lastCharacterPos.y && directingDirection.y < 0 || //moving up, pointing down
               currPos.y < lastCharacterPos.y && directingDirection.y > 0) //moving down, pointing up
            {
                GetComponent<SpriteRenderer>().sprite = displeasedSprite;
            }
            else
            {
                GetComponent<SpriteRenderer>().sprite = happySprite;
            }
        }
        else if (GetComponent<SpriteRenderer>().enabled) { SetVisible(false); }

        // Updated whether or not the character is in range, so re-entering compares against the
        // last frame, not the last in-range frame.
        lastCharacterPos = currPos;
    }

    private void SetVisible(bool visible)
    {
        if (visible) AudioController.Instance.PlaySound("Hologram_On");
        GetComponent<SpriteRenderer>().enabled = visible;
    }
}
