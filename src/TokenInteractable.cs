/*
 * A pile of collectable tokens whose count is saved in the environment state's intVal. Clicking
 * it, or dragging off it, adds the whole count to the save file's tokensFound, zeroes the pile and
 * plays a sound and particles. The sprite is then hidden, and the object is deactivated once
 * Confirm is released. AddTokens can refill an emptied pile and bring it back. The pile can be
 * picked up only while it has tokens and its overlapping slot, if any, holds nothing.
 */
using UnityEngine;

public class TokenInteractable : EnvironmentInteractable {
    [SerializeField] private ObjectSlot overlappingSlot;

    [Header("References")]
    [SerializeField] private SpriteRenderer sprite;
    [SerializeField] private ParticleSystem grabParticles;
    [SerializeField] private Sprite singleTokenSprite;
    [SerializeField] private Sprite twoTokenSprite;
    [SerializeField] private Sprite threeTokenSprite;
    [SerializeField] private Sprite fewTokenSprite;
    [SerializeField] private Sprite manyTokenSprite;

    [Header("Tokens")]
    [SerializeField] private int numTokens = 1;
    [SerializeField] private int interactPriority = 2;

    public int NumTokens { get { return numTokens; } }

    private void Awake() {
        InitSaveState();
    }

    private void InitSaveState() {
        if (SaveState == null) {
            GameData.CreateEnvironmentState(SaveId);
            SaveState.intVal = numTokens;
        }
        // The saved count always replaces the inspector count. A pile saved at zero deactivates
        // itself here.
        numTokens = SaveState.intVal;
        CheckDisable();
    }

    private void Start() {
        SetSprite();
    }

    public override int GetPriority() {
        if (CanPickUp())
            return interactPriority;
        else
            return int.MinValue;
    }

    public override CursorType GetInteractionType() {
        if (CanPickUp())
            return CursorType.Pickup;
        return base.GetInteractionType();
    }

    public override void OnCursorSelectEnd() {
        if (CanPickUp()) PickUp();
    }

    public override void OnCursorExit(bool wasDragOff) {
        // Dragging off the pile also collects it.
        if (wasDragOff && CanPickUp()) PickUp();
    }

    public void AddTokens(int numAdd) {
        // Reloads the count from the save first. For example, a pile saved at 0 given 2 becomes 2,
        // shows the two-token sprite and is activated again.
        InitSaveState();

        numTokens += numAdd;
        SaveState.intVal = numTokens;

        SetSprite();
        if (numTokens > 0) sprite.enabled = true;
        CheckDisable();
    }

    private bool CanPickUp() {
        return numTokens > 0 && (overlappingSlot == null || overlappingSlot.currentObject == null);
    }

    private void SetSprite() {
        // 1, 2 and 3 have their own sprites; 4 and 5 use the few sprite; 6 or more use the many
        // sprite. Zero or less also lands on the few sprite.
        switch (numTokens) {
            case 1:
                sprite.sprite = singleTokenSprite;
                break;
            case 2:
                sprite.sprite = twoTokenSprite;
                break;
            case 3:
                sprite.sprite = threeTokenSprite;
                break;
            default:
                if (numTokens < 6) sprite.sprite = fewTokenSprite;
                else sprite.sprite = manyTokenSprite;
                break;
        }
    }

    private void CheckDisable() {
        gameObject.SetActive(numTokens > 0);
    }

    private void PickUp() {
        // The whole pile is added to the global token count before the local count is zeroed.
        SaveLoad.SaveManager.saveFile.tokensFound += numTokens;
        SaveState.intVal = numTokens = 0;
        AudioController.Instance.PlaySound("Pie_Catch_High");
        SpawnParticleEffect();

        // The sprite is hidden at once, but deactivation waits until the Confirm button is no
        // longer held.
        if (numTokens <= 0) {
            sprite.enabled = false;
            CustomCoroutine.WaitOnConditionThenExecute(
                () => !Input.GetButton("Confirm"),
                () => CheckDisable()
            );
        }
    }

    private void SpawnParticleEffect() {
        // Works on a copy of the template particle object, placed at its position and sorted like
        // the token sprite. The copy is destroyed after 2 seconds.
        GameObject e = Instantiate(grabParticles.gameObject) as GameObject;
        e.SetActive(true);
        e.transform.position = grabParticles.transform.position;
        e.GetComponent<Renderer>().sortingOrder = sprite.sortingOrder;
        e.GetComponent<Renderer>().sortingLayerName = sprite.sortingLayerName;
        Destroy(e, 2f);
    }
}
