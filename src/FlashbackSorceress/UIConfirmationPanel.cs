/*
 * Shows a yes/no prompt. ShowPanel activates the panel, sets its text, stores the callback and
 * resets both buttons to their default color. OnInteracted passes true or false to that callback
 * depending on the chosen button and then hides the panel. The cursor handlers tint a hovered
 * button and restore it on exit.
 */
using System;
using TMPro;
using UnityEngine;

namespace FlashbackSorceress {
    public class UIConfirmationPanel : MonoBehaviour {
        [SerializeField]
        private TextMeshPro textmesh;

        [SerializeField]
        private InteractableObject yesButton;

        [SerializeField]
        private InteractableObject noButton;

        private Action<bool> callback;

        public void ShowPanel(string text, Action<bool> callback) {
            AudioController.Instance.PlaySoundAtLimitedFrequency("select", 0.3f);
            gameObject.SetActive(true);
            textmesh.text = text;
            this.callback = callback;
            yesButton.GetComponent<LerpColor>().LerpToDefaultColor();
            noButton.GetComponent<LerpColor>().LerpToDefaultColor();
        }

        private void OnInteracted(InteractableObject button) {
            if (button == yesButton)
                callback(true);
            else if (button == noButton) {
                AudioController.Instance.PlaySound("negate");
                callback(false);
            }
			// Runs for any button passed in, so the panel closes even when it matches neither yes
			// nor no.
			gameObject.SetActive(false);
		}

		private void OnCursorEntered(InteractableObject button) {
			button.GetComponent<LerpColor>().LerpToAltColor();
		}
	
		private void OnCursorExited(InteractableObject button) {
			button.GetComponent<LerpColor>().LerpToDefaultColor();
		}
	}
}
