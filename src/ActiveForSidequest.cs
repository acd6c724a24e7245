/*
 * Turns the inherited activation toggle on or off by comparing a side quest's saved integer
 * progress with a configured threshold, either as an exact match or as a minimum.
 */
using UnityEngine;

public class ActiveForSidequest : ActiveOnFlag
{

    [Header("Side Quest")]
    [SerializeField]
    private string sidequestId;
    [SerializeField]
    private int sidequestProgress;
    [SerializeField]
    private bool exactProgressRequired;

    protected override bool FlagActive()
    {
        // GetSideQuestState creates and stores an entry for an unknown id, so state is not null
        // here.
        SaveLoad.SaveState state = GameData.GetSideQuestState(sidequestId);

        //If progress must be exact to activate volume
        if (exactProgressRequired)
        {
            return (sidequestProgress == state.intVal);
        }
        else
        {
            // Example: with a threshold of 2 and a saved value of 3, this passes, but exact mode
            // fails.
            return (sidequestProgress <= state.intVal);
        }

    }
}
