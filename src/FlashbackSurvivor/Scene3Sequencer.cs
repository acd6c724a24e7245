/*
 * Scripts the third flashback scene. Before combat, a dialogue plays and two raiders are shot,
 * then two cryptons are placed. When combat begins, a cheat is unlocked. Once the first enemy team
 * is destroyed, a second wave of four cryptons beams in, followed by a walk-off cutscene after
 * combat. CanEndBattle returns wave2Spawned, so the battle cannot end until the last wave-two
 * crypton has been spawned. spawningWave2 keeps SpawnWave2 from starting twice. Holding the debug
 * skip key jumps PreCombatSequence straight to its end state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
public class Scene3Sequencer : SceneSequencer
{
	protected override void Start()
	{
		base.Start();

        // Hide cheats that won't be used in the scene
        CheatsHandler.instance.SetCheatButtonShown(CheatType.InfiniteRange, false);
        CheatsHandler.instance.SetCheatButtonShown(CheatType.DuplicateScrap, false);
        // Hides the InfiniteRange button, and SpawnWave2 shows it again when that cheat unlocks.
        CheatsHandler.instance.SetCheatButtonShown(CheatType.ChainShot, false);
    }

	public override bool CanEndBattle()
	{
		// Stays false until SpawnWave2 finishes placing all four cryptons, so destroying the first
		// wave alone does not end the battle.
		return this.wave2Spawned;
	}

	private void SpawnCryptonOnSpace(GridSpace space)
	{
		// If the chosen space is occupied, the space one column to the left is used instead; for
		// example, an occupied grid[10, 0] becomes grid[9, 0].
		if (space.occupyingUnit != null)
		{
			space = GridManager.instance.grid[space.x - 1, space.y];
		}

		// One shared tractorBeam object is moved to each spawn point, opened, and depth-sorted.
		// CloseBeam fires two seconds later, which lines up with the two-second gap between
		// spawns.
		this.tractorBeam.SetActive(true);
		this.tractorBeam.transform.position = new Vector2(space.transform.position.x, space.transform.position.y);
		this.tractorBeam.GetComponent<Animator>().SetTrigger("open");
		this.tractorBeam.GetComponent<SurvivorBattleSortedObject>().Sort();

		// Spawns the unit by its id string, casts it to CryptonEnemy, adds it to the enemy team,
		// and places it on the chosen space.
		CryptonEnemy crypton = UnitManager.instance.SpawnUnit("crypton figter") as CryptonEnemy;
		UnitManager.instance.enemyTeam.Add(crypton);
		crypton.PlaceOnSpace(space);
		crypton.anim.GetComponent<Animator>().SetTrigger("tractor_beam");


		// The pitch rises by 0.1 per spawn, starting at 0.8, so the four wave-two teleports play
		// at about 0.8, 0.9, 1.0 and 1.1.
		AudioController.Instance.PlaySoundWithPitch("Alien_Teleport 1", teleportPitch, 1);
		teleportPitch += 0.1f;

		CustomCoroutine.WaitThenExecute(2f, CloseBeam, false);
		// Two seconds after landing, if the crypton's current space has a mine, its TryExplodeMine
		// coroutine runs on this sequencer.
		CustomCoroutine.WaitThenExecute(2f, () =>
		{
			if(crypton.currentSpace.HasMine)
			{
				StartCoroutine(crypton.TryExplodeMine(space));
            }
		}, false);
	}

	private void CloseBeam()
	{
		this.tractorBeam.GetComponent<Animator>().SetTrigger("close");
	}

	protected override IEnumerator PreCombatSequence()
    {
        // The skip path applies the same end state as the full sequence: both raiders take a
        // 12-point hit and both cryptons move to their starting spaces, with no dialogue.
        if(S6Debug.SkipKeyHeld())
        {
            this.raider1.TakeHit(null, 12, 0);
            this.raider2.TakeHit(null, 12, 0);


            this.crypton1.MoveTo(this.startingSpace1, true);
            this.crypton2.MoveTo(this.startingSpace2, true);
            yield break;
        }

		// Builds the list from the id speakers, then appends raider1's and raider2's
		// DialogueSpeaker for FlashbackRiver1.
		this.speakers = base.GetSpeakersFromIds(this.speakerIds);
		this.speakers.Add(this.raider1.GetComponentInChildren<DialogueSpeaker>());
		this.speakers.Add(this.raider2.GetComponentInChildren<DialogueSpeaker>());

		// To Gore Cheat
		CheatsHandler.instance.SetCheatActive(CheatType.ExcessiveGore);

		DialogueHandler.instance.RunEventById("FlashbackRiver1", this.speakers);
		yield return new WaitUntil(() => DialogueHandler.instance.interactionOccurring == false);

        AudioController.Instance.PlaySound("Alien_LaserShot");
        // The laser sound is played here by hand; the fire animation below uses the no-sound
        // trigger.
        this.raider1.TakeHit(null, 12, 0);
		yield return new WaitForSeconds(3f);

		camera.MoveTo(ALIENS_POS);

		yield return new WaitForSeconds(1.25f);

		// Plays the fire animation on the first enemy in the team list.
		UnitManager.instance.enemyTeam[0].anim.GetComponent<Animator>().SetTrigger("fireweapon_nosound");
		yield return new WaitForSeconds(0.25f);

		camera.MoveTo(ORIGIN_POS);

		this.raider2.GetComponentInChildren<CharacterAnimationController>().SetFacing(Facing.Right);
		DialogueSpeaker raider2Speaker = this.raider2.GetComponentInChildren<DialogueSpeaker>();
		raider2Speaker.SpeakMessage("[w:0.3]ALAINS!!!1[-]");
		yield return new WaitUntil(() => raider2Speaker.isSpeaking == false);

        AudioController.Instance.PlaySound("Alien_LaserShot");
        this.raider2.TakeHit(null, 12, 0);
		yield return new WaitForSeconds(0.25f);

        // Make sure crypton is spawned for text displays
        this.crypton1.MoveTo(this.startingSpace1, true);
        this.crypton2.MoveTo(this.startingSpace2, true);

        yield return new WaitForSeconds(1.5f);
	}

    protected override IEnumerator CombatBeginsSequence()
    {
		// Show Unlocked cheat
		CheatsHandler.instance.ShowNewCheatUnlocked(CheatType.InfiniteDamage);

		// Wait until new cheat text is hidden
		yield return new WaitWhile(() => CheatsHandler.instance.NewCheatUIActive);

		// Open interface and press the newly unlocked cheat being
		CheatsHandler.instance.ShowInterface(false);
		CheatsHandler.instance.OpenInterface();
        yield return new WaitForSeconds(0.5f);
        CheatButton damageButton = CheatsHandler.instance.GetCheatButton(CheatType.InfiniteDamage);
		CheatsHandler.instance.OnCheatButtonPressed(damageButton);
	}

	protected override void OnCombatUpdate()
	{
		// Fires the first time the whole enemy team is destroyed, and spawningWave2 blocks any
		// repeat.
		if (UnitManager.instance.EnemyTeamDestroyed && this.spawningWave2 == false)
		{
			this.spawningWave2 = true;
			
			StartCoroutine(SpawnWave2());
		}
	}

	private IEnumerator SpawnWave2() {
        this.speakers = base.GetSpeakersFromIds(this.speakerIds);

        // Forces the turn away from the player, then sets skipEnemyTurn and waitOnPlayerTurn and
        // clears PastTurns so turns stay on hold while the wave spawns. waitOnPlayerTurn is
        // released after the last spawn.
        if (UnitManager.instance.IsEnemyTurn==false) {
            UnitManager.instance.SkipPlayerTurn();
        }

       	UnitManager.instance.skipEnemyTurn = true;
       	UnitManager.instance.waitOnPlayerTurn = true;
        TurnTracker.instance.PastTurns.Clear();
        UnitManager.instance.ResetPlayerTeamColor();

        // Hides cheat ui
        CheatsHandler.instance.HideInterface();


        // Wait a sec for text to finish
        yield return new WaitForSeconds(3f);
        
        // Frames the camera two units above speakers[0] for the line that follows.
        this.camera.MoveTo((Vector2)speakers[0].transform.position + Vector2.up * 2f);
		speakers[0].SpeakMessage("I[w:0.3] [e:Quiet]don't think that was the last of 'em.");

		yield return new WaitUntil(() => speakers[0].isSpeaking == false);
		yield return new WaitForSeconds(1f);

		SurvivorCameraController.instance.MoveTo(ALIENS_POS + Vector2.right); // I don't know why we need to move right, but it works.
		// Turns off camera controls until the spawns are done, and turns them back on after
		// wave2Spawned is set.
		SurvivorCameraController.instance.controlsActive = false; // Don't let player see battlefield yet.

		// Start battle music
		AudioController.Instance.CrossFadeLoop("survivor_aliensmod", 1f, 5f, 1f, 0f);

		// Crypton 1
		SpawnCryptonOnSpace(GridManager.instance.grid[10, 0]);

		yield return new WaitForSeconds(2f);

		// Crypton 2
		SpawnCryptonOnSpace(GridManager.instance.grid[9, 1]);

		yield return new WaitForSeconds(2f);

		// Crypton 3
		SpawnCryptonOnSpace(GridManager.instance.grid[10, 5]);

		yield return new WaitForSeconds(2f);

		// Crypton 4
		SpawnCryptonOnSpace(GridManager.instance.grid[9, 4]);

		yield return new WaitForSeconds(2f);
        // From here on CanEndBattle returns true.
        wave2Spawned = true;


        //Skip Survivor's Turn
        UnitManager.instance.waitOnPlayerTurn = false;
        SurvivorCameraController.instance.controlsActive = true;

        // Wait a bit before showing unlocked cheat
        yield return new WaitForSeconds(1.5f);

        // Show Unlocked cheat
        CheatsHandler.instance.ShowNewCheatUnlocked(CheatType.InfiniteRange);

		// Wait until new cheat text is hidden
		yield return new WaitWhile(() => CheatsHandler.instance.NewCheatUIActive);

		// Open interface and press the newly unlocked cheat being
		CheatsHandler.instance.ShowInterface(false);
		CheatsHandler.instance.OpenInterface();

        // Make button visible
        CheatsHandler.instance.SetCheatButtonShown(CheatType.InfiniteRange, true);

        yield return new WaitForSeconds(0.5f);
		CheatButton rangeButton = CheatsHandler.instance.GetCheatButton(CheatType.InfiniteRange);
		CheatsHandler.instance.OnCheatButtonPressed(rangeButton);
	}

	protected override IEnumerator PostCombatSequence()
	{
		this.speakers = base.GetSpeakersFromIds(this.speakerIds);

		// Start game music
		AudioController.Instance.SetLoop("wasteland");
		AudioController.Instance.FadeInLoop(1f, 1f);

		yield return new WaitForSeconds(1f);

		this.camera.MoveTo((Vector2)speakers[0].transform.position + Vector2.up * 2f);
		// Move speed 5 is set after MoveTo has been called.
		this.camera.MoveSpeed = 5f;

		yield return new WaitForSeconds(1f);
		// Waits for the whole FlashbackRiver2 dialogue, with camera tracking, before the
		// characters move off.
		yield return base.StartCoroutine(this.StartDialogueAndTrackWithCamera("FlashbackRiver2"));

		yield return new WaitForSeconds(0.75f);
		// Sends Survivor and Rocky off screen 2.5 seconds apart.
		this.MoveOffScreen("Survivor");

		yield return new WaitForSeconds(2.5f);
		this.MoveOffScreen("Rocky");

		yield return new WaitForSeconds(1f);
    }

	/// <summary>
	/// Camera target for the survivor side; ALIENS_POS is used for the alien side.
	/// </summary>
	private readonly Vector2 ORIGIN_POS = new Vector2(-5.63f, -2.06f);

	private readonly Vector2 ALIENS_POS = new Vector2(1.37f, 2.59f);

	[Header("Scene 3")]
	[SerializeField]
	private EnemyUnit raider1;

	[SerializeField]
	private EnemyUnit raider2;

	[SerializeField]
	private EnemyUnit crypton1;

	[SerializeField]
	private EnemyUnit crypton2;

	[SerializeField]
	private GridSpace startingSpace1;

	[SerializeField]
	private GridSpace startingSpace2;

	[SerializeField]
	private GameObject tractorBeam;

	/// <summary>
	/// Set when SpawnWave2 starts, so OnCombatUpdate starts it only once.
	/// </summary>
	private bool spawningWave2;

	/// <summary>
	/// Set after all four wave-two spawns, and read by CanEndBattle.
	/// </summary>
	private bool wave2Spawned;
    /// <summary>
    /// The starting pitch for the first teleport sound, raised 0.1 after each spawn.
    /// </summary>
    private float teleportPitch = 0.8f;
}
}
