/*
 * Shows a tooltip object while the cursor is over this interactable and hides it when the cursor
 * leaves. The text is copied from tipText once at Start, so later changes to tipText are not
 * displayed.
 */
using TMPro;
using UnityEngine;

public class ToolTipInteractable : InteractableObject {

    [SerializeField] private string tipText;
    [SerializeField] private GameObject toolTipObject;
    [SerializeField] private TextMeshPro tipTextMesh;

    private void Start() {
        tipTextMesh.text = tipText;
    }

    public override void OnCursorEnter() {
        toolTipObject.SetActive(true);
    }

    public override void OnCursorExit(bool wasDragOff) {
        toolTipObject.SetActive(false);
    }
}
