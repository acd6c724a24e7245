using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// A scrolling console: lines are added at the bottom of the text below it and the oldest scroll
/// off the top past maxLines. StartScroll clears it and prints the given lines one every
/// lineDelay seconds; scrolling is true until the last is shown.
/// </summary>
public class AutoScrollText : MonoBehaviour
{
    [SerializeField]
    private float lineDelay = 0.1f;

    [SerializeField]
    private int maxLines = 12;

    public bool scrolling;

    private readonly List<string> lines = new List<string>();
    private readonly Queue<string> pendingLines = new Queue<string>();
    private float timer;

    public void StartScroll(List<string> newLines)
    {
        lines.Clear();
        pendingLines.Clear();
        foreach (string line in newLines)
        {
            pendingLines.Enqueue(line);
        }
        timer = 0f;
        scrolling = true;
        ShowLines();
    }

    public void AddLine(string line)
    {
        lines.Add(line);
        if (lines.Count > maxLines)
        {
            lines.RemoveAt(0);
        }
        ShowLines();
    }

    private void Update()
    {
        if (!scrolling)
        {
            return;
        }

        timer += Time.deltaTime;
        while (timer >= lineDelay && pendingLines.Count > 0)
        {
            timer -= lineDelay;
            AddLine(pendingLines.Dequeue());
        }
        scrolling = pendingLines.Count > 0;
    }

    private void ShowLines()
    {
        TMP_Text text = GetComponentInChildren<TMP_Text>();
        if (text != null)
        {
            text.text = string.Join("\n", lines);
        }
    }
}
