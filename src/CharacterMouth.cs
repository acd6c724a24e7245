using UnityEngine;

/// <summary>
/// Manage the look of a character's mouth.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class CharacterMouth : MonoBehaviour
{
    [HideInInspector]
    public Sprite openSprite;
    [HideInInspector]
    public Sprite closedSprite;

    /// <summary>
    /// Starts false, so the first toggle opens the mouth.
    /// </summary>
    private bool mouthIsOpen;


    /// <summary>
    /// Switch to next mouth state.
    /// </summary>
    public void ToggleMouthOpen()
    {
        if (mouthIsOpen)
        {
            CloseMouth();
        }
        else
        {
            OpenMouth();
        }
    }

    // Open mouth
    public void OpenMouth()
    {
        GetComponent<SpriteRenderer>().sprite = openSprite;
        mouthIsOpen = true;
    }

    // Close mouth
    public void CloseMouth()
    {
        GetComponent<SpriteRenderer>().sprite = closedSprite;
        mouthIsOpen = false;
    }
}
