using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Handle the barkeep's dialogue.
/// </summary>
[RequireComponent(typeof(BarkeepNPC))]
public class BarkeepDialogue : HumanDialogue {
    [HideInInspector]
    public bool yellingToRoom;

    [Header("Barkeep")]
    [SerializeField] private GameObject sideFace;
    [SerializeField] private GameObject frontFace;
    
    /// <summary>
    /// Set characters to look at the dialogue area.
    /// </summary>
    /// <param name="otherActors">Other actors.</param>
    public override void StartDialogueWithActors (List<DialogueSpeaker> otherActors)
    {
		base.StartDialogueWithActors (otherActors);
		BarkeepNPC barkeep = GetComponent<BarkeepNPC>();
		if (barkeep != null){
			barkeep.SwitchToState(BarkeepNPC.State.Dialogue);
		}
	}

	/// <summary>
	/// Set characters back to looking at selected character.
	/// </summary>
	public override void EndDialogue()
    {
        HeadRotator head = GetComponentInChildren<HeadRotator>();
        if (head != null) {
            head.TrackSelectedCharacter();
        }
        BarkeepNPC barkeep = GetComponent<BarkeepNPC>();
        if (barkeep != null) {
            barkeep.SwitchToState(BarkeepNPC.State.Idle);
        }
    }

    /// <summary>
    /// Returns character's name as it appears in the DialogueData events list.
    /// </summary>
    /// <returns>The actor identifier.</returns>
    public override string GetActorId()
    {
        return "Barkeep";
    }

    /// <summary>
    /// Toggle whether to display the barkeeper's smile front face or serious profile face
    /// </summary>
    /// <param name="facingFront">If set to <c>true</c> use the front face.</param>
    public void SetFacingFront(bool facingFront) {
        // The two face objects are exclusive. Mouth and face are looked up again after the swap,
        // so later emotion and mouth changes go to the face that is now visible.
        sideFace.SetActive(!facingFront);
        frontFace.SetActive(facingFront);

        mouth = GetComponentInChildren<CharacterMouth>();
        face = GetComponentInChildren<CharacterFace>();
        GetComponentInChildren<HeadRotator>().faceLookingForward = facingFront;

        // The front face sits off-centre, so the bubble moves 0.5 right only while facing front.
        bubbleOffset = new Vector2(facingFront ? 0.5f : 0, 0);
    }

    protected override DialogueBubble InstantiateBubble() {
        DialogueBubble bubble = base.InstantiateBubble();

        // Unparenting keeps the bubble at a fixed world spot, (-1.15, 1.3), so it no longer
        // follows the barkeep. The pointer is hidden because it would point at no one.
        if (yellingToRoom) {
            bubble.transform.parent = null;
            bubble.SetPosition(new Vector2(-1.15f, 1.3f));
            bubble.HidePointer();
        }

        return bubble;
    }
}
