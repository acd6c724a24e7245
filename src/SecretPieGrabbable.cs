/*
 * Controls a pie tin that hides a key in the third part of the story, which begins once the
 * FighterFlashbackStarted flag is met. Start picks the tin sprite from progress flags, and Update
 * hides the twinkle when the tin is not showing the cooked pie. Until PieKeyFound is set, clicking
 * the pie is replaced by a per-character action. For the Sorceress the click takes the key. For
 * the Fighter it runs a dialogue event. In every other state the normal grab behaviour applies.
 */
using UnityEngine;
using System.Collections.Generic;

public class SecretPieGrabbable : GrabbableObject {

    [Header("Secret Pie")]
    [SerializeField] private SpriteRenderer tin;
    [SerializeField] private Sprite cookedPieSprite;
    [SerializeField] private Sprite emptyDishSprite;
    [SerializeField] private Sprite crateredPieSprite;
    [SerializeField] private GameObject twinkle;
    [SerializeField] private GrabbableObject key;

    private void Start() {
        if (IsPart3())
            tin.sprite = cookedPieSprite;
        // Comes after the part-3 check so that a found key overrides the cooked sprite.
        if (KeyFound())
            tin.sprite = crateredPieSprite;
    }

    private void Update() {
        if (InGameOptions.Paused) return;

        // The twinkle only shows while the tin holds the cooked pie sprite.
        if (tin.sprite != cookedPieSprite)
            twinkle.SetActive(false);
    }

    public override CursorType GetInteractionType() {
        // In part 3 before the key is found, a character that is neither Sorceress nor Fighter
        // falls through to the base cursor.
        if (IsPart3() && !KeyFound()) {
            if (IsSorceress())
                return CursorType.Action;
            else if (IsFighter())
                return CursorType.Dialogue;
        }
        return base.GetInteractionType();
    }

    protected override void TryGrab() {
        // In that same state, other characters get no action at all, because base.TryGrab is only
        // reached in the else branch.
        if (IsPart3() && !KeyFound()) {
            if (IsSorceress()) {
                GetKey();
            }
            else if (IsFighter()) {
                DialogueHandler.instance.RunEventById("FighterTryGrabPie", new List<DialogueSpeaker> { CharacterSelector.instance.currentCharacter.Dialogue });
            }
        }
        else
            base.TryGrab();
    }

    private void GetKey() {
        twinkle.SetActive(false);
        // The item is granted by the name of the key object's GameObject, not by a reference to
        // it.
        ItemManager.instance.CharacterGainItem(Character.Type.Sorceress, key.name);
        GameData.SetFlagValue(GameData.MainProgressFlag.PieKeyFound, true);
        // Only the cooked sprite is replaced, so any other sprite already on the tin stays as it
        // is.
        if (tin.sprite == cookedPieSprite)
            tin.sprite = crateredPieSprite;

        WiggleInSlot();
    }

    private bool KeyFound() {
        return GameData.ProgressFlagMet(GameData.MainProgressFlag.PieKeyFound);
    }

    private bool IsPart3() {
        return GameData.ProgressFlagMet(GameData.MainProgressFlag.FighterFlashbackStarted);
    }

    private bool IsSorceress() {
        return CharacterSelector.instance.currentCharacter.type == Character.Type.Sorceress;
    }

    private bool IsFighter() {
        return CharacterSelector.instance.currentCharacter.type == Character.Type.Fighter;
    }
}
