/*
 * Advances a dialogue scene one line per Confirm press, except while the game is paused. The
 * pre-sphinx list plays first, then the sphinx entrance and its looping music, then the sphinx
 * list. After the last line, the next scene is saved and the application quits.
 */
using SaveLoad;
using SonicBloom.Koreo.Players;
using TMPro;
using UnityEngine;

public class DatingSimScene : MonoBehaviour {
	[SerializeField] private System.Collections.Generic.List<string> preSphinxLines;
	[SerializeField] private System.Collections.Generic.List<string> sphinxLines;
	[SerializeField] private TextMeshPro mainText;
	[SerializeField] private Animation namePanelAnim;
	[SerializeField] private Animator sphinxAnim;
	private int            lineIndex = -1;
	private bool           sphinxAppeared;

	//==========================================================================
	// unity callbacks
	//==========================================================================
	private void Start() {
	}

	private void Update() {
		if (InGameOptions.Paused) {
			return;
		}
		if (Input.GetButtonDown("Confirm")) {
			NextLine();
		}
	}

	//==========================================================================
	// private methods
	//==========================================================================
	private void ShowSpinx() {
		namePanelAnim.Play();
		sphinxAnim.SetTrigger("enter");
		AudioController.Instance.SetLoop("island_dance");
		AudioController.Instance.RestartLoop();
		sphinxAppeared = true;
	}

	private void EndScene() {
		SaveManager.saveFile.sceneId = "scene1";
		SaveManager.Save();
		Application.Quit();
	}

	private void NextLine() {
		lineIndex++;
		string line = string.Empty;
		if (!sphinxAppeared) {
			if (lineIndex < preSphinxLines.Count) {
				line = preSphinxLines[lineIndex];
			} else {
				// There is no return after the reset, so the sphinx block below runs in the same
				// press: with three pre-sphinx lines, the fourth press shows sphinxLines[0] as the
				// sphinx enters.
				lineIndex = 0;
				ShowSpinx();
			}
		}
		if (sphinxAppeared) {
			if (lineIndex < sphinxLines.Count) {
				line = sphinxLines[lineIndex];
			} else {
				// Line stays empty here, so no text or sound follows.
				EndScene();
			}
		}
		// Empty entries in either list also skip the text update and sound.
		if (!string.IsNullOrEmpty(line)) {
			mainText.text = line;
			AudioController.Instance.PlaySound("Pickup_Coin");
		}
	}
}
