/*
 * A statuette that resists being put down in the first-person view. Every call counts an attempt.
 * On attempts one and two it keeps the grip, wiggles and returns false. On attempt three it
 * releases the grip, has the character speak and returns true.
 */
using UnityEngine;

public class StatuetteGrabbable : GrabbableObject {

    private int putdownAttempts = 0;

    public bool TryPutDown() {
        putdownAttempts++;
        CharacterAnimationController controller = CharacterSelector.instance.currentCharacter.animationController;
        if (controller is FPPAnimationController) {
            if (putdownAttempts == 3) {
                (controller as FPPAnimationController).SetGrippingItem(false);
                CharacterSelector.instance.currentCharacter.GetComponentInChildren<DialogueSpeaker>().SpeakMessage("[c:F].[w:0.5].[w:0.3].[w:0.3]");
                return true;
            }
            else if (putdownAttempts < 3) {
                (controller as FPPAnimationController).SetGrippingItem(true);
                WiggleInHand();
                return false;
            }
        }
        // Reached on the fourth and later attempts, and for any controller that is not
        // FPPAnimationController.
        return true;
    }
}
