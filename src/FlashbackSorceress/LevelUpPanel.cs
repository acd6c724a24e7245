/*
 * Shows a two-choice talent picker for a unit. Show slides the panel in, resets sorting and
 * colors, fills descriptions, icons and the unit's portrait, and enables the buttons after the
 * entrance delay. Hover handlers highlight a button and switch its text to the
 * GetDescription(true) form; OnInteracted locks both buttons, records SelectedTalent and pushes
 * the other option behind. Hide slides the panel back out.
 */
using TMPro;
using UnityEngine;

namespace FlashbackSorceress {
public class LevelUpPanel : MonoBehaviour {

	[SerializeField] private Animation anim;
	[SerializeField] private TextMeshPro talent1Text;
	[SerializeField] private TextMeshPro talent2Text;
	[SerializeField] private SendMessageUpInteractable button1;
	[SerializeField] private SendMessageUpInteractable button2;

	[SerializeField] private Color textDefaultColor;
	[SerializeField] private Color buttonSelectingColor;

	[SerializeField] private Transform portraitParent;

	public Talent SelectedTalent { get; set; }

	Talent talent1;
	Talent talent2;

	/// <summary>
	/// Starts off-screen with both buttons unclickable; only Show's delayed callback enables the
	/// colliders.
	/// </summary>
	private void Start() {
		GetComponent<SecondaryPosition>().GoToSecondaryPosition(true);

		button1.GetComponent<Collider2D>().enabled = false;
		button2.GetComponent<Collider2D>().enabled = false;
	}

	public void Show(Talent talent1, Talent talent2, string unitName) {
		GetComponent<SecondaryPosition>().GoToOriginalPosition(false);

		ResetUI();

		AudioController.Instance.PlaySound("rock_thump");
		// The colliders stay off for these 0.35 seconds, so no choice can be made before the
		// talents appear.
		CustomCoroutine.WaitThenExecute(0.35f, () => { // wait until entrance animation is done
			anim.Play("ui_talents_appear");
			AudioController.Instance.PlaySound("Lazarus_Slash");
			button1.GetComponent<Collider2D>().enabled = true;
			button2.GetComponent<Collider2D>().enabled = true;
		});

		UpdatePortrait(unitName);
		DisplayTalents(talent1, talent2);
		// Set before the OnCursorExited calls below, which need both talents non-null to rewrite
		// the descriptions.
		this.talent1 = talent1;
		this.talent2 = talent2;

		OnCursorExited(button1);
		OnCursorExited(button2);

		// Cleared so an earlier choice does not carry over into this showing.
		SelectedTalent = null;
	}

	public void Hide() {
		AudioController.Instance.PlaySound("rock_thump");
		GetComponent<SecondaryPosition>().GoToSecondaryPosition(false);
	}

	private void DisplayTalents(Talent t1, Talent t2) {
		talent1Text.text = t1.GetDescription(false);
		talent2Text.text = t2.GetDescription(false);

		ShowIcon(button1.gameObject, t1.type);
		ShowIcon(button2.gameObject, t2.type);
	}

	/// <summary>
	/// Active icons take their button's talent color (any button other than button1 uses talent2)
	/// and animate; inactive ones take textDefaultColor and stop animating.
	/// </summary>
	private void ShowIconActive(GameObject button, bool active) {
		var iconContainer = button.transform.Find("Icons");

		foreach (var spriteRenderer in iconContainer.GetComponentsInChildren<SpriteRenderer>()) {
			spriteRenderer.color = active ? (button == button1.gameObject ? talent1.GetColor() : talent2.GetColor()) : textDefaultColor;
		}
		foreach (var animatingSprite in iconContainer.GetComponentsInChildren<AnimatingSprite>()) {
			animatingSprite.enabled = active;
		}
	}

	/// <summary>
	/// Keeps active only the child of Icons named exactly like the talent type's enum name and
	/// hides the rest; with no match every icon is hidden.
	/// </summary>
	private void ShowIcon(GameObject button, TalentType type) {
		var iconContainer = button.transform.Find("Icons");

		foreach (Transform iconTF in iconContainer.GetComponentInChildren<Transform>(true)) {
			if (iconTF != iconContainer) {
				if (iconTF.name != type.ToString()) {
					iconTF.gameObject.SetActive(false);
				}
				else {
					iconTF.gameObject.SetActive(true);
				}
			}
		}
	}

