/*
 * Shows a speaker's lines in a full-screen bubble prefab instead of the default one. Unlike the
 * base class, the bubble is not parented to the speaker; it is only placed at the speaker's world
 * position.
 */
using UnityEngine;

public class FullScreenDialogue : HumanDialogue {
	private const string PREFAB_PATH = "Prefabs/Dialogue/FullScreenDialogue";

	protected override DialogueBubble InstantiateBubble(){
		GameObject newInstance = ((GameObject) Instantiate(Resources.Load(PREFAB_PATH) as GameObject));
		DialogueBubble newBubble = newInstance.GetComponent<DialogueBubble>();
		AssignBubbleEvents(newBubble);
		newBubble.SetPosition(this.transform.position);
		return newBubble;
	}
}
