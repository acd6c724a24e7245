/*
 * Keeps the dialogue event table in one static field, loaded from a JSON text resource, written
 * back to the same asset, sorted by group, or replaced with blank events. Every method except the
 * loaders works on data, so ReadDialogueData or LoadDummyData has to run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class DialogueDataUtil
{
    const string DIALOGUE_DATA_PATH = "Data/dialogue_data";

    [Serializable]
    public class DialogueData
    {
        public List<DialogueEvent> events;

        public DialogueData(List<DialogueEvent> events)
        {
            this.events = events;
        }
    }

    public static DialogueDataUtil.DialogueData data;

    /// <summary>
    /// Repeat counts are zeroed in the live data, not only in the written copy, so they stay at 0
    /// after saving.
    /// </summary>
    public static void SaveDialogueData()
    {
        // Clear repeat counts
        foreach (var e in data.events)
        {
            e.repeatCount = 0;
        }

        var json = JsonUtility.ToJson(data, true);
        // Relative to the working directory; this is the file that the Resources path in
        // DIALOGUE_DATA_PATH loads, without its extension.
        string path = "Assets/Resources/Data/dialogue_data.txt";
        File.WriteAllText("./" + path, json);
    }

    public static void ReadDialogueData()
    {
        TextAsset file = Resources.Load(DIALOGUE_DATA_PATH) as TextAsset;
        data = JsonUtility.FromJson<DialogueData>(file.text);
    }

    public static void SortByGroup()
    {
        // Ungrouped events sort last. Grouped events are ordered by ordinal-culture string
        // comparison. Ungrouped ids, null or empty, compare without throwing.
        data.events.Sort((e1, e2) =>
        {
            if (string.IsNullOrEmpty(e1.groupId) && !string.IsNullOrEmpty(e2.groupId))
                return 1;
            else if (!string.IsNullOrEmpty(e1.groupId) && string.IsNullOrEmpty(e2.groupId))
                return -1;
            else
                return string.Compare(e1.groupId, e2.groupId);
        });
    }

    /// <summary>
    /// Fills the table with four default events, each with empty id and groupId and empty
    /// conditions.
    /// </summary>
    public static void LoadDummyData()
    {
        List<DialogueEvent> dummyEvents = new List<DialogueEvent>
        {
            new DialogueEvent(),
            new DialogueEvent(),
            new DialogueEvent(),
            new DialogueEvent()
        };

        data = new DialogueData(dummyEvents);
    }
}
