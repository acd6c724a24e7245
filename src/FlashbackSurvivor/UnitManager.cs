/*
 * Runs turn-based battle flow as a scene singleton reached through instance. It holds both teams
 * and tracks the active, examined and acting enemy units. StartPlayerTurn refreshes the team, and
 * each finished friendly unit reports through OnUnitCompleteOrders. Once every member has
 * completed orders, the DoEnemyTurn coroutine applies gas damage, runs each enemy's AI in turn,
 * then starts the next player turn unless victory was reached. Update handles cancel input and
 * keeps the movement path preview drawn briefly. LoadTurnState rebuilds all units and grid state
 * from a saved TurnState.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackSurvivor{
	public class UnitManager : MonoBehaviour {
		public static UnitManager instance;

		[Header("Friendly Team")]
		public string friendlyTeamName;
		public List<Unit> team;
		[SerializeField] private string primaryEnemyTargetId = "survivor";
		/// <summary>
		/// Index of the team member the camera centres on at the start of each player turn.
		/// </summary>
		[SerializeField]
		private int camTargetIndex = 0;

		[Header("Enemy Team")]
		public string enemyTeamName;
		public List<EnemyUnit> enemyTeam;

		[HideInInspector]
		public Unit activeUnit;
		[HideInInspector]
		public Unit examineUnit;
        [HideInInspector]
        public EnemyUnit activeEnemy;

        public event Action<Unit> DidExamineUnit;

		[HideInInspector] 
		public bool waitOnPlayerTurn;
        [HideInInspector] 
        public bool skipEnemyTurn;

        private bool isEnemyTurn;
        private bool battleStarted;
        private bool battleEnded;
        /// <summary>
        /// Set from outside through BlockEnemyTurn. While it is true, DoEnemyTurn waits before
        /// applying gas damage.
        /// </summary>
        private bool blockEnemyTurn;
        /// <summary>
        /// Set by SkipPlayerTurn so OnUnitCompleteOrders skips the camera pan. It is cleared when
        /// the next player turn starts.
        /// </summary>
        private bool turnWasSkipped;
		private const float MOVE_PATH_HIDE_TIME = .1f;

		/// <summary>
		/// Counts down from MOVE_PATH_HIDE_TIME. The path to showMovePathSpace keeps drawing while
		/// it is positive.
		/// </summary>
		private float showMovePathTimer;
		private GridSpace showMovePathSpace;

        /// <summary>
        /// Team member whose unitId matches primaryEnemyTargetId, otherwise team[0], so it expects
        /// at least one team member.
        /// </summary>
        public Unit PrimaryTarget {
            get {
                Unit unit = team.Find( x => x.stats.unitId == primaryEnemyTargetId );
                return unit == null ? team[0] : unit;
			}
		}

        /// <summary>
        /// Builds a new list on each call, friendly units first and then enemies. No entries are
        /// filtered out.
        /// </summary>
        public List<Unit> AllUnits {
            get {
                List<Unit> units = new List<Unit>();
                units.AddRange( team );
                
                foreach ( Unit unit in enemyTeam ) {
                    units.Add( unit );
                }

                return units;
            }
        }

        public bool SelectingGridSpace => team.Find( x => x.SelectingGridSpace ) != null;
		public bool IsEnemyTurn => isEnemyTurn;
		public bool BattleStarted => battleStarted;
		public bool BattleEnded => battleEnded;
		public bool BlockEnemyTurn { set => blockEnemyTurn = value; }
		public bool AllowCancelInput { get; set; }
		public bool Paused { get; set; }

		/// <summary>
		/// Counts only enemies that are non-null, enabled and active in the hierarchy.
		/// EnemyTeamDestroyed uses the same test, so disabled or hidden enemies count as gone.
		/// </summary>
		public int EnemyTeamCount => enemyTeam.FindAll( x => x != null && x.enabled && x.gameObject.activeInHierarchy ).Count;
		public bool EnemyTeamDestroyed => enemyTeam.Count == 0 || enemyTeam.Find( x => x != null && x.enabled && x.gameObject.activeInHierarchy ) == null;

		private void Awake(){
			instance = this;
			// Cancel input is turned off in scenes whose name contains this text, compared in
			// lower case.
			AllowCancelInput = !SceneLoader.CurrentScene.ToLower().Contains("firstpersonprotagonist");
		}

		// Use this for initialization
		void Start () {
			StartPlayerTurn();
		}
		
		// Update is called once per frame
		void Update () {

            //Stop units from flashing when game is paused
            if ( InGameOptions.Paused ) {
                return;
            }

			if (AllowCancelInput && activeUnit != null){
				bool altClick = Input.GetButtonDown("AltClick");
				bool confirmCancel = false;
				// Confirm cancels unless the cursor is on a grid space in Attack or Movement mode
				// or on an object with ShowMouseInteractable. With nothing under the cursor, it
				// cancels.
				if (Input.GetButtonDown("Confirm")){
					confirmCancel = true;
					if (Cursor.instance.CurrentInteractable != null){
						if (Cursor.instance.CurrentInteractable is GridSpace){
							GridSpace space = Cursor.instance.CurrentInteractable as GridSpace;
							bool actionSpace = space.currentMode == GridSpace.Mode.Attack || space.currentMode == GridSpace.Mode.Movement;
							confirmCancel = !actionSpace;
						} else if (Cursor.instance.CurrentInteractable.GetComponent<ShowMouseInteractable>() != null){
							confirmCancel = false;
						}
					}
				}
				if (altClick || confirmCancel){
					// Grid highlights are cleared before the unit is interrupted, then the
					// selection is dropped.
					GridManager.instance.DeactivateAll();
					activeUnit.InterruptUnit();
					activeUnit = null;
				}
			}

			// The path is cleared every frame and redrawn below only while the timer runs. This
			// lets it linger up to 0.1 seconds after the cursor leaves a grid space.
			GridManager.instance.ClearMovementPath();
			if (activeUnit != null && activeUnit.SelectingMoveSpace){
				if (Cursor.instance == null){
					return;
				}
				if (Cursor.instance.CurrentInteractable is GridSpace){
					showMovePathSpace = Cursor.instance.CurrentInteractable as GridSpace;
					showMovePathTimer = MOVE_PATH_HIDE_TIME;
				}
			}

			showMovePathTimer -= Time.deltaTime;
			if (showMovePathTimer > 0){
				showMovePathSpace.UpdateShowPath();
			}
		}

		// UNIT HANDLING
		public Unit SpawnUnit(string prefabId){
			// Loaded from the Units resource folder by id, parented under this manager and named
			// with the id, which UnitPanel later trims for display.
			GameObject unit = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/FlashbackSurvivor/Units/" + prefabId));
			unit.transform.SetParent(transform);
			unit.name = prefabId;
			return unit.GetComponent<Unit>();
		}

		/// <summary>
		/// Old units are destroyed and both lists cleared before spawning, so the lists hold only
		/// restored units. Each unit gets stats.Copy() of its saved stats.
		/// </summary>
		public void LoadTurnState(TurnState state){
			// Destroy all existing units
			foreach (Unit unit in AllUnits){
				if (unit != null){
					Destroy(unit.gameObject);
				}
			}
			team.Clear();
			enemyTeam.Clear();
			foreach (UnitState unitState in state.unitStates){
				Unit unit = SpawnUnit(unitState.prefabId);
				unit.stats = unitState.stats.Copy();
				unit.anim.SetFacing(unitState.facing);
				unit.PlaceOnSpace(GridManager.instance.grid[unitState.x, unitState.y]);
				unit.ApplyStateCustomData(unitState.customData);
				// A non-friendly unit whose component is not an EnemyUnit is added as null by the
				// as cast.
				if (unit.stats.isFriendly){
					team.Add(unit);
				} else {
					enemyTeam.Add(unit as EnemyUnit);
				}
				if (unit.stats.HasStatusEffect(StatusEffect.DroneTargeted)){
					unit.anim.DroneTargeted();
				} else if (unit.stats.HasStatusEffect(StatusEffect.DronePossessed)){
					unit.anim.AddDroneToHead();
				}
			}
			RefreshPlayerTeam();

			CustomCoroutine.WaitThenExecute(float.MinValue, GridManager.instance.DeactivateAll);

			GridManager.instance.SetMines(state.mineLocations);
			GridManager.instance.ClearPoisonGas(true);
			GridManager.instance.SpawnPoisonGas(state.gasLocations, true);

			GameData.SurvivorData.scrap = state.scrapAmount;
			AudioController.Instance.SetLoopTimeNormalized(state.loopTimeNormalized);
			// Loading always leaves it the player's turn. battleStarted and turnWasSkipped are
			// left unchanged.
			isEnemyTurn = false;
		}

        // UNIT INTERACTIONS
        public void ExamineUnit( Unit unit ) {
            // Examining only takes effect once StartPlayerTurn has set battleStarted.
            if ( BattleStarted ) {
                examineUnit = unit;
                if ( DidExamineUnit != null ) {
                    DidExamineUnit( unit );
                }
            }
        }

        public void UnExamineUnit( Unit unit ) {
            // Clears only if the given unit is the one being examined, so un-examining another
            // unit does not clear the current one. Listeners receive null.
            if ( examineUnit == unit ) {
                examineUnit = null;
                if ( DidExamineUnit != null ) {
                    DidExamineUnit( null );
                }
            }
        }

		public void SelectUnit(Unit unit){
			// Switching to a different unit interrupts the previous one. Reselecting the same unit
			// does not.
			if (activeUnit != null && activeUnit != unit){
				activeUnit.InterruptUnit();
			}
			activeUnit = unit;
		}

		public void RefreshActiveUnitMoveRange(){
			if (activeUnit != null && activeUnit.IsFriendly && activeUnit.SelectingGridSpace){
				activeUnit.GetFullMoveRange(true);
			}
		}

		public void OnUnitCompleteOrders(Unit unit){
			// Enemy completions are ignored here because DoEnemyTurn polls them instead.
			if (unit.IsFriendly && !CheckVictory()){
				CheckPlayerTurnOver();
				if (!IsEnemyTurn && !turnWasSkipped){
					Unit unfinishedUnit = team.Find(x => !x.CompletedOrders);
					if (unfinishedUnit != null){
						float distance = Vector2.Distance(SurvivorCameraController.instance.transform.position, unfinishedUnit.transform.position);
						// The camera pans to a point one unit above the next unfinished member
						// only if that member is more than 7.5 away. At 5 away, the camera stays
						// put.
						if (distance > 7.5f){
							SurvivorCameraController.instance.QueueMoveTo((Vector2) unfinishedUnit.transform.position + Vector2.up);
						}
					}
				}
			}
		}

        public void SetUnitsColor( List<Unit> units, Color c ) {
            foreach ( Unit unit in units ) {
                if ( unit != null ) {
                    // White counts as the reset color. Any other color is applied with the second
                    // flag set.
                    unit.anim.SetColor( c, c != Color.white );
                }
            }
        }

        public void SetAllEnemyUnitsColor( Color c ) {
            List<Unit> units = new List<Unit>();
            foreach ( EnemyUnit unit in enemyTeam ) {
                units.Add( unit );
            }

            SetUnitsColor( units, c );
        }

        // PLAYER TEAM HANDLING
        public void EnablePlayerTeam(){
			team.ForEach(u => 
				{
					u.RefreshUnit();
					u.interactionEnabled = true;
				}
			);
		}

		public void DisablePlayerTeam(){
			team.ForEach(u => 
				{
					u.RefreshUnit();
					u.interactionEnabled = false;
				}
			);
		}

		public void SkipPlayerTurn(){
			if (!IsEnemyTurn){
				// The flag is set before completing orders so the camera pan in
				// OnUnitCompleteOrders is skipped for this turn.
				turnWasSkipped = true;
				GridManager.instance.DeactivateAll();
				team.ForEach(u => { u.CompleteOrders(); } );
			}
		}

		// PLAYER TURN
		private void StartPlayerTurn(){
			battleStarted = true;
			isEnemyTurn = false;
			turnWasSkipped = false;
			if (SurvivorCameraController.instance != null){
				// Falls back to the first member when camTargetIndex is out of range. For example,
				// index 2 with two members uses 0.
				int memberIndex = team.Count > camTargetIndex ? camTargetIndex : 0;
				SurvivorCameraController.instance.MoveTo((Vector2) team[memberIndex].transform.position + Vector2.up);
			}
			if (TurnTracker.instance != null){
				TurnTracker.instance.OnPlayerTurn();
			}
			TurnBanner.instance.ShowTurn(friendlyTeamName);
			RefreshPlayerTeam();
			// The TurnHeal upgrade heals only the first team member, after 1.5 seconds, by the
			// highest magnitude of that upgrade type truncated to an int.
			if (GameData.SurvivorData.HasUpgradeOfType(UpgradeType.TurnHeal)){
				CustomCoroutine.WaitThenExecute(1.5f, () =>
					{
						HealTeamMember(0, (int) GameData.SurvivorData.HighestMagnitudeOfUpgradeType(UpgradeType.TurnHeal));
					}
				);
			}
		}

		private void HealTeamMember(int memberIndex, int amount){
			team[memberIndex].Heal(amount);
		}

		private void HealPlayerTeam(int amount){
            for ( int i = 0; i < team.Count; i++ ) {
                HealTeamMember( i, amount );
            }
		}

		public void RefreshPlayerTeam(){
			team.ForEach(u => 
				{
					u.RefreshUnit();
				}
			);
		}

		public void ResetPlayerTeamColor(){
			team.ForEach(u => 
				{
					u.ResetColor();
				}
			);
		}

		private void CheckPlayerTurnOver(){
			bool allUnitsCompletedOrders = true;
			// Any member without CompletedOrders keeps the player turn going.
			team.ForEach(u =>
			{
				if (!u.CompletedOrders)
				{
					allUnitsCompletedOrders = false;
				}
			});
			if (allUnitsCompletedOrders)
			{
				EndPlayerTurn();
			}
		}

		// ENEMY TURN
		private void EndPlayerTurn(){
			// Checking IsEnemyTurn keeps a second completion report from starting a second
			// DoEnemyTurn coroutine.
			if (!CheckVictory() && !IsEnemyTurn){
				ResetPlayerTeamColor();
				StartCoroutine(DoEnemyTurn());
			}
		}

		private IEnumerator DoEnemyTurn(){
			// Set at once, so input and health bars see the enemy turn while the coroutine waits
			// below.
			isEnemyTurn = true;

			// Allow gas units to take damage
            yield return new WaitForEndOfFrame();
			yield return new WaitUntil(() => !blockEnemyTurn);
			yield return new WaitUntil(() => !Paused);

			// Iterates a copy of the team, so changes to the list caused by damage do not disturb
			// the loop.
			List<Unit> tempPlayerTeam = new List<Unit>(team);
			foreach (Unit player in tempPlayerTeam){
				if (player.currentSpace.HasGas){
					yield return new WaitForSeconds(1f);
					AudioController.Instance.PlaySound("Vurm_ToxicGas_Damage");
					// Gas deals 50 damage to each friendly unit on a gassed space. A non-companion
					// death ends the coroutine with isEnemyTurn still true.
					player.TakeHit(null, 50, 0);
					if (player.IsDead && !player.stats.isCompanion){
						// End of game, stop the turn
						yield break;
					}
				}
			}

			yield return new WaitForSeconds(1f);
			yield return new WaitUntil(() => !Paused);

			TurnBanner.instance.ShowTurn(enemyTeamName);

			if (!skipEnemyTurn){

			    yield return new WaitForSeconds(1f);

                // Null and inactive enemies are pruned first. Any initiative enemy is then moved
                // to the front of a copy.
                enemyTeam.RemoveAll( x => x == null || !x.gameObject.activeInHierarchy );

                List<EnemyUnit> tempTeam = new List<EnemyUnit>( enemyTeam );

                //reorder so that unit who took initiative goes first
                EnemyUnit unitTakingInitiative = tempTeam.Find( x => x.TakeInitiative() );
                if ( unitTakingInitiative != null ) {
                    tempTeam.Remove( unitTakingInitiative );
                    tempTeam.Insert( 0, unitTakingInitiative );
                }

				foreach (EnemyUnit enemy in tempTeam){
					yield return new WaitUntil(() => !Paused);
					if (enemy != null){
						activeEnemy = enemy; 
						enemy.CommitAIOrders();
						// Waits frame by frame until the enemy reports completion or is destroyed.
						// A reversing TurnTracker aborts the whole turn.
						while (enemy != null && !enemy.CompletedOrders){
							yield return new WaitForEndOfFrame();

                            if ( TurnTracker.instance && TurnTracker.instance.Reversing ) {
                                yield break;
                            }
						}

                        if ( TurnTracker.instance && TurnTracker.instance.Reversing ) {
                            yield break;
                        }
                    }
                }
				activeEnemy = null;
				yield return new WaitForSeconds(1f);
			}
			// skipEnemyTurn skips a single enemy phase. The banner and gas damage still happen,
			// and the flag resets here.
			skipEnemyTurn = false;

			if (TurnTracker.instance && TurnTracker.instance.Reversing){
				// Tracker is reversing, stop this turn
				yield break;
			}

			// The next player turn waits for waitOnPlayerTurn and the pause to clear, and it does
			// not start if victory was reached.
			yield return new WaitUntil(() => !waitOnPlayerTurn);
			yield return new WaitUntil(() => !Paused);
			if (!CheckVictory()){
				StartPlayerTurn();
			}
		}


		// END BATTLE
		public void EndBattle(){
			// Disabling this component stops its Update. Each team unit is also disabled and has
			// its selection pointer's stayopen flag cleared.
			this.enabled = false;
			battleEnded = true;
			RefreshPlayerTeam();
			foreach (Unit unit in team){
				unit.enabled = false;
				if (unit.selectionPointer != null){
					unit.selectionPointer.SetBool("stayopen", false);
				}
			}
		}

		private bool CheckVictory(){
			bool victory = false;
			// Victory needs every enemy gone and a SceneSequencer that allows the end. Without a
			// sequencer, it never returns true.
			if ( EnemyTeamDestroyed && SceneSequencer.instance != null && SceneSequencer.instance.CanEndBattle() ) {
				EndBattle();

				victory = true;
			}
			return victory;
		}
    }
}
