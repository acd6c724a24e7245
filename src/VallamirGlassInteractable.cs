/*
 * A glass barrier broken by clicking while holding the hammer, with progress counted in
 * breakProgress. Clicks one to three reveal cracks 0 to 2, shake the camera and play a hit sound
 * at a rising pitch. The fourth click breaks the glass, disables both colliders and starts
 * BreakOutSequence. That sequence runs dialogue, music and tentacle effects, unlocks an
 * achievement and loads the credits scene. Its priority is int.MinValue, so any other interactable
 * under the cursor takes precedence.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VallamirGlassInteractable : EnvironmentInteractable {
    [SerializeField] private GrabbableObject hammer;
    [SerializeField] private List<SpriteRenderer> glass;
    [SerializeField] private List<GameObject> cracks;
    [SerializeField] private List<GameObject> tentacles;
    [SerializeField] private Collider2D doorCollider, vallamirCollider;
    [SerializeField] private DialogueSpeaker vallamirDialogue;

    private int breakProgress = 0;
    private const int BREAK_POINT = 3;

    public override int GetPriority() {
        return int.MinValue;
    }

    public override CursorType GetInteractionType() {
        if (HasHammer())
            return CursorType.Action;
        else
            return CursorType.Default;
    }

    public override void OnCursorSelectStart() {
        if (HasHammer()) {
            // Reached on the fourth hammer click, when progress is 3.
            if (breakProgress == BREAK_POINT) {
                Break();
                StartCoroutine(BreakOutSequence());
            }
            else if (breakProgress < BREAK_POINT) {
                // cracks needs at least BREAK_POINT entries, one for each of indexes 0 to 2.
                cracks[breakProgress].SetActive(true);
                TavernCameraController.instance.ShakeCamera(0.05f, 0.01f, float.MaxValue, 0.1f);
                // Pitch rises per hit: 0.9 for the first, 1.0 for the second, 1.1 for the third.
                AudioController.Instance.PlaySoundWithPitch("Wallhit_Mirror 1", 0.9f + (0.1f * breakProgress));
            }
            // Also increments after the break, to 4. HasHammer then returns false, so the break
            // cannot run again.
            breakProgress++;
        }
    }

    private void Break() {
        TavernCameraController.instance.Effects.FadeIn(Color.white, 2, true);
        TavernCameraController.instance.ShakeCamera(0.05f, 0.01f, float.MaxValue, 0.2f);
        AudioController.Instance.PlaySound("Bureau_Lamp_Break");
        foreach (SpriteRenderer image in glass) {
            image.enabled = false;
        }
        foreach (GameObject crack in cracks) {
            crack.SetActive(false);
        }
        vallamirCollider.enabled = false;
        doorCollider.enabled = false;
    }

    private IEnumerator BreakOutSequence() {
        yield return new WaitForSeconds(1.5f);

        DialogueHandler.instance.RunEventById("VallamirBreakOut1", vallamirDialogue);
        yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);

        yield return new WaitForSeconds(0.25f);
        vallamirDialogue.GetComponentInChildren<Animator>().SetTrigger("escape");
        AudioController.Instance.PlaySound("Vallamir_DarkMagic");

        yield return new WaitForSeconds(0.25f);
        AudioController.Instance.SetLoop("calamity");
        AudioController.Instance.SetLoopVolume(0.7f, false);
        
        TavernCameraController.instance.ShakeCamera(0.05f, 0.01f, float.MaxValue, float.MaxValue);

        yield return new WaitForSeconds(1);

        // Each tentacle waits 0.7 times as long as the last: 2 s, 1.4 s, 0.98 s and so on.
        float waitTime = 2;
        foreach (GameObject tentacle in tentacles) {
            AudioController.Instance.PlaySound("battle_start");
            TavernCameraController.instance.Effects.FadeIn(TextColorUtil.PURPLE_COLOR, 2, true);
            tentacle.SetActive(true);
            yield return new WaitForSeconds(waitTime);
            waitTime *= 0.7f;
        }

        yield return new WaitForSeconds(0.75f);
        var clip = AudioController.Instance.PlaySound("Vallamir_Fart");
        // Keeps this sound's object alive through the scene load below, so it can go on playing in
        // the credits.
        Object.DontDestroyOnLoad(clip.gameObject);

        AudioController.Instance.StopLoop();

        AchievementManager.Unlock(Achievement.ACH_SIDEQUEST_VALLAMIR);

        SceneLoader.Load("credits_vallamir");
    }

    private bool HasHammer() {
        var item = CharacterSelector.instance.currentCharacter.heldObject;
        if (item == hammer)
            return breakProgress < BREAK_POINT + 1;
        return false;
    }
}
