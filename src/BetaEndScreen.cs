/*
 * Opens a web page in the system browser each time Return, keypad Enter or Space is pressed while
 * this screen is active.
 */
using UnityEngine;

public class BetaEndScreen : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Space))
        {
            Application.OpenURL("https://feedback.example/beta-survey");
        }
    }
}
