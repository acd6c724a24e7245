/*
 * Offers the player a choice between two patches from a list of patch notes, then records the pick
 * and closes. Show stores a completion callback, slides the panel into view, re-enables both
 * buttons and fills them from the chosen PatchNotes entry. Cursor enter, exit and interaction on a
 * button arrive through the three message handlers, which restyle that button or call
 * SelectButton. SelectButton disables both buttons, adds the chosen patch to the fighter data and
 * highlights the pick. It hides the panel after 1.5 seconds and calls the callback after 2.5.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace FlashbackFighter
{
  public class PatchPanel : MonoBehaviour
  {
    [SerializeField]
    private TextMeshPro patchText;
    [SerializeField]
    private TextMeshPro versionText;
    [Header("Buttons")]
    [SerializeField]
    private SendMessageUpInteractable patchButton1;
    [SerializeField]
    private SendMessageUpInteractable patchButton2;
    [SerializeField]
    private Color selectedColor;
    [SerializeField]
    private Color defaultColor;
    [SerializeField]
    private Color textSelectedColor;
    [SerializeField]
    private Color textDefaultColor;
    [Header("Data")]
    [SerializeField]
    private List<PatchNotes> patches;
    private PatchNotes currentPatch;

    private System.Action panelCompletedCallback;

    void Start()
    {
      // Parks the panel at its secondary position when the scene starts, so it stays out of view
      // until Show is called.
      GetComponent<SecondaryPosition>().GoToSecondaryPosition(true);
      SetButtonHovering(patchButton1.transform, false);
      SetButtonHovering(patchButton2.transform, false);
    }

    private void Hide()
    {
      GetComponent<SecondaryPosition>().GoToSecondaryPosition(false);
    }

    public void Show(System.Action callback, int patchIndex)
    {
      panelCompletedCallback = callback;
      GetComponent<SecondaryPosition>().GoToOriginalPosition(false);
      // Both the collider and the component are re-enabled because SelectButton turns both off;
      // without this, a second Show would leave the buttons unresponsive.
      patchButton1.GetComponent<Collider2D>().enabled = patchButton1.enabled = true;
      patchButton2.GetComponent<Collider2D>().enabled = patchButton2.enabled = true;
      SetButtonHovering(patchButton1.transform, false);
      SetButtonHovering(patchButton2.transform, false);
      // An index past the end falls back to the last entry, e.g. 7 with three entries shows entry
      // 2.
      patchIndex = Mathf.Clamp(patchIndex, 0, patches.Count - 1);
      currentPatch = patches[patchIndex];
      DisplayPatchInformation(currentPatch);
    }

    private void DisplayPatchInformation(PatchNotes patch)
    {
      patchText.text = Localization.LocalizeText(patch.patchText);
      versionText.text = patch.version;
      DisplayPatchButton(patchButton1.transform, patch.patch1);
      DisplayPatchButton(patchButton2.transform, patch.patch2);
    }

    private void DisplayPatchButton(Transform button, PatchData data)
    {
      // Each button needs children named Name, Description and Frame/Icon.
      button.transform.Find("Name").GetComponent<TextMeshPro>().text = Localization.LocalizeText(data.name);
      button.transform.Find("Description").GetComponent<TextMeshPro>().text = data.GetDescription();
      button.transform.Find("Frame/Icon").GetComponent<SpriteRenderer>().sprite = data.icon;
    }

    private void SelectButton(Transform button)
    {
      patchButton1.GetComponent<Collider2D>().enabled = patchButton1.enabled = false;
      patchButton2.GetComponent<Collider2D>().enabled = patchButton2.enabled = false;
      // Any button other than the first counts as the second.
      bool leftSelected = button == patchButton1.transform;

      var data = leftSelected ? currentPatch.patch1 : currentPatch.patch2;
      GameData.FighterData.AddPatch(data);

      var otherButton = leftSelected ? patchButton2.transform : patchButton1.transform;
      // Clears any hover colouring left on the button that wasn't chosen.
      SetButtonHovering(otherButton, false);

      foreach(var spr in button.GetComponentsInChildren<SpriteRenderer>())
      {
        spr.color = Color.white;
      }
      foreach(var t in button.GetComponentsInChildren<TextMeshPro>())
      {
        t.color = Color.white;
      }
      button.transform.Find("Name").GetComponent<TextMeshPro>().fontStyle = FontStyles.Bold;
      button.transform.Find("Description").GetComponent<TextMeshPro>().fontStyle = FontStyles.Italic;
      AudioController.Instance.PlaySound("glitch");
      // Jolts the panel a random direction by 0.015 units.
      transform.position = (Vector2)transform.position + Random.insideUnitCircle.normalized * 0.015f;
      CustomCoroutine.WaitThenExecute(1.5f, Hide);
      // The callback runs one second after Hide has started.
      CustomCoroutine.WaitThenExecute(2.5f, panelCompletedCallback);
    }

    private void SetButtonHovering(Transform button, bool hovering)
    {
      foreach(var t in button.GetComponentsInChildren<TextMeshPro>())
      {
        t.color = hovering ? textSelectedColor : textDefaultColor;
      }
      // Undoes the bold style that SelectButton gives the chosen name.
      button.transform.Find("Name").GetComponent<TextMeshPro>().fontStyle = FontStyles.Normal;
      button.transform.Find("Description").GetComponent<TextMeshPro>().fontStyle = FontStyles.Italic;
      foreach(var spr in button.GetComponentsInChildren<SpriteRenderer>())
      {
        spr.color = hovering ? selectedColor : defaultColor;
      }
      if (hovering)
      {
        // Only entering a button plays a sound; leaving it and the resets stay silent.
        AudioController.Instance.PlaySoundAtLimitedFrequency("Breaker_Flip 4", 0.25f);
      }
    }

    /// <summary>
    /// These three handlers have no callers in this class and are reached by message name from the
    /// buttons.
    /// </summary>
    private void OnInteracted(SendMessageUpInteractable button)
    {
      SelectButton(button.transform);
    }

    private void OnCursorEntered(SendMessageUpInteractable button)
    {
      SetButtonHovering(button.transform, true);
    }

    private void OnCursorExited(SendMessageUpInteractable button)
    {
      SetButtonHovering(button.transform, false);
    }

    /// <summary>
    /// One patch release: its notes text, its version label and the two patches offered.
    /// </summary>
    [System.Serializable]
    public class PatchNotes
    {
      [TextArea]
      public string patchText;
      public PatchData patch1;
      public PatchData patch2;
      public string version;
    }
  }
}
