using UnityEngine;
using System.Collections.Generic;

public class EventManager
{
    private static bool initialized;

    public static List<DialogueEvent> dialogueEvents = new List<DialogueEvent>();

    /// <summary>
    /// Loads dialogue data once per run unless forced. Forcing replaces the list, so earlier
    /// references to the old list stop reflecting it.
    /// </summary>
    public static void Initialize(bool forceReinitialize = false)
    {
        if (!initialized || forceReinitialize)
        {
            DialogueDataUtil.ReadDialogueData();

            dialogueEvents = DialogueDataUtil.data.events;

        }
        initialized = true;
    }

    /// <summary>
    /// Returns the dialogue object associated with an id.
    /// Returns null if the string could not be matched to any known dialogues
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static DialogueEvent GetEventById(string id)
    {
        Initialize();
        return dialogueEvents.Find(x => x.id == id);
    }

    /// <summary>
    /// Get a dialogue that has all met conditions
    /// </summary>
    /// <param name="speakers"></param>
    /// <returns></returns>
    public static DialogueEvent GetDialogueEventWithConditions(List<DialogueSpeaker> speakers, bool inPrivate)
    {
        Initialize();

        // Picks the highest-priority event among those whose conditions are met. Ties keep the
        // earlier one in list order. Null is returned when none match.
        List<DialogueEvent> validOptions = dialogueEvents.FindAll(x => x.ConditionsAreMet(speakers, inPrivate));

        if (validOptions.Count > 0)
        {
            DialogueEvent nodeToUse = validOptions[0];
            for (int i = 1; i < validOptions.Count; i++)
            {
                // speakers must hold at least one entry; the second speaker is optional.
                if (validOptions[i].IsHigherPriorityThan(nodeToUse, speakers[0], speakers.Count > 1 ? speakers[1] : null))
                {
                    nodeToUse = validOptions[i];
                }
            }

            return nodeToUse;
        }
        else
        {
            return null;
        }

    }

    /// <summary>
    /// Check to see is the specified dialogue speakers have privacy
    /// </summary>
    /// <param name="speakers"></param>
    /// <returns></returns>
    public static bool SpeakersHavePrivacy(List<DialogueSpeaker> speakers)
    {
        // Private means the room holds exactly the speakers. With no WorldManager instance it is
        // treated as private.
        if (WorldManager.instance != null)
        {
            List<Character> charsInRoom = WorldManager.instance.currentRoom.CurrentCharacters;
            if (charsInRoom.Count != speakers.Count)
            {
                return false;
            }
            foreach (Character charInRoom in charsInRoom)
            {
                if (!speakers.Contains(charInRoom.Dialogue))
                    return false;
            }
        }

        return true;
    }
}
