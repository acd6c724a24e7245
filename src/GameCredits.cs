using System.Collections;
using UnityEngine;

/// <summary>
/// Runs a credits scene for its length, then returns to the main menu when the credits were opened
/// from it, or goes on to the scene that follows the ending.
/// </summary>
public class GameCredits : MonoBehaviour
{
    /// <summary>
    /// Set by the main menu's credits button; cleared once used.
    /// </summary>
    public static bool returnToMainMenuAfter;

    [SerializeField]
    private float creditsLength = 60f;

    [SerializeField]
    private string nextScene = "end_credits_video";

    void Start()
    {
        StartCoroutine(RunCredits());
    }

    private IEnumerator RunCredits()
    {
        yield return new WaitForSeconds(creditsLength);

        if (returnToMainMenuAfter)
        {
            returnToMainMenuAfter = false;
            SceneLoader.Load("start_screen");
        }
        else
        {
            SceneLoader.Load(nextScene);
        }
    }
}
