/*
 * Runs a turn-based battle from intro to rewards. Initialize stores the encounter, may attach a
 * special sequencer by type name, spawns the background and enemies, then starts the intro. The
 * intro brings units on, shows text and any dialogue, then hands off to BattleSequence. That loop
 * gives each living unit in allUnits a turn in list order, with sequencer hooks around turns, and
 * removes the dead after each round until one side is empty. A win runs RewardsSequence; either
 * result goes to EncounterManager when one exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackSorceress
{
	public class BattleManager : MonoBehaviour
	{
		public static BattleManager instance;

		[SerializeField] protected SecondaryPosition playerPos;
		[SerializeField] SecondaryPosition enemyPos, addsPos;

		[Header( "Debug" )]
		[SerializeField] EncounterData testEncounterData;
		[SerializeField] bool upgradeChandrelle;
		[SerializeField] bool addLazarus, upgradeLazarus, part5;

		/// <summary>
		/// Set in Initialize and null when the encounter names no special script, which is why
		/// every hook call below checks it first.
		/// </summary>
		SpecialBattleSequencer specialSequencer;
		EncounterData encounterData;
		/// <summary>
		/// Turn order for BattleSequence. It is rebuilt from active child BattleUnits on each spawn
		/// and shrunk by CleanupDeadUnits, and the filtered properties read from it.
		/// </summary>
		List<BattleUnit> allUnits = new List<BattleUnit>();

		[SerializeField] List<ItemData> addItems = new List<ItemData>();
		[SerializeField] List<EnchantmentData> addEnchantments = new List<EnchantmentData>();

		public bool PlayerTargetting
		{
			get
			{
				if ( currentUnit != null )
				{
					PlayerBattleUnit unit = CurrentPlayerUnit;
					if ( unit != null )
					{
						return unit.ChoosingTargets;
					}
				}
				return false;
			}
		}

		public PlayerBattleUnit CurrentPlayerUnit
		{
			get
			{
				if ( currentUnit != null && currentUnit is PlayerBattleUnit )
				{
					return currentUnit as PlayerBattleUnit;
				}
				return null;
			}
		}

		public List<BattleUnit> AllUnits
		{
			get
			{
				// Returns a fresh filtered list that leaves out units that are dead but not yet
				// cleaned up, or deactivated; callers cannot change allUnits through it.
				return allUnits.FindAll( x => !x.info.Dead && x.gameObject.activeInHierarchy );
			}
		}

		public List<BattleUnit> EnemyUnits
		{
			get
			{
				// The side is decided by the component on the unit's own object, so a unit with
				// neither component appears in AllUnits but in neither side list.
				return new List<BattleUnit>( allUnits.FindAll( x => !x.info.Dead && x.gameObject.activeInHierarchy && x.GetComponent<EnemyBattleUnit>() ) );
			}
		}

		public List<BattleUnit> PlayerUnits
		{
			get
			{
				return new List<BattleUnit>( allUnits.FindAll( x => !x.info.Dead && x.gameObject.activeInHierarchy && x.GetComponent<PlayerBattleUnit>() ) );
			}
		}

		public bool ShowTwitchMessages
		{
			get
			{
				return encounterData.showTwitchMessages;
			}
		}

		void Awake()
		{
			instance = this;

			// Searching inactive children as well means disabled party units are switched on
			// before spawning collects the active units.
			PlayerBattleUnit[] possibleUnits = transform.GetComponentsInChildren<PlayerBattleUnit>( true );
			foreach ( var unit in possibleUnits )
			{
				unit.gameObject.SetActive( true );
			}
		}

		/// <summary>
		/// A subclass may supply another camera; when this is null the intro skips its white flash.
		/// </summary>
		protected virtual CameraController CamController { get { return BattleCameraController.instance; } }

		public void Initialize( EncounterData data )
		{
			encounterData = data;
			if ( !string.IsNullOrEmpty( data.specialBattleScriptId ) )
			{
				// The id must be a class name in this namespace, and the component is added before
				// the GetComponent below so the sequencer is found.
				System.Type type = System.Type.GetType( "FlashbackSorceress." + data.specialBattleScriptId );
				gameObject.AddComponent( type );
			}
			specialSequencer = GetComponent<SpecialBattleSequencer>();

			SpawnBackground( data );
			SpawnEnemyUnits( data.enemyUnits );

			StartCoroutine( StartBattleSequence() );
		}

		protected virtual void SpawnBackground( EncounterData data )
		{
			string backgroundName = "Grassland";
			// With no background id the Grassland prefab is used; a name with no prefab at that
			// path spawns nothing.
			if ( !string.IsNullOrEmpty( data.backgroundId ) )
			{
				backgroundName = data.backgroundId;
			}
			GameObject background = Resources.Load<GameObject>( "Prefabs/FlashbackSorceress/Battle/Backgrounds/" + backgroundName );
			if ( background != null )
			{
				Instantiate( background );
			}
		}

		public void SpawnEnemyUnits( List<EncounterData.EnemySpawn> enemies, bool spawnAdds = false )
		{
			foreach ( var en in enemies )
			{
				var unit = Instantiate( en.prefab );
				unit.name = unit.name.Replace( "(Clone)", string.Empty );
				unit.transform.SetParent( spawnAdds ? addsPos.transform : enemyPos.transform );
				unit.transform.localPosition = en.localPosition;

				RecursiveSortingOrder order = unit.GetComponentInChildren<RecursiveSortingOrder>();
				if ( order != null && en.sortOrderAdjust != 0 )
				{
					order.SetSortingOrder( en.sortOrderAdjust, string.Empty );
				}
			}

			// Assigning a new list, rather than editing the old one, leaves a foreach already
			// running in BattleSequence on the old list, so new units join from the next round in
			// hierarchy order.
			allUnits = new List<BattleUnit>( GetComponentsInChildren<BattleUnit>() );

			if ( spawnAdds )
			{
				// Adds are first put at their secondary position, then sent back to the original,
				// the same pairing the intro uses for its arrivals.
				addsPos.GoToSecondaryPosition( true );
				addsPos.GoToOriginalPosition( false );
			}
		}

		public void OnUnitDead( BattleUnit unit )
		{
			if ( specialSequencer != null )
			{
				specialSequencer.OnUnitDead( unit );
			}

			if ( ShowTwitchMessages )
			{
				// Friendly deaths always queue a chat reaction after half a second; enemy deaths
				// do so one time in three, since Range(0, 3) yields 0, 1 or 2.
				if ( unit.IsFriendly )
				{
					CustomCoroutine.WaitThenExecute( 0.5f, TwitchChatDisplayer.instance.ShowPlayerDead );
				}
				else if ( Random.Range( 0, 3 ) == 0 )
				{
					CustomCoroutine.WaitThenExecute( 0.5f, TwitchChatDisplayer.instance.ShowDeath );
				}
			}
		}

		/// <summary>
		/// True until the first BattleSequence ends. In later intros the player side is not moved,
		/// and the loop volume is restored and the start sound played instead.
		/// </summary>
		bool firstEncounter = true;

		IEnumerator StartBattleSequence()
		{
			//Set up the positions for the sequence
			if ( firstEncounter )
			{
				playerPos.GoToSecondaryPosition( true );
			}
			enemyPos.GoToSecondaryPosition( true );

			if ( !firstEncounter )
			{
				AudioController.Instance.SetLoopVolume( 1f, false );
			}

			//Wait a little bit
			yield return new WaitForSeconds( 0.6f );

			//Move them onto the field
			if ( firstEncounter )
			{
				playerPos.GoToOriginalPosition( false );
			}
			enemyPos.GoToOriginalPosition( false );

			yield return new WaitForSeconds( 0.35f );

			if ( CamController != null )
			{
				CamController.Effects.FadeOut( Color.white, 8f );
				yield return new WaitForSeconds( 0.1f );
				CamController.Effects.FadeIn( Color.white, 3f, false );
			}

			if ( firstEncounter )
			{
				playerPos.GoToOriginalPosition( true );
			}
			else
			{
				AudioController.Instance.PlaySound( "battle_start" );
			}
			enemyPos.GoToOriginalPosition( true );

			yield return new WaitForSeconds( 0.5f );

			//Display some text
			battleTextDisplayer.ShowMessage( "[t:0.02]" + encounterData.introText + "[w:0.4]", false );
			// Polls each frame until the text box clears its displaying flag; the intro text can't
			// be skipped because allowSkipping is false.
			while ( battleTextDisplayer.displaying )
			{
				yield return new WaitForEndOfFrame();
			}

			//If theres dialogue, show that first
			if ( !string.IsNullOrEmpty( encounterData.dialogueId ) )
			{
				if ( specialSequencer != null )
				{
					specialSequencer.OnIntroDialogue();
				}
				yield return StartCoroutine( StartBattleDialogue( encounterData.dialogueId ) );
			}

			//Start the battle
			StartCoroutine( BattleSequence() );
		}

		public IEnumerator StartBattleDialogue( string dialogueId )
		{
			// Loop music is halved while dialogue runs and restored 0.3 s after DialogueHandler
			// reports the interaction over.
			AudioController.Instance.SetLoopVolume( 0.5f, false );
			List<DialogueSpeaker> speakers = new List<DialogueSpeaker>( GetComponentsInChildren<DialogueSpeaker>() );
			DialogueHandler.instance.RunEventById( dialogueId, speakers );
			while ( DialogueHandler.instance.interactionOccurring )
			{
				yield return new WaitForEndOfFrame();
			}

			yield return new WaitForSeconds( 0.3f );
			AudioController.Instance.SetLoopVolume( 1f, false );
		}

		BattleUnit currentUnit;

		IEnumerator BattleSequence()
		{
			while ( !BattleOver() )
			{
				foreach ( var unit in allUnits )
				{
					// Uses continue rather than break, so once the battle is decided the rest of
					// the round passes without further waits and the outer check then ends the
					// loop.
					if ( unit.info.Dead || BattleOver() ) continue;

					yield return new WaitForSeconds( 0.2f );

					currentUnit = unit;

					// One-time dialogue for the second living player unit. It needs the
					// LazarusDarkSword flag, and adding NewSwordDialogueSpoken afterwards stops it
					// repeating.
					if ( PlayerUnits.Count > 1 && currentUnit == PlayerUnits[1] && GameData.SorceressData.HasFlag( "LazarusDarkSword" ) && !GameData.SorceressData.HasFlag( "NewSwordDialogueSpoken" ) )
					{
						//If theres dialogue, show that first
						AudioController.Instance.SetLoopVolume( 0.5f, false );
						List<DialogueSpeaker> speakers = new List<DialogueSpeaker>() { PlayerUnits[1].GetComponentInChildren<DialogueSpeaker>() };
						DialogueHandler.instance.RunEventById( "FlashbackLazarusNewSword", speakers );
						while ( DialogueHandler.instance.interactionOccurring )
						{
							yield return new WaitForEndOfFrame();
						}

						yield return new WaitForSeconds( 0.3f );
						AudioController.Instance.SetLoopVolume( 1f, false );
						GameData.SorceressData.AddFlag( "NewSwordDialogueSpoken" );
					}

					if ( specialSequencer != null )
					{
						yield return StartCoroutine( specialSequencer.PreTurnSequence( unit ) );
					}

					// Unity's null check also catches a unit destroyed during the pre-turn steps;
					// a disabled unit loses its turn.
					if ( unit != null && unit.isActiveAndEnabled )
					{
						unit.StartTurn();

						if ( !unit.IsFriendly )
						{
							BattleUI.instance.enemyUI.ShowUnit( unit.info );
						}

						if ( specialSequencer != null )
						{
							specialSequencer.OnTurnStart( unit );
						}

						bool unitPickedMove = false;
						bool unitPickedTarget = false;

						// Polls each frame until the unit ends its turn. The two local flags make
						// OnMoveSelected and OnTargetSelected fire once per turn, on the first
						// frame a move or targets appear.
						while ( unit.doingTurn )
						{
							if ( specialSequencer != null )
							{
								if ( !unitPickedMove && unit.currentMove != null )
								{
									unitPickedMove = true;
									specialSequencer.OnMoveSelected( unit );
								}
								if ( !unitPickedTarget && unit.currentTargets != null )
								{
									unitPickedTarget = true;
									specialSequencer.OnTargetSelected( unit );
								}
							}

							yield return new WaitForEndOfFrame();
						}
					}
				}

				// Dead units are removed once per full round, not per turn, so the turn loop
				// itself has to skip them.
				CleanupDeadUnits();

				yield return new WaitForSeconds( 0.5f );
			}

			if ( specialSequencer != null )
			{
				yield return StartCoroutine( specialSequencer.EndBattleSequence() );
			}

			// Cleanup ran after the last round, so only surviving units get OnBattleEnd.
			foreach ( var unit in allUnits )
			{
				unit.OnBattleEnd();
			}

			BattleUI.instance.enemyUI.Hide();

			// Ending through the debug skip key with players still alive also counts as a win.
			if ( PlayerWon() )
			{
				yield return StartCoroutine( RewardsSequence() );

				yield return new WaitForSeconds( 0.5f );

				if ( EncounterManager.instance != null )
				{
					// On a win the encounter ends before the sequencer's win hook. On a loss the
					// sequencer's hook runs first, half a second before the encounter ends.
					EncounterManager.instance.EndEncounter( true );
				}

				if ( specialSequencer != null )
				{
					specialSequencer.OnWinEncounter();
				}
			}
			else
			{
				if ( specialSequencer != null )
				{
					specialSequencer.OnLoseEncounter();
				}

				yield return new WaitForSeconds( 0.5f );

				if ( EncounterManager.instance != null )
				{
					EncounterManager.instance.EndEncounter( false );
				}
			}

			firstEncounter = false;
		}

		[SerializeField] BattleTextDisplayer battleTextDisplayer;
		[SerializeField] GameObject levelUpPrefab;

		/// <summary>
		/// Waits out any running dialogue, then lowers the loop music to a quarter; nothing here
		/// raises it again.
		/// </summary>
		IEnumerator RewardsSequence()
		{
			yield return new WaitUntil( () => !DialogueHandler.instance.interactionOccurring );
			yield return new WaitForSeconds( 0.5f );
			AudioController.Instance.SetLoopVolume( 0.25f, false );

			// Gold is skipped during the Spacemarine flashback, when GetPartyMembers also swaps in
			// a single other unit.
			if ( encounterData.goldReward > 0 && !GameData.ProgressFlagMet( GameData.MainProgressFlag.SpacemarineFlashbackStarted ) )
			{
				GameData.SorceressData.gold += encounterData.goldReward;
				battleTextDisplayer.ShowMessage( "[t:0.02]" + string.Format( Localization.LocalizeText( "Gained {0} Gold!" ), "[c:G]" + encounterData.goldReward ) + "[w:0.4]", true );

				yield return CustomCoroutine.WaitOnCondition( () => battleTextDisplayer.displaying );
			}

			if ( encounterData.expReward > 0 )
			{
				var partyMembers = GetPartyMembers();

				foreach ( var partyMember in partyMembers )
				{
					if ( partyMember.Dead )
					{
						continue;
					}

					// Level is read before and after experience is added; if one reward crosses
					// several levels, this block still runs only once for that member.
					int oldLevel = partyMember.Level;
					partyMember.experience += encounterData.expReward;

					battleTextDisplayer.ShowMessage( "[t:0.02]" + string.Format( Localization.LocalizeText( "{0} gained {1} Experience!" ), Localization.LocalizeText( partyMember.displayedName ), "[c:G]" + encounterData.expReward ) + "[w:0.4]", true );

					yield return CustomCoroutine.WaitOnCondition( () => battleTextDisplayer.displaying );

					if ( partyMember.Level > oldLevel )
					{
						BattleUI.instance.playerUI.ShowUnit( partyMember );
						// The unit is matched by display name. partyUnit may be null here, so the
						// splash code below checks it first.
						BattleUnit partyUnit = PlayerUnits.Find( x => x.info.displayedName == partyMember.displayedName );
						if ( partyUnit != null )
						{
							AudioController.Instance.PlaySound( "Sorceress_LvlUp" );

							GameObject lvlUp = Instantiate( levelUpPrefab );
							// Ten above the unit's sorting order keeps the effect drawn over it,
							// and the effect is destroyed after ten seconds.
							int order = partyUnit.GetComponentInChildren<RecursiveSortingOrder>().SortingOrder + 10;
							foreach ( var renderer in lvlUp.GetComponentsInChildren<Renderer>() )
							{
								renderer.sortingOrder = order;
							}
							Destroy( lvlUp, 10f );
							lvlUp.transform.position = partyUnit.transform.position;
						}

						yield return new WaitForSeconds( 0.75f );

						//Party members with a talent tree pick a talent here
						if ( partyMember.TalentTree != null )
						{
							partyMember.RestoreHealthAndMana();
							var talents = partyMember.TalentTree.GetTalentsForLevel( partyMember.Level );
							//pause until the user or AI picks a talent
							BattleUI.instance.levelUpPanel.Show( talents.choice1, talents.choice2, partyMember.displayedName );

							// After two seconds without a choice the chat prompt is shown, and
							// shown again whenever the chat display goes idle, until a talent is
							// picked. Any prompt still up is then cancelled.
							float chatTimer = 0;
							while ( BattleUI.instance.levelUpPanel.SelectedTalent == null )
							{
								chatTimer += Time.deltaTime;
								if ( chatTimer > 2 && !TwitchChatDisplayer.instance.displaying )
								{
									TwitchChatDisplayer.instance.ShowTalentChoice( talents.choice1, talents.choice2 );
								}

								yield return new WaitForEndOfFrame();
							}
							if ( TwitchChatDisplayer.instance.displaying )
							{
								TwitchChatDisplayer.instance.CancelChat();
							}

							yield return new WaitForSeconds( 1f );

							var selectedTalent = BattleUI.instance.levelUpPanel.SelectedTalent;
							partyMember.ApplyTalent( selectedTalent );
							if ( partyUnit != null )
							{
								var splash = DamageSplash.CreateSplash( selectedTalent.GetSplashType(), selectedTalent.GetSplashText(), partyUnit.transform.position + Vector3.up * 4, null );
								splash.transform.localScale = new Vector2( 0.5f, 0.5f );
							}

							BattleUI.instance.levelUpPanel.Hide();
							yield return new WaitForSeconds( 0.5f );
						}
						else
						{
							partyMember.LevelUp();

							if ( partyUnit != null )
							{
								var splash = DamageSplash.CreateSplash( SplashType.Heal, Localization.LocalizeText( "MAX HEALTH" ) + " \n+" + 25, partyUnit.transform.position + Vector3.up * 2.5f );
								splash.transform.localScale = new Vector2( 0.5f, 0.5f );
								// The mana splash appears only for units that have mana and do not
								// use ammo.
								if ( partyMember.maxMana > 0 && !partyMember.usesAmmo )
								{
									yield return new WaitForSeconds( 0.5f );

									splash = DamageSplash.CreateSplash( SplashType.Mana, Localization.LocalizeText( "MAX MANA" ) + " \n+" + 25, partyUnit.transform.position + Vector3.up * 2.5f );
									splash.transform.localScale = new Vector2( 0.5f, 0.5f );
								}
							}

							battleTextDisplayer.ShowMessage( "[t:0.02]" + string.Format( Localization.LocalizeText( "{0} is now[c:G] Level {1}" ), Localization.LocalizeText( partyMember.displayedName ), partyMember.Level ) + "![w:0.4]", true );

							yield return CustomCoroutine.WaitOnCondition( () => battleTextDisplayer.displaying );
						}

						yield return new WaitForSeconds( 0.5f );
					}
				}
			}

		}

		/// <summary>
		/// During the Spacemarine flashback the party is that single unit; otherwise it is the
		/// sorceress party list itself.
		/// </summary>
		protected virtual List<UnitInfo> GetPartyMembers()
		{
			if ( GameData.ProgressFlagMet( GameData.MainProgressFlag.SpacemarineFlashbackStarted ) )
			{
				return new List<UnitInfo>() { GameData.SpacemarineData.RPGUnitInfo };
			}

			return GameData.SorceressData.partyData;
		}

		/// <summary>
		/// Dead units leave the turn order; only those marked CleanupWhenDead are also deactivated,
		/// and the rest stay in the scene.
		/// </summary>
		void CleanupDeadUnits()
		{
			//collect the dead units first, separated to avoid enumerator collection resizing
			var deadUnits = allUnits.FindAll( x => x.info.Dead );

			foreach ( var unit in deadUnits )
			{
				allUnits.Remove( unit );
				if ( unit.CleanupWhenDead )
				{
					unit.gameObject.SetActive( false );
				}
			}
		}

		bool BattleOver()
		{
			// Ends when either side has no living, active unit, or while the debug skip key is
			// held.
			return PlayerUnits.Count == 0 || EnemyUnits.Count == 0 || S6Debug.AltSkipKeyHeld();
		}

		bool PlayerWon()
		{
			return PlayerUnits.Count > 0;
		}
	}
}
