/*
 * Rebuilds the dialogue review panel from the stored history each time UpdateLines is called. It
 * destroys the old bubbles and creates one bubble per displayable line from a prefab. The bubble
 * switches sides whenever the speaker changes, and it is stacked upward in history order.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class DialogueHistoryPanel : MonoBehaviour {
	[SerializeField]
	private GameObject bubbleObj;

	private const float Y_SPACING = 1.5f;
	private const float BUBBLE_SCALE = 0.5f;

	private List<GameObject> spawnedBubbles = new List<GameObject>();

	public void UpdateLines(){
		ClearBubbles();
		bool flipped = false;
		DialogueHistory.HistoryLine previousLine = null;
		foreach(DialogueHistory.HistoryLine line in GameData.DialogueHistory.Lines){
			string formattedLine = Localization.LocalizeText(line.line, false);
			// Lines that contain "[i:" after localization are skipped. They do not take a slot or
			// affect side switching.
			if(!formattedLine.Contains("[i:")){
				if(previousLine != null && line.speakerId != previousLine.speakerId){
					// The bubble side is compared against the previous shown line, so consecutive
					// lines from one speaker stay on the same side.
					flipped = !flipped;
				}
				// Bubbles sit at x 1.2 or -1.2, and each new bubble sits 1.5 higher than the last.
				// History is stored newest first, so the newest line is at y 0 and older ones sit
				// above it.
				Vector2 newBubblePos = new Vector2(1.2f * (flipped ? 1.0f : -1.0f), Y_SPACING * spawnedBubbles.Count);
				TextMeshPro newText = CreateTextBubble(newBubblePos, flipped);
				if(!string.IsNullOrEmpty(line.fontAssetId)){
					// The font is loaded by name from Resources/Fonts; if it is not found, the
					// prefab's font stays.
					TMPro.TMP_FontAsset fontAsset = Resources.Load<TMPro.TMP_FontAsset>("Fonts/" + line.fontAssetId);
					if(fontAsset != null){
						newText.font = fontAsset;
						newText.UpdateFontAsset();
					}
				}
				// Bracketed codes are stripped before display.
				newText.text = DialogueParser.GetUnformattedMessage(formattedLine, "[", "]");
				previousLine = line;
			}
		}
	}

	private void ClearBubbles(){
		foreach(GameObject obj in spawnedBubbles){
			if(obj != null){
				Destroy(obj);
			}
		}
		spawnedBubbles.Clear();
	}

	private TextMeshPro CreateTextBubble(Vector2 position, bool flipped){
		GameObject newBubbleObj = GameObject.Instantiate(bubbleObj);
		spawnedBubbles.Add(newBubbleObj);
		newBubbleObj.SetActive(true);
		newBubbleObj.transform.parent = this.transform;
		newBubbleObj.transform.localPosition = position;
		// A flipped bubble is mirrored with a negative x scale.
		newBubbleObj.transform.localScale = new Vector2(BUBBLE_SCALE * (flipped ? -1.0f : 1.0f), BUBBLE_SCALE);
		TextMeshPro newText = newBubbleObj.GetComponentInChildren<TextMeshPro>();
		// The text gets a matching negative x scale so the two mirrorings cancel and the text
		// reads normally.
		newText.transform.localScale = new Vector2(flipped ? -1.0f : 1.0f, 1.0f);
		return newText;
	}
}
