/*
 * Quits the application on an Escape press, but ignores the key entirely while InGameOptions
 * reports the game as paused.
 */
using UnityEngine;
using SaveLoad;

namespace Demo
{
    public class EscapeToExit : MonoBehaviour
    {
        void Update()
        {
            if (InGameOptions.Paused) return;
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Application.Quit();
            }
        }
    }
}