	private void SortIcon(GameObject button, int sortOrder) {
		var iconContainer = button.transform.Find("Icons");
		foreach (var spriteRenderer in iconContainer.GetComponentsInChildren<SpriteRenderer>()) {
			spriteRenderer.sortingOrder = sortOrder;
		}
	}

	/// <summary>
	/// Same name rule as ShowIcon: only the child named "Portrait_" plus the unit name stays
	/// active.
	/// </summary>
	private void UpdatePortrait(string unitName) {
		var portraitTF = portraitParent;
		foreach (Transform portraitChildTF in portraitTF.GetComponentInChildren<Transform>(true)) {
			if (portraitChildTF != portraitTF) {
				if (portraitChildTF.name != $"Portrait_{unitName}") {
					portraitChildTF.gameObject.SetActive(false);
				}
				else {
					portraitChildTF.gameObject.SetActive(true);
				}
			}
		}
	}

	/// <summary>
	/// Layers each button at 10, its text at 11 and its icons at 12 so text and icons draw over the
	/// button; OnInteracted lowers the unchosen side from these values.
	/// </summary>
	private void ResetUI() {
		anim.Play("ui_talents_default");

		button1.GetComponent<SpriteRenderer>().sortingOrder = 10;
		talent1Text.sortingOrder = 11;
		button2.GetComponent<SpriteRenderer>().sortingOrder = 10;
		talent2Text.sortingOrder = 11;
		SortIcon(button1.gameObject, 12);
		SortIcon(button2.gameObject, 12);

		button1.GetComponent<SpriteRenderer>().color = buttonSelectingColor;
		button2.GetComponent<SpriteRenderer>().color = buttonSelectingColor;
	}

	public void OnInteracted(SendMessageUpInteractable button) {
		// Disabled first so a second click cannot change the choice.
		button1.GetComponent<Collider2D>().enabled = false;
		button2.GetComponent<Collider2D>().enabled = false;

		if (button == this.button1) {
			SelectedTalent = talent1;

			anim.Play("ui_talents_choose1");

			// The unchosen button drops to 7, 8 and 9, beneath the chosen one's 10 to 12, while
			// keeping its own button, text, icon order.
			button2.GetComponent<SpriteRenderer>().sortingOrder = 7;
			talent2Text.sortingOrder = 8;
			SortIcon(button2.gameObject, 9);
			// Forces the hover look so the chosen option stays highlighted with its detailed text.
			OnCursorEntered(button1);
		}
		else {
			// Any button other than button1 counts as the second choice.
			SelectedTalent = talent2;

			anim.Play("ui_talents_choose2");

			button1.GetComponent<SpriteRenderer>().sortingOrder = 7;
			talent1Text.sortingOrder = 8;
			SortIcon(button1.gameObject, 9);
			OnCursorEntered(button2);
		}

		AudioController.Instance.PlaySound("Lazarus_Slash");
	}

	public void OnCursorEntered(SendMessageUpInteractable button) {
		button.GetComponent<SpriteRenderer>().color = Color.white;
		AudioController.Instance.PlaySoundAtLimitedFrequency($"tap", 0.05f, CustomRandom.RandomBetween(0.9f, 1.1f), 0.2f, string.Empty);

		ShowIconActive(button.gameObject, true);

		// Skips the text update when hover arrives before Show has assigned both talents.
		if (talent1 != null && talent2 != null) {
			if (button == button1) {
				talent1Text.text = talent1.GetDescription(true);
			}
			else {
				talent2Text.text = talent2.GetDescription(true);
			}
		}
	}

	public void OnCursorExited(SendMessageUpInteractable button) {
		button.GetComponent<SpriteRenderer>().color = buttonSelectingColor;

		ShowIconActive(button.gameObject, false);

		if (talent1 != null && talent2 != null) {
			if (button == button1) {
				talent1Text.text = talent1.GetDescription(false);
			}
			else {
				talent2Text.text = talent2.GetDescription(false);
			}
		}
	}
}
}
