/*
 * Keeps a short, serializable list of recent spoken lines with the newest first, for the review
 * panel. A new line is dropped if it repeats the latest one. The oldest line is removed once the
 * list is near its cap.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class DialogueHistory{

	private const int MAX_STORED_LINES = 20;

	[SerializeField]
	private List<HistoryLine> lines = new List<HistoryLine>();

	public List<HistoryLine> Lines {
		get { return lines; }
	}

	public void AddLine(string speakerId, string line, string fontAssetId = ""){
		// Only the newest entry is compared, so the same text can still appear again after a
		// different line.
		if (lines.Count > 0 && lines[0].line == line)
        {
			return;
		}

		var newLine = new HistoryLine();

		newLine.speakerId = speakerId;
		newLine.line = line;
		newLine.fontAssetId = fontAssetId;

		// Removal starts at 19 stored lines, so the list never grows beyond 19 entries.
		if (lines.Count >= MAX_STORED_LINES - 1) {
			lines.RemoveAt(lines.Count - 1);
		}

		lines.Insert(0, newLine);
	}

	[System.Serializable]
	public class HistoryLine {
		public string speakerId;
		public string line;
		public string fontAssetId;
	}
}
