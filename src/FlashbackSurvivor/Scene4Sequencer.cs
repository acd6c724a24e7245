/*
 * Scripts the fourth flashback scene. In Start, the rad rats are tagged DronePossessed, and in the
 * intro they walk in and have mind-control drones attached. When combat begins, ChainShot is
 * unlocked. After combat, a drone is sent to the first team unit. PostCombatSequence then waits
 * indefinitely, so the scene moves on through the drone callback: OnDroneAttach starts
 * DroneAttachSequence, which plays a distortion effect, scrolls the mod window, adds a progress
 * flag and completes the async scene load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
public class Scene4Sequencer : SceneSequencer
{
	protected override void Start()
	{
		base.Start();

        // Calls the base helper before the rats are tagged.
        ReplaceGoreCheat();

		foreach (EnemyUnit enemyUnit in this.radRats)
		{
			// Initialize enemies with DronePossessed for text descriptions
			enemyUnit.stats.AddStatusEffect(StatusEffect.DronePossessed);
		}
	}

	private MindControlDrone MindControl(Unit unit)
	{
		// Spawns a drone that hovers and then attaches to the SpriteRenderer on the unit's
		// CharacterFace child. The drone is returned so the caller can register a callback.
		MindControlDrone drone = MindControlDrone.SpawnDrone();
		drone.HoverThenAttachToHead(unit.GetComponentInChildren<CharacterFace>().GetComponent<SpriteRenderer>());
		return drone;
	}

	protected override IEnumerator PreCombatSequence()
	{
		if (S6Debug.SkipKeyHeld())
		{
			yield break;
		}

        #region Animation
        this.camera.MoveTo(ALIENS_POS);

		AudioController.Instance.PlaySound("Rats_Group_Sniffing");
		// Each of the first three rats steps by (1.1, 0.75) in each of two passes, ending (2.2,
		// 1.5) from where it started. radRats needs at least three entries.
		for (int i = 0; i < 3; i++)
		{
			EnemyUnit rat = this.radRats[i];
			MoveCharacterTo(rat, (Vector2)rat.transform.position + new Vector2(1.1f, 0.75f));
			yield return new WaitForSeconds(0.5f);
		}

		yield return new WaitForSeconds(1f);

		for (int i = 0; i < 3; i++)
		{
			EnemyUnit rat = this.radRats[i];
			MoveCharacterTo(rat, (Vector2)rat.transform.position + new Vector2(1.1f, 0.75f));
			yield return new WaitForSeconds(0.5f);
		}
		#endregion

		this.speakers = base.GetSpeakersFromIds(this.speakerIds);
		this.camera.MoveTo(ORIGIN_POS);
		yield return new WaitForSeconds(0.5f);

		DialogueHandler.instance.RunEventById("FlashbackGhosttown1", this.speakers);
		yield return new WaitUntil(() => DialogueHandler.instance.interactionOccurring == false);

		this.camera.MoveTo(ALIENS_POS);
		yield return new WaitForSeconds(0.5f);

		this.droneCaller.SetTrigger("calldrone");
		yield return new WaitForSeconds(1.5f);

		AudioController.Instance.PlaySound("Alien_MindControlDevice");
		// Every rat in the list gets a drone, not only the three that walked in.
		for (int i = 0; i < radRats.Count; i++)
		{
			EnemyUnit rat = radRats[i];
			MindControl(rat);
		}

		yield return new WaitForSeconds(4.2f);
		// After 4.2 seconds, every rat is turned to face left.
		foreach (var flippedRat in radRats)
        {
			flippedRat.anim.SetFacing(Facing.Left);
        }

		yield return new WaitForSeconds(1.5f);

		this.camera.MoveTo(ORIGIN_POS);
		yield return new WaitForSeconds(1f);
        speakers[0].SpeakMessage("[w:0.6]Dang.");
		yield return new WaitUntil(() => speakers[0].isSpeaking == false);

		foreach (EnemyUnit rat in radRats)
		{
			// Snaps each rat onto its nearest grid space before combat, because the walk-in moves
			// used free positions.
			rat.PlaceOnClosestSpace();
		}
		yield return new WaitForSeconds(1f);
	}

	protected override IEnumerator CombatBeginsSequence()
	{
		CheatsHandler.instance.ShowNewCheatUnlocked(CheatType.ChainShot);

        // Wait until new cheat text is hidden
        yield return new WaitWhile(() => CheatsHandler.instance.NewCheatUIActive);

        // Open interface and press the newly unlocked cheat being
        CheatsHandler.instance.ShowInterface(false);
        CheatsHandler.instance.OpenInterface();
        yield return new WaitForSeconds(0.5f);

        CheatButton chainShotButton = CheatsHandler.instance.GetCheatButton(CheatType.ChainShot);
        CheatsHandler.instance.OnCheatButtonPressed(chainShotButton);

        // Starts the line without waiting for it, so the coroutine returns and combat continues
        // while it plays.
        this.speakers = base.GetSpeakersFromIds(this.speakerIds);
			yield return new WaitForSeconds(2f);

        this.speakers[0].SpeakMessage("Don't linger in that gas, Rocky.[w:0.5] Reckon it'll melt even a toughguy like you!");
		yield break;
	}

    protected override IEnumerator PostCombatSequence()
    {
        //Just Rocky and the survivor
        this.speakers = base.GetSpeakersFromIds(speakerIds);

        // Hide the interface after combat
        CheatsHandler.instance.HideInterface();

        // Start game music
        AudioController.Instance.SetLoop("wasteland");
        AudioController.Instance.FadeInLoop(1f, 1f);

        yield return new WaitForSeconds(1.5f);
        // Frames speakers[1] 1.5 units up; speakers[0] gets framed 3 units up later.
        SurvivorCameraController.instance.MoveTo((Vector2)speakers[1].transform.position + Vector2.up * 1.5f);

        // Pops?  I think we missed one?

        speakers[1].SpeakMessage("Pops?[w:1] I think we[w:0.4] missed one?");
        yield return new WaitUntil(() => speakers[1].isSpeaking == false);
        yield return new WaitForSeconds(0.5f);

        SurvivorCameraController.instance.MoveTo(Vector2.one * 5f);
        yield return new WaitForSeconds(.75f);

        AudioController.Instance.PlaySound("Wallhit_Bureau 3");
        // Plays the mindController animation, then fires its child Animator's calldrone trigger
        // 0.75 seconds later.
        mindController.GetComponent<Animation>().Play();
        yield return new WaitForSeconds(.75f);
        mindController.GetComponentInChildren<Animator>().SetTrigger("calldrone");
        yield return new WaitForSeconds(1f);

        SurvivorCameraController.instance.MoveTo((Vector2)speakers[0].transform.position + Vector2.up * 3f);

        // Runs alongside the rest of this sequence; 1.5 seconds later it sends a drone to team[0].
        StartCoroutine(DoActivateMindControl());

        yield return new WaitForSeconds(1.25f);
        AudioController.Instance.PlaySound("Alien_MindControlDevice");

        yield return new WaitForSeconds(2f);
        speakers[0].SpeakMessage("[e:Possessed]What the-[w:0.3] What's[w:0.5] happening?");

        // Waits for float.MaxValue seconds, so the coroutine does not return and the drone
        // callback drives what happens next.
        yield return new WaitForSeconds(float.MaxValue);
    }

    private IEnumerator DoActivateMindControl()
    {
        yield return new WaitForSeconds(1.5f);
        var drone = MindControl(UnitManager.instance.team[0]);
        // Registers OnDroneAttach as the drone's callback; it starts DroneAttachSequence.
        drone.SetCallback(OnDroneAttach);
    }

    private void OnDroneAttach()
    {
        StartCoroutine(DroneAttachSequence());       
    }

    private IEnumerator DroneAttachSequence()
    {
        this.speakers = base.GetSpeakersFromIds(this.speakerIds);
        // Cuts off speakers[0]'s line that was started near the end of PostCombatSequence.
        speakers[0].Interrupt(false);

        camera.GetComponent<Animation>().Play("distortiontransition_1");
        AudioController.Instance.PlaySound("negate");
        AudioController.Instance.PlaySound("tvglitch");
        // Sets loop volume to zero under the glitch sounds.
        AudioController.Instance.SetLoopVolume(0f, true);

        yield return new WaitForSeconds(1f);

        AudioController.Instance.PlaySound("Load_Mod");
        this.modWindow.gameObject.SetActive(true);

        // Localizes the two progress labels once, and each list entry then appends a percentage to
        // one of them.
        string localizedUnpackingAssets = Localization.LocalizeText("Unpacking assets", false);
        string localizedUnloading = Localization.LocalizeText("UNLOADING", false);

        // Label lines are built from the localized strings, while the other entries are passed to
        // the mod window unchanged.
        this.modWindow.StartScroll(
            new List<string>
            {
                "unloading mode: 'the_crypton_invasion.mod'",
                localizedUnloading + " 0%",
                localizedUnloading + " 10%",
                localizedUnloading + " 30%",
                localizedUnloading + " 77%",
                localizedUnloading + " 80%",
                localizedUnloading + " 90%",
                localizedUnloading + " 100%",
                "Loading mod assets for 'BOSS_RUSH.mod'",
                localizedUnpackingAssets + " 0%",
                localizedUnpackingAssets + " 2%",
                "cipher.cipher?",
                localizedUnpackingAssets + " 5%",
                "dialog_dustbowldanny.txt",
                localizedUnpackingAssets + " 6%",
                "gunbot.model",
                "gunbot_moustache.model",
                localizedUnpackingAssets + " 12%",
                localizedUnpackingAssets + " 28%",
                localizedUnpackingAssets + " 29%",
                "gunbot.stats",
                "?? unexpected file: steambotwilly.head",
                localizedUnpackingAssets + " 31%",
                localizedUnpackingAssets + " 56%",
                localizedUnpackingAssets + " 61%",
                "dustbowl.scene",
                localizedUnpackingAssets + " 65%",
                localizedUnpackingAssets + " 66.6%",
                "dustbowl_danny.npc",
                localizedUnpackingAssets + " 85%",
                "danny.stats",
                localizedUnpackingAssets + " 88%",
                "new_map_nodes.patch",
                localizedUnpackingAssets + " 90%",
                localizedUnpackingAssets + " 100%"
            });
        yield return new WaitForSeconds(1.5f);

        // Adds the progress flag before completing the async load.
        GameData.SurvivorData.progressFlags.Add("flashback_survivor_4");

        SceneLoader.CompleteAsyncLoad();
    }

    /// <summary>
    /// Camera target for the survivor side; ALIENS_POS frames the rats.
    /// </summary>
    private readonly Vector2 ORIGIN_POS = new Vector2(-5.69f, -3.1f);

	private readonly Vector2 ALIENS_POS = new Vector2(1f, 3.4f);

	[SerializeField]
	private List<EnemyUnit> radRats;

	[SerializeField]
	private Animator droneCaller;

	[SerializeField]
	private AutoScrollText modWindow;

    [SerializeField]
    private GameObject mindController;

    private bool finalMindControlStarted;
}
}
