using System.Collections.Generic;
using UnityEngine;

// This script detects when the player is clicking a lot. If they're clicking a lot, it turns the dialogue speed to fast.
// However if the dialogue speed is fast already, it makes it instant.
public class PatienceTracker : MonoBehaviour
{
    /// <summary>
    /// Fast mode is judged over the last five Confirm presses while dialogue is running.
    /// </summary>
    private const int MAX_STORED_CLICKS = 5;
    
    private List<float> recentClicks = new List<float>();
    private const float FIDGET_THRESHOLD = 3.5f;

    private void OnRapidClicking()
    {
        // Each burst steps speed down one tier, 3 to 2 to 1; tier 1 and others are left unchanged.
        if (GameOptions.options.dialogueSpeed == 3)
        {
            GameOptions.options.dialogueSpeed = 2;
        }
        else if (GameOptions.options.dialogueSpeed == 2)
        {
            GameOptions.options.dialogueSpeed = 1;
        }
    }
    
    void Update()
    {
        if (InGameOptions.Paused) return;
        
        if (DialogueHandler.instance.interactionOccurring)
        {
            if (Input.GetButtonDown("Confirm"))
            {
                recentClicks.Add(Time.timeSinceLevelLoad);

                if (recentClicks.Count == MAX_STORED_CLICKS)
                {
                    float total = 0;

                    foreach (var click in recentClicks)
                    {
                        // Total of the ages of the five clicks; under 3.5 s means, for example,
                        // clicks 0.5 s apart give 0+0.5+1+1.5+2 = 5 and do not trigger.
                        total += Time.timeSinceLevelLoad - click;
                    }

                    // The oldest click drops out so the window keeps sliding once it is full.
                    recentClicks.RemoveAt(0);

                    if (total < FIDGET_THRESHOLD)
                    {
                        OnRapidClicking();
                        
                        // Clearing means another five fresh clicks are needed before the speed
                        // steps up again.
                        recentClicks.Clear();
                    }
                }
            }
        }
        else
        {
            recentClicks.Clear();
        }
    }
}
