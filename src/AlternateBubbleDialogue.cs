using UnityEngine;

/// <summary>
/// Allows you to use a different sort of bubble than usual.
/// For normal use, prefer to add an alternate bubble to the dialogue handler's inspector list instead.
/// 
/// This class allows you to specify more ways to customize the bubble, but will not affect other structures using DialogueBubble
/// (Signs, interactables, etc.) - For those purposes, please use specialty bubbles instead!
/// </summary>
public class AlternateBubbleDialogue : HumanDialogue {
    [Header("Override Bubble")]
    [SerializeField]
    private GameObject bubblePrefab;
    [SerializeField]
    private bool bubbleSidePointer;
    [SerializeField]
    private bool sidePointerOnRight;

    /// <summary>
    /// Builds the bubble from the serialized prefab instead of the base bubble. The prefab must
    /// carry a DialogueBubble component.
    /// </summary>
    protected override DialogueBubble InstantiateBubble() {
        GameObject newBubble = Instantiate(bubblePrefab);
        DialogueBubble newBubbleComponent = newBubble.GetComponent<DialogueBubble>();
        newBubbleComponent.transform.SetParent(transform);
        newBubbleComponent.PositionBubble(transform, forceBubbleLeft, forceBubbleRight, false);
        if (bubbleSidePointer) {
            newBubbleComponent.ShowSidePointer(sidePointerOnRight);
        }
        // The offset is applied after PositionBubble, so it shifts the bubble from its computed
        // place, not from the origin.
        if (bubbleOffset != Vector2.zero) {
            // Note we use transform.localPosition of the bubble, but Vector2 of the offset
            newBubbleComponent.SetPosition(newBubbleComponent.transform.localPosition + (Vector3)bubbleOffset);
        }
        AssignBubbleEvents(newBubbleComponent);
        return newBubbleComponent;
    }
}
