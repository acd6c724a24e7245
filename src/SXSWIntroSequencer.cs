/*
 * Runs a scripted barkeep sequence in four parts and picks the part from a static counter that
 * survives scene reloads, so each load of the scene plays the next part. Each part places the
 * barkeep at a start x and calls DemoCommon to fix the camera, the selection and the other
 * characters. It then alternates dialogue events, spoken lines and walking, polling dialogue
 * state, speaking flags and positions between steps. Parts one to three end by starting a
 * flashback for a different character type. Part four stops the music and chatter and loads an end
 * scene.
 */
using UnityEngine;
using System.Collections;
using SonicBloom.Koreo;
using System.Collections.Generic;

/// <summary>
/// Special-case intro sequences for the SXSW demo.
/// 1. Platformer flashback
/// 2. Sorceress flashback
/// 3. Survivor flashback
/// 4. Barkeep ending
/// </summary>
public class SXSWIntroSequencer : MonoBehaviour {
    [Header("References")]
    [SerializeField] private BarkeepNPC barkeep;
    [SerializeField] private Character initialCharacter;
    [SerializeField] private Camera UICamera;
    [SerializeField] private Animator phoneAnim;
    [SerializeField] private AudioSource phoneAudio;
    [SerializeField] private GramophoneInteractable gramophone;
    [SerializeField] private IdleChatter chatter1;
    [SerializeField] private IdleChatter chatter2;
    /// <summary>
    /// Certain scene elements such as the gramophone and pies are only to be present under particular demo sequences.
    /// </summary>
    public List<GameObject> part1Enable;
    public List<GameObject> part2Enable;

    /// <summary>
    /// Every part sets this to true through DemoCommon; nothing in this class sets it back to
    /// false.
    /// </summary>
    public static bool isIntro = false;
    /// <summary>
    /// Static so that the current part of the demo is remembered across scene reloads.
    /// </summary>
    public static int demoProgress = 0;

    void Start() {
        // Each coroutine runs synchronously up to its first yield before the counter advances, so
        // EnableForDemoProgress inside a part still sees the old value: part two reads 1, part
        // three reads 2 and part four reads 3. At 4 or above, no part starts.
        switch (demoProgress) {
            case 0:
                StartCoroutine(StartIntro());
                demoProgress = 1;
                break;
            case 1: 
                StartCoroutine(DemoPart2());
                demoProgress = 2; 
                break;
            case 2: 
                StartCoroutine(DemoPart3());
                demoProgress = 3; 
                break;
            case 3:
                StartCoroutine(DemoPart4());
                demoProgress = 4; 
                break;
            default: break;
        }
    }

    private IEnumerator SetCameraParameters() {
        // Deferred to the end of the frame so the zoom is set after this frame's other Start and
        // Update work.
        yield return new WaitForEndOfFrame();
        TavernCameraController.instance.SetZoom(2.5f, 0.5f);
    }

    /// <summary>
    /// Picks which scene objects to switch on from the counter. A value of 1 turns on part1Enable.
    /// Values 2 and 3 turn on part2Enable plus part1Enable. Any other value leaves the new empty
    /// list, so nothing is enabled.
    /// </summary>
    private void EnableForDemoProgress() {
        List<GameObject> elements = new List<GameObject>();
        switch (demoProgress) {
            case 1:
                elements = this.part1Enable; break;
            case 2:
            case 3:
                elements = this.part2Enable;
                elements.AddRange(part1Enable);
                break;
        }
        foreach (GameObject gObj in elements) {
            gObj.SetActive(true);
        }
    }

