using UnityEngine;

/// <summary>
/// Collects the letters typed on the keyboard, up to maxInputLength; backspace removes the last
/// one. EnteredInput is set in the frame Enter is pressed, until the press is handled.
/// </summary>
public class KeyboardInputHandler : MonoBehaviour
{
    public int maxInputLength = 9;

    /// <summary>
    /// The letters typed so far.
    /// </summary>
    public string KeyboardInput { get; set; } = string.Empty;

    public bool EnteredInput { get; private set; }

    private void Update()
    {
        EnteredInput = false;

        foreach (char c in Input.inputString)
        {
            if (c == '\b')
            {
                if (KeyboardInput.Length > 0)
                {
                    KeyboardInput = KeyboardInput.Substring(0, KeyboardInput.Length - 1);
                }
            }
            else if (c == '\n' || c == '\r')
            {
                EnteredInput = true;
            }
            else if (char.IsLetter(c) && KeyboardInput.Length < maxInputLength)
            {
                KeyboardInput += c;
            }
        }
    }

    /// <summary>
    /// Clears the typed letters and any Enter press.
    /// </summary>
    public void Reset()
    {
        KeyboardInput = string.Empty;
        EnteredInput = false;
    }

    /// <summary>
    /// Sent up by NameEntryUI when the entry is confirmed; the Enter press is used up.
    /// </summary>
    private void OnEnterPressed()
    {
        EnteredInput = false;
    }
}
