/*
 * Runs the opening scene, in which the barkeep is playable and must walk to a ringing phone, or
 * skips straight to the post-intro setup when skipIntro is set or GameStarted is already saved.
 * StartIntro configures the cameras, the selection and the dimmed colours. WaitForEndOfPhonecall
 * then drives the hints, the phone dialogue, the room-wide dialogue and finally EndIntro. EndIntro
 * restores the camera and selection settings and then calls CancelIntro, which turns the barkeep
 * back into an NPC and records GameStarted, so both paths end in the same state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SaveLoad;

public class IntroSequencer : MonoBehaviour
{
    /// <summary>
    /// Static so it can be read through the type without a reference; it is set in StartIntro and
    /// cleared in CancelIntro.
    /// </summary>
    public static bool isIntro;
    public bool skipIntro;
    [Header("References")]
    [SerializeField]
    private BarkeepNPC barkeep;
    [SerializeField]
    private Character initialCharacter;
    [SerializeField]
    private Camera UICamera;
    [SerializeField]
    private List<StopMovementVolume> stopVolumes;
    [SerializeField]
    private ObjectSlot phoneSlot;
    [SerializeField]
    private Animator phoneAnim;
    [SerializeField]
    private AudioSource phoneAudio;
    [SerializeField]
    private GameObject phoneReceiver;
    [SerializeField]
    private GramophoneInteractable gramophone;
    [SerializeField]
    private ControlsHint moveHint;

    private void Start()
    {
        // The receiver is enabled on both paths; CancelIntro and the phone call later disable only
        // its collider.
        phoneReceiver.SetActive(true);
        if (skipIntro || GameData.ProgressFlagMet(GameData.MainProgressFlag.GameStarted))
            CancelIntro();
        else
            StartIntro();
    }

    private void Update()
    {
        if (InGameOptions.Paused || !isIntro)
            return;
        // Volume falls linearly with the barkeep's distance from the phone: 1 at 0 units, 0.5 at
        // 4.5 units, and zero or below from 9 units on.
        phoneAudio.volume = 1 - (Vector2.Distance(phoneAudio.transform.position, barkeep.transform.position) / 9);
        // Hard-pans instead of blending: 1 when the barkeep is left of the phone, -1 otherwise,
        // including when both x values are equal.
        phoneAudio.panStereo = barkeep.transform.position.x < phoneAudio.transform.position.x ? 1 : -1;
    }

    private IEnumerator SetCameraParameters()
    {
        // The 2.5 zoom is applied at the end of the frame, after StartIntro's same-frame camera
        // snap.
        yield return new WaitForEndOfFrame();
        TavernCameraController.instance.SetZoom(2.5f, float.MaxValue);
    }

    private void StartIntro()
    {
        isIntro = true;
        // NPC behaviour is switched off and movement on, so the barkeep is driven like a playable
        // character; CancelIntro reverses this by destroying those components.
        barkeep.enabled = false;
        barkeep.GetComponent<CharacterMovement>().enabled = true;
        barkeep.GetComponentInChildren<BarkeepAnimationController>().SetFacing(Facing.Left);
        TavernCameraController.instance.Effects.FadeIn(Color.black, 0.15f, true);
        TavernCameraController.instance.characterOffset = 0.6f;
        CharacterSelector.instance.hideSelectionPointer = true;
        // The barkeep is selected with the pointer hidden, and only then is the camera snapped to
        // its intended position.
        CharacterSelector.instance.SelectCharacter(barkeep.GetComponent<Character>(), true);
        TavernCameraController.instance.MoveDirectlyToIntendedPosition();
        StartCoroutine(SetCameraParameters());
        DialogueHandler.instance.zoomDuringDialogue = false;
        // EndIntro restores these UI camera values to size 5 and a zero offset.
        UICamera.orthographicSize = 4;
        UICamera.transform.localPosition = new Vector2(0.8f, 0.71f);
        StartCoroutine(WaitForEndOfPhonecall());
        // Every character except the one named exactly "Barkeep" is tinted 0.35 grey; later in
        // WaitForEndOfPhonecall the same call runs with the two colours swapped.
        foreach (Character character in CharacterSelector.instance.Characters)
        {
            if (character.name != "Barkeep")
                character.GetComponentInChildren<CharacterOverlapEffect>().
                    SetColorRecursive(character.transform, new Color(0.35f, 0.35f, 0.35f), Color.white);
        }
    }

    /// <summary>
    /// Coroutine that drives the whole intro and is the only caller of EndIntro; each phase polls
    /// its condition once per frame.
    /// </summary>
    private IEnumerator WaitForEndOfPhonecall()
    {
        yield return new WaitForEndOfFrame();
        barkeep.GetComponentInChildren<HeadRotator>().TrackCursorLookingForward();
        float notMovingTimer = 0;
        // reminderIndex makes each hint fire once: -1 means none given, 0 means after the
        // on-screen hint, and 1 to 3 mean after each spoken line.
        int reminderIndex = -1;
        // The loop ends as soon as either move button is held. The timer never resets, so an idle
        // player gets the hint at 1 s and the lines at about 10, 19 and 28 s.
        while (!Input.GetButton("MoveLeft") && !Input.GetButton("MoveRight"))
        {
            notMovingTimer += Time.deltaTime;
            if (notMovingTimer > 1 && reminderIndex == -1)
            {
                moveHint.Show();
                reminderIndex++;
            }
            if (notMovingTimer > 10 && reminderIndex == 0)
            {
                // This wait pauses the whole loop, so the move buttons are not checked until the
                // barkeep stops speaking.
                yield return new WaitUntil(() => !barkeep.GetComponent<DialogueSpeaker>().isSpeaking);
                reminderIndex++;
                barkeep.GetComponent<DialogueSpeaker>().SpeakMessage("[e:Quiet]I should[w:0.4] probably go answer that.");
            }
            if (notMovingTimer > 19 && reminderIndex == 1)
            {
                yield return new WaitUntil(() => !barkeep.GetComponent<DialogueSpeaker>().isSpeaking);
                reminderIndex++;
                barkeep.GetComponent<DialogueSpeaker>().SpeakMessage("[e:Quiet]Eh.[w:0.3] Sounds like I left the telephone on the[w:0.4] left[w:0.4] side of the bar.");
            }
            if (notMovingTimer > 28 && reminderIndex == 2)
            {
                yield return new WaitUntil(() => !barkeep.GetComponent<DialogueSpeaker>().isSpeaking);
                reminderIndex++;
                barkeep.GetComponent<DialogueSpeaker>().SpeakMessage("[e:Quiet]Might need to[w:0.4] [t:0.2]move[w:0.4][t:0] over there.");
            }
            yield return new WaitForEndOfFrame();
        }
        moveHint.Hide();

        // Waits for any dialogue interaction to begin and then, after half a second, turns head
        // tracking off while waiting for it to end.
        while (!DialogueHandler.instance.interactionOccurring)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(0.5f);
        barkeep.GetComponentInChildren<HeadRotator>().enabled = false;
        while (DialogueHandler.instance.interactionOccurring)
        {
            yield return new WaitForEndOfFrame();
        }
        Character barkeepChar = barkeep.GetComponent<Character>();
        // The phone goes onto phoneSlot only if the barkeep still has a Character component.
        if (barkeepChar != null)
            barkeepChar.PlaceObjectOnSlot(phoneSlot);
        barkeep.GetComponent<CharacterMovement>().enabled = false;
        // A point at float.MinValue x turns the head toward the far left.
        barkeep.GetComponentInChildren<HeadRotator>().TrackPoint(new Vector2(float.MinValue, 10));
        barkeep.GetComponentInChildren<HeadRotator>().enabled = true;
        phoneReceiver.GetComponent<Collider2D>().enabled = false;
        yield return new WaitForSeconds(2);
        TavernCameraController.instance.SetZoom(7, 5);
        TavernCameraController.instance.SetFocusPoint(Vector2.zero, 5);
        yield return new WaitForSeconds(0.5f);
        BarkeepDialogue barkeepDialogue = barkeep.GetComponent<BarkeepDialogue>();
        // yellingToRoom stays set for the whole room-wide dialogue and is cleared once it ends.
        barkeepDialogue.yellingToRoom = true;
        DialogueHandler.instance.RunEventById("BarkeepIntroPhonecall2", 
            new List<DialogueSpeaker>() { barkeepDialogue });
        AudioController.Instance.PlaySound("Barkeep_Suspense");
        gramophone.TogglePaused(false);
        // The other characters return from grey to white and start tracking the selected
        // character.
        foreach (Character character in CharacterSelector.instance.Characters)
        {
            if (character.name != "Barkeep")
            {
                character.GetComponentInChildren<HeadRotator>().TrackSelectedCharacter();
                character.GetComponentInChildren<CharacterOverlapEffect>().
                    SetColorRecursive(character.transform, Color.white, new Color(0.35f, 0.35f, 0.35f));
            }
        }
        // Waits for BarkeepIntroPhonecall2 to finish before pausing the gramophone again and
        // ending the intro.
        while (DialogueHandler.instance.interactionOccurring)
        {
            yield return new WaitForEndOfFrame();
        }
        gramophone.TogglePaused(true);
        barkeepDialogue.yellingToRoom = false;
        EndIntro();
    }

    /// <summary>
    /// Puts the scene into the post-intro state; it is called from Start on a skip or a saved game,
    /// and from EndIntro after a played intro.
    /// </summary>
    private void CancelIntro()
    {
        // The pickup trigger is set only after more than 1 s since the level loaded, so a call
        // from Start right after load normally leaves it unset.
        if (Time.timeSinceLevelLoad > 1)
        {
            phoneAnim.SetTrigger("pickup");
        }
        phoneAnim.enabled = false;
        CharacterSelectionPortraits.instance.enabled = true;
        phoneReceiver.GetComponent<Collider2D>().enabled = false;
        // The barkeep leaves the selectable list, loses its Character, CharacterMovement and
        // CharacterInteractable components, and gains an NPCInteractable, so it can no longer be
        // played.
        CharacterSelector.instance.Characters.Remove(barkeep.GetComponent<Character>());
        barkeep.enabled = true;
        barkeep.GetComponent<BoxCollider2D>().enabled = true;
        barkeep.GetComponentInChildren<HeadRotator>().TrackSelectedCharacter();
        Destroy(barkeep.GetComponentInChildren<Character>());
        Destroy(barkeep.GetComponent<CharacterMovement>());
        Destroy(barkeep.GetComponent<CharacterInteractable>());
        barkeep.gameObject.AddComponent<NPCInteractable>();
        foreach (StopMovementVolume volume in stopVolumes)
        {
            Destroy(volume.gameObject);
        }
        phoneAudio.volume = 0;
        isIntro = false;
        // Setting GameStarted makes later loads take the CancelIntro path in Start.
        GameData.SetFlagValue(GameData.MainProgressFlag.GameStarted, true);
        Destroy(moveHint.gameObject);
        // A save whose active character is Type.Other gets the Platformer selected instead.
        if (SaveManager.saveFile.activeCharacter == Character.Type.Other)
            CharacterSelector.instance.SelectCharacter(CharacterSelector.instance.GetCharacter(Character.Type.Platformer), true);

    }

    /// <summary>
    /// Selects initialCharacter while the barkeep is still in the Characters list, and undoes
    /// StartIntro's camera, UI camera and dialogue-zoom settings before CancelIntro runs.
    /// </summary>
    private void EndIntro()
    {
        CharacterSelector.instance.hideSelectionPointer = false;
        CharacterSelector.instance.SelectCharacter(initialCharacter, true);
        TavernCameraController.instance.DefaultCharacterOffset();
        TavernCameraController.instance.SetZoom(5, 5);
        DialogueHandler.instance.zoomDuringDialogue = true;
        UICamera.orthographicSize = 5;
        UICamera.transform.localPosition = Vector2.zero;
        StopCoroutine(WaitForEndOfPhonecall());
        CancelIntro();
    }
}
