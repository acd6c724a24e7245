/*
 * Scripts the second flashback scene through the SceneSequencer hooks. Before combat it runs a
 * raider-door dialogue, when combat begins it unlocks a cheat, and after combat it plays a long
 * cutscene that ends by loading another scene. During combat, OnCombatUpdate can start two
 * one-shot coroutines: one unlocks and presses the MineFoot cheat after two past turns, and the
 * other pauses units for a short exchange once any grid space holds a mine. Two bool fields stop
 * each of these from starting again. Speaker lists are rebuilt from ids inside each sequence and
 * then indexed by position, so the order of speakerIds matters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
public class Scene2Sequencer : SceneSequencer
{
    protected override void Start()
    {
        base.Start();

        // Hide mine cheat
        CheatsHandler.instance.SetCheatButtonShown(CheatType.MineFoot, false);
        // Start hides the MineFoot button, and UnlockMinesSequence shows it again later.
        CheatsHandler.instance.SetSecondRowCheatsShown(false);
        CheatsHandler.instance.ShowMissingCheatsText();
    }

    protected override void OnCombatUpdate()
    {
        // Checks for exactly two past turns. The flag is set before the coroutine starts, so later
        // calls during combat skip this branch even while the turn count stays at two.
        if (didUnlockMines == false
            && TurnTracker.instance.PastTurns.Count == 2)
        {
            didUnlockMines = true;
            StartCoroutine(UnlockMinesSequence());
        }

        // StartCoroutine runs MinesSequence up to its first yield right away. When a unit is
        // active, the flag is therefore already set when this call returns. When no unit is
        // active, the coroutine exits without setting it, and this check tries again on a later
        // call.
        if (MinesExist() && didMinesSequence == false)
        {
            StartCoroutine(MinesSequence());
        }
    }

    private bool MinesExist()
    {
        // True when at least one space in the grid has a mine, and false for an empty grid.
        return GridManager.instance.AllSpaces.Exists(x => x.HasMine);
    }

    private IEnumerator UnlockMinesSequence()
    {
        // Waits one second, shows the unlock banner, then waits until NewCheatUIActive clears
        // before touching the interface.
        yield return new WaitForSeconds(1f);
        CheatsHandler.instance.ShowNewCheatUnlocked(CheatType.MineFoot);

        // Wait until new cheat text is hidden
        yield return new WaitWhile(() => CheatsHandler.instance.NewCheatUIActive);

        // Open interface and press the newly unlocked cheat being
        CheatsHandler.instance.ShowInterface(false);
        // Shows the MineFoot button that Start hid, then opens the interface. Half a second later
        // the button is fetched and passed to OnCheatButtonPressed, so the cheat is pressed
        // without player input.
        CheatsHandler.instance.SetCheatButtonShown(CheatType.MineFoot, true);
        CheatsHandler.instance.OpenInterface();
        yield return new WaitForSeconds(0.5f);
        CheatButton button = CheatsHandler.instance.GetCheatButton(CheatType.MineFoot);
        CheatsHandler.instance.OnCheatButtonPressed(button);
    }

    private IEnumerator MinesSequence()
    {
        // Exits before setting didMinesSequence, which leaves OnCombatUpdate free to start this
        // sequence again.
        if (UnitManager.instance.activeUnit == null) yield break;

        didMinesSequence = true;

        // Waits until the active unit is either waiting on an attack or has completed its orders.
        // The pause on the next line holds units still through the dialogue until it is cleared at
        // the end.
        yield return new WaitUntil(() => UnitManager.instance.activeUnit != null &&
            (UnitManager.instance.activeUnit.WaitingOnAttack || UnitManager.instance.activeUnit.CompletedOrders));

        UnitManager.instance.Paused = true;
        // Relies on speakers[0] and speakers[1] below, so speakerIds needs at least two entries.
        speakers = GetSpeakersFromIds(speakerIds);

        // Rocky: Uh, pops? * What are those?
        SurvivorCameraController.instance.FocusTarget(speakers[1].transform.position + Vector3.up);
        speakers[1].SpeakMessage("Uh,[w:0.3] pops?[w:0.5] [e:Quiet]What are those?");
        yield return new WaitUntil(() => speakers[1].isSpeaking == false);
        yield return new WaitForSeconds(0.5f);

        // Survivor: Not sure how they got here but... * them're mines. * Safe for us, deadly for them.
        SurvivorCameraController.instance.FocusTarget(speakers[0].transform.position + Vector3.up);
        speakers[0].SpeakMessage("[e:Quiet]Not sure how they [p]got here but...[w:0.4] them're mines.[w:0.5] [e:Calm]Safe for us,[w:0.3] deadly for them.[w:0.5]");
        yield return new WaitUntil(() => speakers[0].isSpeaking == false);

        SurvivorCameraController.instance.ClearTarget();
        UnitManager.instance.Paused = false;
    }

    protected override IEnumerator PreCombatSequence()
    {
        // raiderDoorSpeakers is the id-based list with cacheMaster appended last. Events 1 and 3
        // use this list and events 2 and 4 use speakers. The camera switches between RAIDER_POS
        // and ORIGIN_POS to match, and each event finishes before the next one starts.
        this.raiderDoorSpeakers = base.GetSpeakersFromIds(this.raiderDoorSpeakerIds);
        this.raiderDoorSpeakers.Add(this.cacheMaster);

        this.speakers = base.GetSpeakersFromIds(this.speakerIds);

        CheatsHandler.instance.SetCheatActive(CheatType.ExcessiveGore); //Gore gun!

        this.camera.MoveTo(RAIDER_POS);
        DialogueHandler.instance.RunEventById("FlashbackRaiderDoor1", this.raiderDoorSpeakers);
        yield return new WaitUntil(() => DialogueHandler.instance.interactionOccurring == false);

        yield return new WaitForSeconds(0.5f);
        
        this.camera.MoveTo(ORIGIN_POS);
        DialogueHandler.instance.RunEventById("FlashbackRaiderDoor2", this.speakers);
        yield return new WaitUntil(() => DialogueHandler.instance.interactionOccurring == false);

        this.camera.MoveTo(RAIDER_POS);
        DialogueHandler.instance.RunEventById("FlashbackRaiderDoor3", this.raiderDoorSpeakers);
        yield return new WaitUntil(() => DialogueHandler.instance.interactionOccurring == false);

        this.camera.MoveTo(ORIGIN_POS);


        DialogueHandler.instance.RunEventById("FlashbackRaiderDoor4", this.speakers);
        yield return new WaitUntil(() => DialogueHandler.instance.interactionOccurring == false);

        // End sequence
        yield break;
    }

    protected override IEnumerator CombatBeginsSequence()
    {
        // Unlocks InfiniteSpeed when combat begins: it waits for the banner to hide, opens the
        // interface, and presses the button after half a second.
        CheatsHandler.instance.ShowNewCheatUnlocked(CheatType.InfiniteSpeed);

        // Wait until new cheat text is hidden
        yield return new WaitWhile(() => CheatsHandler.instance.NewCheatUIActive);

        // Open interface and press the newly unlocked cheat being
        CheatsHandler.instance.ShowInterface(false);
        CheatsHandler.instance.OpenInterface();
        yield return new WaitForSeconds(0.5f);
        CheatButton button = CheatsHandler.instance.GetCheatButton(CheatType.InfiniteSpeed);
        CheatsHandler.instance.OnCheatButtonPressed(button);
    }

    protected override IEnumerator PostCombatSequence()
    {
        // cacheMaster is appended last here, and before event 6 it is swapped for butler.
        this.speakers = base.GetSpeakersFromIds(this.speakerIds);
        this.speakers.Add(cacheMaster);



        // Hide the interface after combat
        CheatsHandler.instance.HideInterface();

        // Play music
        AudioController.Instance.SetLoop("wasteland");
        AudioController.Instance.FadeInLoop(1f, 1f);

        yield return new WaitForSeconds(0.5f);
        this.camera.ClearTarget();
        this.camera.MoveTo(RAIDER_POS);
        this.camera.MoveSpeed = 1f;
        yield return new WaitForSeconds(1.5f);

        // Both MoveThenFace coroutines run alongside this one, so fixed waits space the moves
        // instead of waiting for each character to arrive.
        StartCoroutine(this.MoveThenFace("Survivor", new Vector2(3f, 2.9f), Facing.Right));
        yield return new WaitForSeconds(0.5f);

        StartCoroutine(this.MoveThenFace("Rocky", new Vector2(0f, 3.29f), Facing.Right));
        yield return new WaitForSeconds(2.5f);
        this.camera.MoveTo(RAIDER_POS);
        yield return new WaitForSeconds(2f);

        DialogueHandler.instance.RunEventById("FlashbackRaiderDoor5", speakers);
        yield return new WaitUntil(() => DialogueHandler.instance.interactionOccurring == false);

        yield return new WaitForSeconds(2.5f);

        //trigger the darkness
        this.environmentFadeAnim.Play();
        // Turns on the back camera and the newsRip object while the environment fade animation
        // plays.
        this.backCamera.gameObject.SetActive(true);
        this.newsRip.SetActive(true);


        yield return new WaitForSeconds(2.25f);

        speakers[0].SpeakMessage("[e:Possessed]Guh-[w:1] [e:Quiet]What?");
        yield return new WaitForSeconds(4.5f);

        AudioController.Instance.FadeOutLoop(0.35f);

        // Sets a slower move speed (0.5) for this camera pan than the 1 used earlier.
        this.camera.MoveTo(new Vector2(4.5f, 7f));
        this.camera.MoveSpeed = 0.5f;


        yield return new WaitForSeconds(8f);

        // Swaps cacheMaster for butler so that FlashbackRaiderDoor6 gets the butler in the last
        // slot.
        this.speakers.Remove(this.cacheMaster);
        this.speakers.Add(this.butler);

        DialogueHandler.instance.RunEventById("FlashbackRaiderDoor6", this.speakers);
        yield return new WaitUntil(() => DialogueHandler.instance.interactionOccurring == false);

        yield return new WaitForSeconds(0.5f);

        // ButlerWalkOff loops with no exit, so the butler keeps walking until the scene changes.
        StartCoroutine(this.ButlerWalkOff());

        // The Part1Complete progress flag is added before the fade and the scene change.
        GameData.SurvivorData.progressFlags.Add("Part1Complete");

        yield return new WaitForSeconds(2.5f);
        SurvivorCameraController.instance.Effects.FadeOut(Color.white, 0.01f);
        yield return new WaitForSeconds(6.5f);
        // Requests the new scene, then holds this coroutine open for 100 seconds instead of
        // returning.
        FlashbackManager.instance.NewSceneFromFlashback("flashback_survivor_map");
        yield return new WaitForSeconds(100f);
    }

    private IEnumerator ButlerWalkOff()
    {
        // Negates the X scale to mirror the butler before walking.
        this.butler.transform.localScale = new Vector2(this.butler.transform.localScale.x * -1, this.butler.transform.localScale.y);
        yield return new WaitForSeconds(0.15f);
        this.butler.GetComponentInChildren<Animator>().SetBool("walking", true);

        while (true)
        {
            // Moves along (1, 0.7) scaled by 0.75 per second, which is 0.75 units in x and 0.525
            // in y for each second of frames.
            this.butler.transform.position = (Vector2)this.butler.transform.position + new Vector2(1f, 0.7f) * Time.deltaTime * 0.75f;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Camera target for the survivor side; RAIDER_POS is the raider-door side.
    /// </summary>
    private readonly Vector2 ORIGIN_POS = new Vector2(-4.86f, -3.04f);

    private readonly Vector2 RAIDER_POS = new Vector2(2.72f, 4.25f);

    [Header("Scene 2")]
    [SerializeField]
    private List<string> raiderDoorSpeakerIds;

    [SerializeField]
    private DialogueSpeaker cacheMaster;

    [SerializeField]
    private DialogueSpeaker butler;

    [SerializeField]
    private Animation environmentFadeAnim;

    [Header("News Rip")]
    [SerializeField]
    private Camera backCamera;

    [SerializeField]
    private GameObject newsRip;

    /// <summary>
    /// Built in PreCombatSequence from raiderDoorSpeakerIds plus cacheMaster.
    /// </summary>
    private List<DialogueSpeaker> raiderDoorSpeakers;
    /// <summary>
    /// Guards UnlockMinesSequence so it starts only once.
    /// </summary>
    private bool didUnlockMines;
    /// <summary>
    /// Set inside MinesSequence once an active unit exists.
    /// </summary>
    private bool didMinesSequence;
}
}