    /// <summary>
    /// Shared setup for every part. It fades in from black, selects the barkeep with the selection
    /// pointer hidden, and aims his head far right. It blocks his movement, snaps the camera, and
    /// turns off dialogue zoom. It also sets the UI camera size and position, then greys out and
    /// disables interaction on the other characters.
    /// </summary>
    private void DemoCommon() {
        isIntro = true;
        barkeep.enabled = false;
        // Both movement blocks are cleared before the barkeep is selected and set again only after
        // his head is aimed.
        barkeep.GetComponent<CharacterMovement>().leftMovementBlocked = barkeep.GetComponent<CharacterMovement>().rightMovementBlocked = false;

        TavernCameraController.instance.Effects.FadeIn(Color.black, 0.15f, true);
        TavernCameraController.instance.characterOffset = 0.6f;

        CharacterSelector.instance.hideSelectionPointer = true;
        CharacterSelector.instance.SelectCharacter(barkeep.GetComponent<Character>(), true);
        // A point at float.MaxValue along x serves as a look direction rather than a reachable
        // position.
        barkeep.GetComponentInChildren<HeadRotator>().TrackPoint(Vector2.right * float.MaxValue);
        barkeep.GetComponent<CharacterMovement>().leftMovementBlocked = barkeep.GetComponent<CharacterMovement>().rightMovementBlocked = true;

        TavernCameraController.instance.MoveDirectlyToIntendedPosition();
        DialogueHandler.instance.zoomDuringDialogue = false;
        
        UICamera.orthographicSize = 4f;
        UICamera.transform.localPosition = new Vector2(0.8f, 0.71f);

        foreach (Character character in CharacterSelector.instance.Characters) {
            // Matches on the GameObject name, not the Character type, so only an object named
            // exactly Barkeep escapes the grey tint.
            if (character.name != "Barkeep"){
                character.GetComponentInChildren<CharacterOverlapEffect>().SetColorRecursive(character.transform, new Color(0.35f, 0.35f, 0.35f), UnityEngine.Color.white);
                character.GetComponent<CharacterInteractable>().enabled = false;
            }
        }
    }

