/*
 * Runs the kitchen's part-five scenes and its floor tile puzzle. On entry, an unlocked control
 * room opens the secret door and, for the Spacemarine, loops a dialogue chosen by MachineGunFound.
 * Otherwise, once SurvivorFlashbackStarted is met, the Spacemarine gets the knocking sequence in
 * DoEvent. Tiles must be pressed in list order, tracked by currentTile; the last correct press
 * opens the secret door and sets ControlRoomUnlocked if holograms are enabled. OnExit interrupts
 * dialogue and stops every coroutine, which is the only way the looping dialogues end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Kitchen : Room
{
    [Header("Part 5 Events")]
        [SerializeField] DoorVolume innerDoor;
        [SerializeField] RoomAudioSource windSource;
        [SerializeField] RoomAudioSource rainSource;
        [SerializeField] PuzzleHoloProjector projector;
        [SerializeField] GameObject secretDoor;
        [SerializeField] GameObject movementBlocker;
        [SerializeField] List<DialogueSpeaker> speakers = new List<DialogueSpeaker>();
        
        [SerializeField] List<SendMessageUpInteractable> tileButtons = new List<SendMessageUpInteractable>();
        /// <summary>
        /// The next tile expected; it starts at the first entry and advances one step per correct
        /// press.
        /// </summary>
        SendMessageUpInteractable currentTile;
        [SerializeField] Sprite tileSprite;
        [SerializeField] Sprite pressedTileSprite;

        [SerializeField] DialogueSpeaker secretRadioSpeaker;

        bool tilePuzzleComplete;
        
    protected override void Start () {
        base.Start();
        // tileButtons needs at least one entry, or this index throws.
        currentTile = tileButtons[0];
    }
    public override void OnEnter () 
    {
        bool weAreSpacemarine = CharacterSelector.instance.currentCharacter.type == Character.Type.Spacemarine;

        if (GameData.ProgressFlagMet(GameData.MainProgressFlag.ControlRoomUnlocked)) 
        {
            OpenDoor();
            if (weAreSpacemarine) 
            {
                Cursor.instance.SetInteractionDuringDialogueAllowed(true);
                
                if (GameData.ProgressFlagMet(GameData.MainProgressFlag.MachineGunFound)) {
                    StartCoroutine(LoopDialogue("Part5Kitchen3"));
                    // innerDoor is unlocked only once MachineGunFound is met.
                    innerDoor.locked = false;
                }
                else {
                    StartCoroutine(LoopDialogue("Part5KitchenRepeat"));
                    innerDoor.locked = true;
                }
            }
        }
        else if (GameData.ProgressFlagMet(GameData.MainProgressFlag.SurvivorFlashbackStarted) && weAreSpacemarine) StartCoroutine(DoEvent());
    }


    public override void OnExit () {
        DialogueHandler.instance.Interrupt();
        // Stops LoopDialogue and DoEvent, whose loops otherwise never exit.
        StopAllCoroutines();
        Cursor.instance.SetInteractionDuringDialogueAllowed(false);
        
    }

    void OnInteracted (SendMessageUpInteractable tile) {
        if (tilePuzzleComplete == false) {
            AudioController.Instance.PlayRandomSound("Breaker_Flip", false);
            if (tile == currentTile) {
                SetTilePressed(tile, true);
                // With three tiles, correct presses at indices 0, 1 and 2 make the next index 3,
                // which equals Count and completes the puzzle. Holding the debug skip key
                // completes it on any correct press.
                int indexOfNextTile = tileButtons.IndexOf(currentTile) + 1;
                if (indexOfNextTile >= tileButtons.Count || S6Debug.AltSkipKeyHeld()) OnCompletePuzzle();
                else currentTile = tileButtons[indexOfNextTile];
            }
            else {
                // Only a wrong tile further along the list resets. Pressing an earlier tile, or
                // one not in the list (IndexOf gives -1), changes nothing; for example, with index
                // 1 expected, pressing 0 is ignored and pressing 2 resets.
                if (tileButtons.IndexOf(tile) > tileButtons.IndexOf(currentTile)) ResetTiles();
            }
        }
    }

    void ResetTiles () {
        currentTile = tileButtons[0];
        AudioController.Instance.PlaySound("negate");
        foreach (var item in tileButtons) SetTilePressed(item, false);
    }

    void SetTilePressed (SendMessageUpInteractable tile, bool pressed) {
        tile.GetComponent<SpriteRenderer>().sprite = pressed ? pressedTileSprite : tileSprite;
    }

    void OnCompletePuzzle () {

        // Without HologramsEnabled only a radio line plays. tilePuzzleComplete stays false and
        // currentTile stays on the last tile, so pressing that tile again repeats this check.
        if (GameData.ProgressFlagMet(GameData.MainProgressFlag.HologramsEnabled)) StartCoroutine(OpenSecretDoor());
        else DialogueHandler.instance.RunEventById("KitchenTilePuzzleEarly", secretRadioSpeaker);
    }
    IEnumerator OpenSecretDoor () {
        // tilePuzzleComplete is set before the 2-second wait, so further presses are ignored
        // during it.
        GameData.SetFlagValue(GameData.MainProgressFlag.ControlRoomUnlocked, true);
        tilePuzzleComplete = true;
        AudioController.Instance.PlaySound("Orb_Lofi All");
        yield return new WaitForSeconds(2f);
        OpenDoor();
        AudioController.Instance.PlaySound("MetalDoor_Open");
    }
    void OpenDoor () {
        secretDoor.SetActive(true);
        movementBlocker.SetActive(false);
    }
    IEnumerator DoEvent ()
    {
        // Locks the inner door and plays a scripted knock, door and weather sequence. It then runs
        // Part5Kitchen1 again for as long as the projector is blocked, before looping
        // Part5Kitchen2.
        innerDoor.locked = true;
        yield return new WaitForSeconds(3);
        AudioController.Instance.PlaySoundMuffled("door_knock", 300);
        yield return new WaitForSeconds(0.5f);
        AudioController.Instance.PlaySoundMuffled("door_knock", 300);
        yield return new WaitForSeconds(0.5f);
        AudioController.Instance.PlaySoundMuffled("door_knock", 300);
        yield return new WaitForSeconds(0.5f);
        yield return new WaitForSeconds(2);
        AudioController.Instance.PlaySoundMuffled("door_knock", 300);
        yield return new WaitForSeconds(0.5f);
        AudioController.Instance.PlaySoundMuffled("door_knock", 300);
        yield return new WaitForSeconds(0.5f);
        AudioController.Instance.PlaySoundMuffled("Door_Open", 1000);
        AudioController.Instance.PlaySoundMuffled("Door_Unlock", 1000);
        rainSource.FadeToVolume(0.5f);
        windSource.FadeToVolume(0.5f);
        yield return new WaitForSeconds(3);
        AudioController.Instance.PlaySoundMuffled("Door_Close", 1000);
        rainSource.ReturnToRoomVolume();
        windSource.ReturnToRoomVolume();
        yield return new WaitForSeconds(2);
        Cursor.instance.SetInteractionDuringDialogueAllowed(true);

        DialogueHandler.instance.RunEventById("Part5Kitchen1", speakers);
        yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
        
        while (projector.Blocked) {
            
            DialogueHandler.instance.RunEventById("Part5Kitchen1", speakers);
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
        }
        yield return StartCoroutine(LoopDialogue("Part5Kitchen2"));

        Cursor.instance.SetInteractionDuringDialogueAllowed(false);
        
    }

    /// <summary>
    /// Restarts the event each time the dialogue ends. It never exits on its own, so a caller
    /// yielding on it waits until the coroutines are stopped.
    /// </summary>
    IEnumerator LoopDialogue (string eventId) {
        while (true) {
            DialogueHandler.instance.RunEventById(eventId, speakers);
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
        }
    }
}
