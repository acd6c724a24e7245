using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A secret slot that opens itself once the pipe joints are set to a solution. Every unpaused frame
/// until it opens, each joint's quadrant is compared with solutionQuadrants at the same list index,
/// and an exact match on all of them calls SetOpen with animation.
/// </summary>
public class WheelsPuzzleSecretSlot : SecretSlotInteractable {
    [SerializeField] private List<PipeJointInteractable> joints;
    [SerializeField] private int[] solutionQuadrants = new int[4];
    
    private void Update() {
        if (InGameOptions.Paused) return;

        if (!open) CheckCompleted();
    }

    private void CheckCompleted() {
        bool completed = true;

        foreach (PipeJointInteractable pii in joints) {
            // A joint listed twice is compared against its first index both times.
            // solutionQuadrants needs at least as many entries as joints.
            int index = joints.IndexOf(pii);
            if (pii.quadrant != solutionQuadrants[index]) completed = false;
        }

        if (completed) SetOpen(false);
    }

}