	private IEnumerator StartIntro() {
        this.DemoCommon();
        
		StartCoroutine(SetCameraParameters());
        // Six seconds pass after setup before the first event runs.
        yield return new WaitForSeconds(6f);

		BarkeepDialogue barkeepDialogue = barkeep.GetComponent<BarkeepDialogue>();
        barkeepDialogue.SetFacingFront(true);
        DialogueHandler.instance.RunEventById("SXSWDemoIntro", new List<DialogueSpeaker>() {barkeepDialogue });

		DialogueHandler.instance.doNotZoomOut = true;

		// Polls once per frame until the dialogue handler reports that the event is over.
		while(DialogueHandler.instance.interactionOccurring)
		{
			yield return new WaitForEndOfFrame();
		}
        // The barkeep is freed to walk left with his side face showing. The following loops wait
        // on his x position rather than on time, so the script moves on only as he is moved.
        barkeep.GetComponentInChildren<HeadRotator>().TrackPoint(Vector2.left * float.MaxValue);
        barkeep.GetComponent<CharacterMovement>().leftMovementBlocked = barkeep.GetComponent<CharacterMovement>().rightMovementBlocked = false;
        barkeepDialogue.SetFacingFront(false);
        while (barkeep.transform.position.x > 1.5f) {
            yield return new WaitForEndOfFrame();
        }
        barkeepDialogue.SpeakMessage("Nice and easy.[w:0.3] Keep going.");
        while (barkeep.transform.position.x > -3.5f) {
            yield return new WaitForEndOfFrame();
        }
        // By scripting this, we have gotten in the way of regular characters, so...
        barkeep.GetComponent<CharacterMovement>().leftMovementBlocked = barkeep.GetComponent<CharacterMovement>().rightMovementBlocked = true;
        // Movement is blocked again at x -3.5 before the second event starts.
        DialogueHandler.instance.RunEventById("SXSWDemoIntro2", new List<DialogueSpeaker>() { barkeepDialogue });
        DialogueHandler.instance.doNotZoomOut = true;
        while (DialogueHandler.instance.interactionOccurring) {
            yield return new WaitForEndOfFrame();
        }
        barkeep.GetComponentInChildren<HeadRotator>().TrackPoint(Vector2.left * float.MaxValue);
        barkeepDialogue.SetFacingFront(true);
        yield return new WaitForSeconds(1);
        barkeepDialogue.SpeakMessage("Let me show you.");
        // Waits on isSpeaking so the flashback starts only after the line finishes and another
        // half second passes.
        while (barkeepDialogue.isSpeaking) {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(0.5f);
        // Nothing runs after this; part two plays only when this component starts again with the
        // counter at 1.
        FlashbackManager.instance.StartFlashback(Character.Type.Platformer, false);
	}

    private IEnumerator DemoPart2() {
        this.EnableForDemoProgress();
        // Placed at x -3.5, the point the intro waited for, before DemoCommon snaps the camera to
        // him.
        barkeep.transform.position = new Vector2(-3.5f, barkeep.transform.position.y);
        this.DemoCommon();
        yield return new WaitForEndOfFrame();
        // After one frame the zoom is set, with float.MaxValue as the second argument in place of
        // the intro's 0.5.
        TavernCameraController.instance.SetZoom(2.5f, float.MaxValue);
        yield return new WaitForSeconds(1.5f);
        
        BarkeepDialogue barkeepDialogue = barkeep.GetComponent<BarkeepDialogue>();
        barkeepDialogue.SetFacingFront(true);
        DialogueHandler.instance.doNotZoomOut = true;
        DialogueHandler.instance.RunEventById("SXSWDemo3", new List<DialogueSpeaker>() { barkeepDialogue });
        while (DialogueHandler.instance.interactionOccurring) {
            yield return new WaitForEndOfFrame();
        }
        barkeep.GetComponent<CharacterMovement>().leftMovementBlocked = barkeep.GetComponent<CharacterMovement>().rightMovementBlocked = false;
        barkeepDialogue.SetFacingFront(false);
        barkeep.GetComponentInChildren<HeadRotator>().TrackPoint(Vector2.right * float.MaxValue);
        // Freed to walk right. The line plays once x reaches -2, and the next event waits until x
        // reaches 3.75.
        while (barkeep.transform.position.x < -2) {
            yield return new WaitForEndOfFrame();
        }
        barkeepDialogue.SpeakMessage("[e:Quiet]That Mr. Squarrel...[w:0.3] Nasty piece of work.");
        // Then he moves the rest of the way over.
        while (barkeep.transform.position.x < 3.75f) {
            yield return new WaitForEndOfFrame();
        }
        barkeep.GetComponent<CharacterMovement>().leftMovementBlocked = barkeep.GetComponent<CharacterMovement>().rightMovementBlocked = true;
        DialogueHandler.instance.doNotZoomOut = true;
        DialogueHandler.instance.RunEventById("SXSWDemo4", new List<DialogueSpeaker>() { barkeepDialogue });
        while (DialogueHandler.instance.interactionOccurring) {
            yield return new WaitForEndOfFrame();
        }
        barkeep.GetComponentInChildren<HeadRotator>().TrackPoint(Vector2.right * float.MaxValue);
        // Scripted wait
        yield return new WaitForSeconds(2.5f);
        barkeepDialogue.SpeakMessage("Oh.[w:0.3] Right.[w:0.4] Queue the flashback.");
        // WaitUntil checks the lambda each frame, so it has the same effect as the polling loops
        // above.
        yield return new WaitUntil(() => { return !barkeepDialogue.isSpeaking; });

        FlashbackManager.instance.StartFlashback(Character.Type.Sorceress, false);
    }

    private IEnumerator DemoPart3() {
        EnableForDemoProgress();
        // Starts at x 4.5, just past the 3.75 where part two blocked movement.
        barkeep.transform.position = new Vector2(4.5f, barkeep.transform.position.y);
        this.DemoCommon();
        yield return new WaitForEndOfFrame();
        TavernCameraController.instance.SetZoom(2.5f, float.MaxValue);
        // "Same deal, this plays the moment the sorceress flashback is finished."
        yield return new WaitForSeconds(1.5f);
        BarkeepDialogue barkeepDialogue = barkeep.GetComponent<BarkeepDialogue>();
        barkeepDialogue.SetFacingFront(true);
        barkeepDialogue.SpeakMessage("Sorry to interrupt,[w:0.3] but it seems that everyone is here.");
        yield return new WaitUntil(() => { return !barkeepDialogue.isSpeaking; });
        yield return new WaitForSeconds(0.5f);
        barkeepDialogue.SpeakMessage("Quick.[w:0.3] It's almost time.");
        yield return new WaitUntil(() => { return !barkeepDialogue.isSpeaking; });

        barkeep.GetComponentInChildren<HeadRotator>().TrackPoint(Vector2.left * float.MaxValue);
        barkeepDialogue.SetFacingFront(false);
        barkeep.GetComponent<CharacterMovement>().leftMovementBlocked = barkeep.GetComponent<CharacterMovement>().rightMovementBlocked = false;
        // Let the player walk over during the next few lines of Barkeep.
        yield return new WaitUntil(() => { return barkeep.transform.position.x < 4.25f; });
        // Barkeep: "That's Bryce.[w:0.3] The Fighter."
        barkeepDialogue.SpeakMessage("That's [c:G]Bryce.[c:B][w:0.3] The Fighter.");
        yield return new WaitUntil(() => { return !barkeepDialogue.isSpeaking; });
        // Barkeep: "Lazarus.[w:0.3] Spacemarine."
        yield return new WaitForSeconds(0.5f);
        // Each introduction waits for the previous line to finish, then half a second, then for
        // the barkeep to pass the next x threshold to the left. The thresholds run 4.25, 3, 1.5
        // and finally -2.
        yield return new WaitUntil(() => { return barkeep.transform.position.x < 3f; });
        barkeepDialogue.SpeakMessage("[c:G]Lazarus Bleeze.[c:B][w:0.3] Spacemarine.");
        yield return new WaitUntil(() => { return !barkeepDialogue.isSpeaking; });
        // Barkeep: "His friend Rust.[w:0.3] Apocalypse survivor."
        yield return new WaitForSeconds(0.5f);
        yield return new WaitUntil(() => { return barkeep.transform.position.x < 1.5f; });
        barkeepDialogue.SpeakMessage("[c:G]Rust McClain.[c:B][w:0.3] Apocalypse Survivor.");
        yield return new WaitUntil(() => { return !barkeepDialogue.isSpeaking; });
        // Barkeep: "And that guy[w:0.75] I'm not sure he has a name..."
        yield return new WaitForSeconds(0.5f);

        yield return new WaitUntil(() => { return barkeep.transform.position.x < -2; });

        barkeep.GetComponent<CharacterMovement>().leftMovementBlocked = barkeep.GetComponent<CharacterMovement>().rightMovementBlocked = true;
        // Besides blocking movement, the walking flag is cleared directly on the child Animator
        // for the last two lines.
        barkeep.GetComponentInChildren<Animator>().SetBool("walking", false);

        barkeepDialogue.SpeakMessage("[e:Quiet]That guy[w:0.75] I'm not sure he has a name...");
        yield return new WaitUntil(() => { return !barkeepDialogue.isSpeaking; });
        yield return new WaitForSeconds(0.5f);
        barkeepDialogue.SetFacingFront(true);
        barkeepDialogue.SpeakMessage("Wanna see?[w:0.3] Sure.[w:0.3] But let's be hasty.");
        yield return new WaitUntil(() => { return !barkeepDialogue.isSpeaking; });
        yield return new WaitForSeconds(0.5f);

        // Ends the part with the survivor flashback; the counter is already 3, so the next start
        // runs part four.
        FlashbackManager.instance.StartFlashback(Character.Type.Survivor, false);
    }

    private IEnumerator DemoPart4() {
        EnableForDemoProgress();
        // Starts at x -2.75, past the -2 threshold where part three stopped him.
        barkeep.transform.position = new Vector2(-2.75f, barkeep.transform.position.y);
        this.DemoCommon();
        yield return new WaitForEndOfFrame();
        TavernCameraController.instance.SetZoom(2.5f, float.MaxValue);
        // A longer 3.5 second pause comes before the first line here.
        yield return new WaitForSeconds(3.5f);
        BarkeepDialogue barkeepDialogue = barkeep.GetComponent<BarkeepDialogue>();
        // Barkeep: "I think that's everything..."
        barkeepDialogue.SpeakMessage("I think that's everything...");
        yield return new WaitUntil(() => { return !barkeepDialogue.isSpeaking; });
        // Barkeep: "[He eyes his phone dubiously.] I [w:0.3][t:0.13]feel like I'm forgetting something..."
        yield return new WaitForSeconds(5f);
        barkeepDialogue.SpeakMessage("[e:Quiet]I [w:0.3][t:0.13]feel like I'm forgetting something...");
        yield return new WaitUntil(() => { return !barkeepDialogue.isSpeaking; });
        // "[He pulls out his phone to check the time.]  Oh.[w:0.3]  Right.[w:0.3]"  
        yield return new WaitForSeconds(1);
        // Turning on the phone's Animator and AudioSource components lets them run from this point
        // in the sequence.
        phoneAnim.enabled = true;
        phoneAudio.enabled = true;
        yield return new WaitForSeconds(1.5f);
        barkeepDialogue.SpeakMessage("Oh.[w:0.3] Right.[w:0.3]");
        yield return new WaitUntil(() => { return !barkeepDialogue.isSpeaking; });
        yield return new WaitForSeconds(2);
        barkeepDialogue.SetFacingFront(true);
        // "Cue end-of-party kill sequence, music fades to silence, things pause.
        TavernCameraController.instance.SetZoom(1.25f, 15);
        // "Music stops"
        gramophone.TogglePaused(false);
        // Each chatter is interrupted and then its component disabled, leaving the room quiet for
        // the closing line.
        chatter1.InterruptChatter();
        chatter1.enabled = false;
        chatter2.InterruptChatter();
        chatter2.enabled = false;
        yield return new WaitForSeconds(0.5f);

        barkeepDialogue.SpeakMessage("There's going to be a murder.[w:1]");

        yield return new WaitUntil(() => { return !barkeepDialogue.isSpeaking; });

        // Loads the end scene once the last line finishes; with the counter at 4, a later start of
        // this component runs no part.
        SceneLoader.Load("end_demo_SXSW");
    }
}
