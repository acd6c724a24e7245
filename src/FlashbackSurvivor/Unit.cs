/*
 * Drives one grid unit through a per-turn order cycle. RefreshUnit puts it in WaitingOnMoveOrder,
 * a click selects it through UnitManager and opens a move order that lights spaces through
 * GridManager, MoveTo walks a path via MoveAlongPath and DoMoveToPosition, and EndPathMovement
 * either opens an attack order or ends the turn. Attack strikes from the current space or walks to
 * a striking space first, and AttackAnimationComplete then applies TakeHit and piercing and calls
 * TryCompleteOrders. All these steps and the cursor handlers share the state field, while the move
 * and attack counters let a unit with unitId "rocky" and the matching upgrades repeat steps.
 * Damage, pushback, mines, death and magnetism, which drags adjacent units along a friendly unit's
 * walk, hang off the same flow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
    //Every living object in the game has an associated Unit script. This script controls movement,
    //health, and other stats that are shared between the player survivor, companions, and enemies.
    public class Unit : InteractableObject
    {
        #region Declarations
        /// <summary>
        /// Steps of the order cycle: a turn runs from WaitingOnMoveOrder through the move states to
        /// the attack states and ends at CompletedOrders.
        /// </summary>
        protected enum State
        {
            WaitingOnMoveOrder,
            MoveOrderChosen,
            Moving,
            WaitingOnAttackOrder,
            AttackOrderChosen,
            Attacking,
            CompletedOrders
        }
        /// <summary>
        /// Starts at CompletedOrders, so a unit that RefreshUnit has not yet reached shows no
        /// selection pointer, has interaction priority -1 and counts as done.
        /// </summary>
        protected State state = State.CompletedOrders;

        public bool CompletedOrders { get { return state == State.CompletedOrders; } }
        /// <summary>
        /// An attack range of 0 means no attack. IsRangedAttacker below treats range 1 as melee and
        /// anything above 1 as ranged.
        /// </summary>
        public bool CanAttack { get { return stats.AttackRange > 0; } }
        public bool IsRangedAttacker { get { return stats.AttackRange > 1; } }
        public bool IsFriendly { get { return stats.isFriendly; } }
        /// <summary>
        /// TakeDamage clamps health at zero, so damage taken through that path leaves health at
        /// exactly 0.
        /// </summary>
        public bool IsDead { get { return stats.currentHealth <= 0; } }
        public bool SelectingGridSpace { get { return state == State.MoveOrderChosen || state == State.AttackOrderChosen; } }
        public bool SelectingMoveSpace { get { return state == State.MoveOrderChosen; } }
        public bool SelectingAttackSpace { get { return state == State.AttackOrderChosen; } }
        public bool Attacking { get { return state == State.Attacking; } }
        public bool WaitingOnMove { get { return state == State.WaitingOnMoveOrder; } }
        public bool WaitingOnAttack { get { return state == State.WaitingOnAttackOrder; } }
        /// <summary>
        /// Relies on Unity's implicit bool conversion of the component, so this is true only when
        /// the parent object carries a Unit.
        /// </summary>
        public bool IsSubUnit { get { return transform.parent != null && transform.parent.GetComponent<Unit>(); } }
        public bool DidAttackThisTurn { get { return didAttackThisTurn; } }
        protected virtual float MoveSpeed { get { return DEFAULT_MOVE_SPEED; } }

        /// <summary>
        /// When false, cursor enter, exit and select are ignored and the cursor shows Default.
        /// </summary>
        [HideInInspector]
        public bool interactionEnabled = true;

        [HeaderAttribute("Stats")]
        public UnitStats stats;
        /// <summary>
        /// Kept in step with GridSpace.occupyingUnit by OccupySpace. During a walk it already holds
        /// the destination, because MoveTo claims the space before the walk finishes.
        /// </summary>
        [HideInInspector]
        public GridSpace currentSpace;

        [HeaderAttribute("References")]
        public SurvivorAnimationController anim;
        public Animator selectionPointer;
        [SerializeField]
        private string onDeathSoundId;
        /// <summary>
        /// Units currently parented to magnetismParent while this friendly unit walks.
        /// StartMagnetism fills it and EndMagnetism empties it.
        /// </summary>
        private List<Unit> magnetizedUnits = new List<Unit>();
        public Transform magnetismParent;

        /// <summary>
        /// World units per second. DoMoveToPosition advances its lerp by MoveSpeed divided by the
        /// distance each second.
        /// </summary>
        private const float DEFAULT_MOVE_SPEED = 4.75f;

        /// <summary>
        /// Set when a strike starts and read by AttackAnimationComplete to deliver the damage. It
        /// is not cleared afterwards.
        /// </summary>
        protected Unit currentAttackTarget;
        /// <summary>
        /// Serialises DoMoveToPosition on this unit: a second call waits until the running one
        /// clears this flag.
        /// </summary>
        private bool moving;
        private bool mousedOver;
        /// <summary>
        /// The flags gate ordinary units to one move and one attack. The counts let the "rocky"
        /// upgrades allow a second of each. ResetOrders clears all four.
        /// </summary>
        private bool didMoveThisTurn;
        private bool didAttackThisTurn;
        private int attacksThisTurn;
        private int movesThisTurn;
        #endregion

        #region Init/Load/Save
        /// <summary>
        /// Snaps onto the nearest space before anything reads currentSpace. It sets the animator's
        /// ranged flag and takes the facing from the sprite's X scale, where -1 means Left.
        /// Friendly units also get the magnetism parent that their walks use.
        /// </summary>
        protected virtual void Start()
        {
            PlaceOnClosestSpace();
            anim.GetComponent<Animator>().SetBool("rangedweapon", IsRangedAttacker);
            anim.SetFacing(anim.transform.localScale.x == -1 ? Facing.Left : Facing.Right);
            UnitHealthBar.InstantiateHealthBar(this);
            if (IsFriendly) CreateMagnetismParent();
        }

        /// <summary>
        /// Hooks for subclasses to save and restore extra state as a string. The base class stores
        /// nothing and ignores what it is given.
        /// </summary>
        public virtual string CreateStateCustomData() { return string.Empty; }
        public virtual void ApplyStateCustomData(string customData) { }

        /// <summary>
        /// Opens a new turn with cleared counters. The tint is green on a gas space and white
        /// otherwise.
        /// </summary>
        public virtual void RefreshUnit()
        {
            state = State.WaitingOnMoveOrder;
            ResetOrders();
            ResetColor();
        }

        protected void ResetOrders()
        {
            didMoveThisTurn = false;
            didAttackThisTurn = false;
            attacksThisTurn = 0;
            movesThisTurn = 0;
        }

        /// <summary>
        /// Does nothing when the unit has no space or animator yet.
        /// </summary>
        public void ResetColor()
        {
            if (currentSpace != null && anim != null)
                anim.SetColor(currentSpace.HasGas ? Color.green : Color.white, false);
        }

        /// <summary>
        /// Re-opens only the attack step. didAttackThisTurn is cleared, but attacksThisTurn and
        /// both move counters are kept.
        /// </summary>
        public void RefreshAttackRange()
        {
            state = State.WaitingOnAttackOrder;
            anim.SetColor(Color.white, false);
            didAttackThisTurn = false;
        }

        /// <summary>
        /// Rolls any chosen or running order back to the waiting state of the same phase.
        /// CompletedOrders is left as it is. Only the state changes, and coroutines already running
        /// are not stopped here.
        /// </summary>
        public void InterruptUnit()
        {
            switch (state)
            {
                case State.Moving:
                case State.MoveOrderChosen:
                case State.WaitingOnMoveOrder:
                    state = State.WaitingOnMoveOrder;
                    break;

                case State.Attacking:
                case State.AttackOrderChosen:
                case State.WaitingOnAttackOrder:
                    state = State.WaitingOnAttackOrder;
                    break;
            }
        }
        #endregion

        #region Updating
        /// <summary>
        /// Does nothing while paused. Otherwise it re-sorts sprites every frame and keeps the
        /// pointer open only for the examined friendly unit that still has orders and whose
        /// collider is absent or enabled.
        /// </summary>
        protected virtual void Update()
        {
            if (InGameOptions.Paused) return;

            SetSortingOrder(transform);

            if (selectionPointer != null)
            {
                Collider2D col = GetComponent<Collider2D>();
                selectionPointer.SetBool("stayopen", UnitManager.instance.examineUnit == this && IsFriendly && !CompletedOrders && (col == null || col.enabled));
            }
        }

        /// <summary>
        /// The body runs once per turn: a repeat call skips it but still reports to UnitManager at
        /// the end. Friendly units turn dark grey, or green if they ended on gas. A unit carrying
        /// DroneTargeted becomes drone possessed at this point.
        /// </summary>
        public virtual void CompleteOrders()
        {
            if (state != State.CompletedOrders)
            {
                state = State.CompletedOrders;
                UnitManager.instance.UnExamineUnit(this);
                if (EnemyOrActivePlayer()) GridManager.instance.DeactivateAll();
                currentSpace.Deactivate();
                if (IsFriendly)
                {
                    bool fatigued = currentSpace.HasGas;
                    if (anim != null) anim.SetColor(fatigued ? Color.green : new Color(0.25f, 0.25f, 0.25f), false);

                    if (fatigued)
                    {
                        bool speakFatigue = true;
                        // A fatigued unit stays quiet when another team member also stands on gas.
                        // A RustUnit speaks regardless.
                        bool otherFatiguedSurvivors = UnitManager.instance.team.Find(x => x != null && x != this && x.currentSpace.HasGas) != null;
                        if (otherFatiguedSurvivors && !(this is RustUnit)) speakFatigue = false;

                        if (speakFatigue)
                        {
                            DialogueSpeaker speaker = GetComponentInChildren<DialogueSpeaker>();
                            if (speaker != null)
                            {
                                // Builds one of nine lines from three openings and three endings,
                                // each localised separately. For example, rolls 1 then 0 give
                                // "[e:Quiet]My skin...[w:0.3] burns.".
                                string message = "[e:Quiet]";

                                switch (Random.Range(0, 3))
                                {
                                    case 0:
                                        message += Localization.LocalizeText("It...[w:0.3]", false) + " ";
                                        break;
                                    case 1:
                                        message += Localization.LocalizeText("My skin...[w:0.3]", false) + " ";
                                        break;
                                    case 2:
                                        message += Localization.LocalizeText("My throat...[w:0.3]", false) + " ";
                                        break;
                                }

                                switch (Random.Range(0, 3))
                                {
                                    case 0:
                                        message += Localization.LocalizeText("burns.", false);
                                        break;
                                    case 1:
                                        message += Localization.LocalizeText("What is happening?", false);
                                        break;
                                    case 2:
                                        message += Localization.LocalizeText("[e:Calm]Make it stop!", false);
                                        break;
                                }

                                speaker.SpeakMessage(message);
                            }
                        }
                    }
                }

                if (stats.HasStatusEffect(StatusEffect.DroneTargeted))
                {
                    BecomeDronePossessed();
                }
            }

            // UnitManager is notified on every call, including repeat calls after the orders were
            // already complete.
            if (UnitManager.instance != null)
            {
                UnitManager.instance.OnUnitCompleteOrders(this);
            }
        }

        /// <summary>
        /// After a strike or a failed move-then-attack, a further move is preferred, then a further
        /// attack; otherwise the turn ends. Only "rocky" with the matching upgrades can reach the
        /// first two branches.
        /// </summary>
        private void TryCompleteOrders()
        {
            if (CanMoveAgain())
            {
                state = State.WaitingOnMoveOrder;
            }
            else if (CanAttackAgain())
            {
                state = State.WaitingOnAttackOrder;
            }
            else
            {
                CompleteOrders();
            }
        }

        /// <summary>
        /// Caps at two actions per turn: counts 0 and 1 pass the test, and after the second move
        /// the count of 2 fails it.
        /// </summary>
        private bool CanMoveAgain()
        {
            return movesThisTurn < 2 && stats.unitId == "rocky" && GameData.SurvivorData.HasUpgradeOfType(UpgradeType.RockyMultiMove);
        }

        private bool CanAttackAgain()
        {
            return attacksThisTurn < 2 && stats.unitId == "rocky" && GameData.SurvivorData.HasUpgradeOfType(UpgradeType.RockyMultiPunch);
        }

        /// <summary>
        /// Enemies always count here. Friendly units count only while they are UnitManager's active
        /// unit, so only then do they clear the grid highlights.
        /// </summary>
        private bool EnemyOrActivePlayer()
        {
            return !IsFriendly || (UnitManager.instance != null && UnitManager.instance.activeUnit == this);
        }

        /// <summary>
        /// Skipping a chosen move jumps to the attack order, and skipping a chosen attack ends the
        /// turn. Other states ignore the call.
        /// </summary>
        private void SkipOrder()
        {
            switch (state)
            {
                case State.MoveOrderChosen:
                    InitiateAttackOrder();
                    break;
                case State.AttackOrderChosen:
                    CompleteOrders();
                    break;
            }
        }

        #endregion

        #region InputControl
        /// <summary>
        /// Only a unit waiting for an order claims priority 1. Every other state returns -1.
        /// </summary>
        public override int GetPriority()
        {
            switch (state)
            {
                case State.WaitingOnMoveOrder:
                case State.WaitingOnAttackOrder:
                    return 1;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the Default cursor shows while the turn tracker is
        /// reversing, or whenever interaction is disabled.
        /// </summary>
        public override CursorType GetInteractionType()
        {
            if (TurnTracker.instance && TurnTracker.instance.Reversing || !interactionEnabled)
                return CursorType.Default;

            switch (state)
            {
                case State.WaitingOnMoveOrder:
                case State.WaitingOnAttackOrder:
                    return CursorType.Action;
                default:
                    return CursorType.Default;
            }
        }

        /// <summary>
        /// Hovering examines the unit in any state. Leaving un-examines it.
        /// </summary>
        public override void OnCursorEnter()
        {
            if (interactionEnabled)
            {
                AudioController.Instance.PlaySound("UI_SwitchCharacters");
                UnitManager.instance.ExamineUnit(this);
            }
        }
        public override void OnCursorExit(bool wasDragOff)
        {
            if (interactionEnabled)
            {
                UnitManager.instance.UnExamineUnit(this);
            }
        }
        /// <summary>
        /// A click on a waiting unit selects it and opens the order for its current phase. The
        /// click is ignored while turns are reversing and in any other state.
        /// </summary>
        public override void OnCursorSelectStart()
        {
            if (interactionEnabled)
            {
                if (TurnTracker.instance && TurnTracker.instance.Reversing)
                    return;

                switch (state)
                {
                    case State.WaitingOnMoveOrder:
                        UnitManager.instance.SelectUnit(this);
                        InitiateMoveOrder();
                        break;
                    case State.WaitingOnAttackOrder:
                        UnitManager.instance.SelectUnit(this);
                        InitiateAttackOrder();
                        break;
                }
            }
        }
        #endregion

        #region Action Region
        /// <summary>
        /// Returns the reachable move spaces followed by the spaces this unit could attack during
        /// its move step. With display set, it also lights both sets on the grid. An enemy standing
        /// inside move range appears in both parts of the returned list.
        /// </summary>
        public List<GridSpace> GetFullMoveRange(bool display)
        {
            List<GridSpace> obtainableSpaces = GetMoveRegion();

            // The unit's own space is not a move target, and the melee pruning below treats it
            // separately.
            obtainableSpaces.Remove(currentSpace);

            //Activate tiles to move to
            if (display)
            {
                GridManager.instance.ActivateRegion(obtainableSpaces, GridSpace.Mode.Movement, this);
            }

            //Get initial attack range
            List<GridSpace> attackRange = GetAttackRegion(currentSpace);
            if (!IsRangedAttacker)
            {
                // For melee units the candidates are every space within move range plus one, which
                // covers anything next to a reachable space; MoveRange 3 gives radius 4.
                attackRange = GridManager.instance.GetSpacesInRadius(currentSpace, stats.MoveRange + 1);
            }

            //Get full attack range based on adjacency to move range
            foreach (GridSpace space in obtainableSpaces)
            {
                // Enemies standing inside move range are added as attack candidates, whatever the
                // unit's reach.
                if (space.occupyingUnit != null && !space.occupyingUnit.IsFriendly)
                {
                    attackRange.Add(space);
                }
            }

            //Remove spaces a melee attacker can't reach
            if (!IsRangedAttacker)
            {
                // A melee candidate stays only if a neighbour is the current space or an empty
                // reachable space, which is a spot to strike from.
                List<GridSpace> toRemove = new List<GridSpace>();
                foreach (GridSpace range in attackRange)
                {
                    bool hasValidPath = false;
                    foreach (GridSpace adjacent in range.GetAdjacentSpaces())
                    {
                        if (adjacent == currentSpace || (obtainableSpaces.Contains(adjacent) && adjacent.occupyingUnit == null))
                        {
                            hasValidPath = true;
                        }
                    }

                    if (!hasValidPath)
                    {
                        toRemove.Add(range);
                    }
                }

                foreach (GridSpace space in toRemove)
                {
                    attackRange.Remove(space);
                }
            }

            //Activate tiles to attack from and/or movement spaces to attack from
            if (display && CanAttack)
            {
                // Attack highlights appear only while an attack is still available this turn.
                if (!didAttackThisTurn || CanAttackAgain())
                {
                    GridManager.instance.ActivateRegion(attackRange, GridSpace.Mode.AttackDuringMovement, this);
                }
            }

            //Combine move and attack ranges
            obtainableSpaces.AddRange(attackRange);

            return obtainableSpaces;
        }

        public virtual bool CanTarget()
        {
            return true;
        }

        /// <summary>
        /// Cross-shaped region sized by AttackRange around origin, minus the origin itself.
        /// </summary>
        public List<GridSpace> GetAttackRegion(GridSpace origin)
        {
            List<GridSpace> obtainableSpaces = GridManager.instance.GetSpacesInCross(origin, stats.AttackRange);
            obtainableSpaces.Remove(origin);
            return obtainableSpaces;
        }

        public List<GridSpace> GetMoveRegion()
        {
            return GridManager.instance.GetSpacesInRadius(currentSpace, stats.MoveRange);
        }

        public bool EnemiesInRange()
        {
            return GetEnemiesInRange().Count > 0;
        }

        /// <summary>
        /// Keeps spaces whose occupant is on the opposite side from this unit and is targetable.
        /// The friendliness test is an exclusive-or of the two sides.
        /// </summary>
        private List<GridSpace> GetEnemiesInRange()
        {
            return new List<GridSpace>(GetAttackRegion(currentSpace).FindAll(x => x.occupyingUnit != null && ((!x.occupyingUnit.IsFriendly && IsFriendly) || (x.occupyingUnit.IsFriendly && !IsFriendly)) && x.occupyingUnit.CanTarget()));
        }

        /// <summary>
        /// When activateRegionIfEmpty is false and nothing is in range, the unit drops to
        /// WaitingOnAttackOrder without highlighting. Otherwise the region is lit, and friendly
        /// units pan the camera to the nearest target by straight-line distance; on a tie the
        /// earlier target in the list is kept.
        /// </summary>
        public virtual void InitiateAttackOrder(bool activateRegionIfEmpty = true)
        {
            if (EnemiesInRange() || activateRegionIfEmpty)
            {
                state = State.AttackOrderChosen;
                List<GridSpace> attackRegion = GetAttackRegion(currentSpace);
                GridManager.instance.ActivateRegion(attackRegion,GridSpace.Mode.Attack, this);

                if (IsFriendly)
                {
                    List<GridSpace> activeTargets = GetEnemiesInRange();
                    if (activeTargets.Count > 0 && SurvivorCameraController.instance != null)
                    {
                        GridSpace closestTarget = activeTargets[0];
                        foreach (GridSpace space in activeTargets)
                        {
                            if (Vector2.Distance(space.transform.position, currentSpace.transform.position) <
                                Vector2.Distance(closestTarget.transform.position, currentSpace.transform.position))
                            {
                                closestTarget = space;
                            }
                        }
                        SurvivorCameraController.instance.MoveTo(closestTarget.transform.position);
                    }
                }
            }
            else
            {
                state = State.WaitingOnAttackOrder;
            }
        }

        /// <summary>
        /// Lights the move and attack regions, then enters MoveOrderChosen, the only state in which
        /// MoveTo moves without forceMove.
        /// </summary>
        protected virtual void InitiateMoveOrder()
        {
            GetFullMoveRange(true);
            state = State.MoveOrderChosen;
        }

        /// <summary>
        /// Refreshes the tint for the new space. Unless the turn already ended during the walk, for
        /// example by dying on a mine, the unit then waits for another move or for its attack.
        /// </summary>
        protected virtual void CompleteMoveOrder()
        {
            if (anim != null)
                anim.SetColor(currentSpace.HasGas ? Color.green : Color.white, false);

            if (!CompletedOrders)
            {

                if (CanMoveAgain())
                {
                    state = State.WaitingOnMoveOrder;
                }
                else
                {
                    state = State.WaitingOnAttackOrder;
                }
            }
        }

        /// <summary>
        /// Has three outcomes. If the target is in reach, the unit strikes now; if a move is still
        /// allowed, it walks to a striking space first; otherwise it falls through to
        /// TryCompleteOrders. An untargetable EnemyUnit occupant makes the call a no-op. Striking
        /// only starts the animation, and the damage lands later in AttackAnimationComplete.
        /// </summary>
        public void Attack(GridSpace space)
        {
            if (space.occupyingUnit != null)
            {
                EnemyUnit enemy = space.occupyingUnit.GetComponent<EnemyUnit>();
                if (enemy != null && !enemy.CanTarget())
                {
                    return;
                }
            }

            if (SpaceAttackableFromCurrentPosition(space))
            {
                didAttackThisTurn = true;
                attacksThisTurn++;
                StartAttackAnimation(space);
                currentAttackTarget = space.occupyingUnit;
                if (UnitManager.instance.activeUnit == this) GridManager.instance.DeactivateAll();
                state = State.Attacking;
                if (SceneSequencer.instance) SceneSequencer.instance.OnTargetSelected(this, space.occupyingUnit);
            }
            else if (!didMoveThisTurn || CanMoveAgain())
            {
                StartCoroutine(MoveThenAttack(space));
            }
            else
            {
                TryCompleteOrders();
            }
        }

        /// <summary>
        /// A ranged unit needs the target on a shared row or column and inside its attack cross.
        /// Any unit may also strike an adjacent space.
        /// </summary>
        public bool SpaceAttackableFromCurrentPosition(GridSpace space)
        {
            return ((IsRangedAttacker && space.IsColinearWith(currentSpace) && GetAttackRegion(currentSpace).Contains(space)) || space.IsAdjacentTo(currentSpace));
        }

        protected virtual void StartAttackAnimation(GridSpace gridSpace)
        {
            StartCoroutine(WaitForPreAttackSequenceThenAttack(gridSpace));
        }

        /// <summary>
        /// When a SceneSequencer exists, its pre-attack sequence finishes before the attack
        /// animation starts.
        /// </summary>
        IEnumerator WaitForPreAttackSequenceThenAttack(GridSpace gridSpace)
        {
            if (SceneSequencer.instance != null)
            {
                yield return StartCoroutine(SceneSequencer.instance.PreUnitAttackSequence(this, gridSpace));
            }

            anim.Attack(gridSpace, IsRangedAttacker);
        }

        /// <summary>
        /// Picks a free space without spikes, within move range, from which the target can be hit:
        /// colinear and inside the cross for ranged units, adjacent for melee. Gas-free spaces win.
        /// For example, candidates [gas A, clear B, clear C] give B, and [gas A, gas D] give A.
        /// Null means no such space exists.
        /// </summary>
        public GridSpace GetMoveThenAttackPosition(GridSpace target)
        {
            List<GridSpace> availableSpaces = new List<GridSpace>();

            if (IsRangedAttacker)
            {
                availableSpaces = GetMoveRegion().FindAll(x => x.IsColinearWith(target) &&
                                                               GetAttackRegion(x).Contains(target) &&
                                                               x.occupyingUnit == null &&
                                                               !x.hasSpikes);
            }
            else
            {
                availableSpaces = GetMoveRegion().FindAll(x => x.IsAdjacentTo(target) &&
                                                               x.occupyingUnit == null &&
                                                               !x.hasSpikes);
            }

            if (availableSpaces.Count == 0) return null;

            GridSpace result = availableSpaces.Find(x => !x.HasGas);
            if (result != null) return result;
            return availableSpaces[0];
        }

        private IEnumerator MoveThenAttack(GridSpace space)
        {
            // If no striking space exists, the move is counted as spent without moving. The Attack
            // retry below then falls to TryCompleteOrders, unless CanMoveAgain still allows a
            // move, and that allowance is capped at two.
            GridSpace newPosition = GetMoveThenAttackPosition(space);
            if (newPosition == null)
            {
                didMoveThisTurn = true;
                movesThisTurn++;
            }
            else
            {
                // MoveTo acts only in MoveOrderChosen without forceMove. From any other state the
                // unit stays put, and the Attack call below runs from its current space.
                MoveTo(newPosition, false);
            }

            while (state == State.Moving) yield return new WaitForEndOfFrame();

            Attack(space);
        }

        /// <summary>
        /// Only marks the unit. CompleteOrders converts the mark into possession when the unit's
        /// turn ends.
        /// </summary>
        public void BecomeDroneTargeted()
        {
            stats.AddStatusEffect(StatusEffect.DroneTargeted);
            anim.DroneTargeted();
        }

        public void BecomeDronePossessed()
        {
            stats.ClearStatusEffect(StatusEffect.DroneTargeted);
            stats.AddStatusEffect(StatusEffect.DronePossessed);
            anim.DronePossessed();
        }

        /// <summary>
        /// Health stops at zero. For example, 5 health taking 8 damage ends at 0, and the splash
        /// still shows 8.
        /// </summary>
        protected virtual void TakeDamage(int damage)
        {
            stats.currentHealth = Mathf.Max(stats.currentHealth - damage, 0);
            PlayDamageSplash(damage);
        }

        /// <summary>
        /// The order matters. The shield check needs the health from before the damage, mines and
        /// pushback follow, and death is decided last, so a shield that restored 1 health prevents
        /// Die. Mines call this with a null attacker, which skips the attacker-based effects.
        /// </summary>
        public virtual void TakeHit(Unit attacker, int damage, int pushback)
        {
            int healthBeforeDamage = stats.currentHealth;
            TakeDamage(damage);
            CheckForSurvivorShield(healthBeforeDamage);
            CheckForLayMineOnHit();

            if (pushback > 0 && CanBePushed()) GetPushedBack(attacker, pushback);
            if (attacker != null)
            {
                if (attacker.stats.BaseAttackRange <= 1)
                {
                    AudioController.Instance.PlaySound("hit");
                }

                // Explodes the victim's current space, which after a successful pushback is the
                // space it was pushed to.
                if (attacker.stats.unitId == "survivor" && GameData.SurvivorData.HasUpgrade("Explosive Rounds"))
                {
                    currentSpace.Explode();
                }
            }

            if (stats.currentHealth > 0)
            {
                PlayHitAnimation();
            }
            else
            {
                Die();
            }
        }

        /// <summary>
        /// Saves a unit with unitId "survivor" from a lethal hit by setting its health to 1, unless
        /// it already had exactly 1. For example, 4 health hit for 10 leaves 1, but 1 health hit
        /// for anything stays at 0.
        /// </summary>
        private void CheckForSurvivorShield(int healthBeforeDamage)
        {
            if (stats.unitId == "survivor" && GameData.SurvivorData.HasUpgradeOfType(UpgradeType.SurvivorShield) && stats.currentHealth <= 0 && healthBeforeDamage != 1)
            {
                stats.currentHealth = 1;
                PlayShieldAnimation();
            }
        }

        /// <summary>
        /// With DefensiveMines, a friendly victim mines the radius-1 cross around itself, excluding
        /// its own space. With MineOnHit, an enemy victim mines one space chosen at random from the
        /// whole grid.
        /// </summary>
        private void CheckForLayMineOnHit()
        {
            if (IsFriendly && GameData.SurvivorData.HasUpgradeOfType(UpgradeType.DefensiveMines))
            {
                List<GridSpace> spaces = GridManager.instance.GetSpacesInCross(currentSpace, 1);
                spaces.Remove(currentSpace);

                foreach (GridSpace space in spaces)
                {
                    space.LayMine(true);
                }
            }

            if (!IsFriendly && GameData.SurvivorData.HasUpgradeOfType(UpgradeType.MineOnHit))
            {
                List<GridSpace> spaces = GridManager.instance.AllSpaces;
                GridSpace space = spaces[Random.Range(0, spaces.Count)];
                space.LayMine(true);
            }
        }

        /// <summary>
        /// Parents the splash to this unit, then resets its local z to 0 while keeping its x and y.
        /// </summary>
        protected virtual void PlayDamageSplash(int damage)
        {
            DamageSplash splash = DamageSplash.CreateSplash(SplashType.Damage, damage.ToString(), transform.position, transform, true);
            splash.transform.localPosition = new Vector3(splash.transform.localPosition.x, splash.transform.localPosition.y, 0);
        }

        /// <summary>
        /// Heals only when below max. The splash shows the requested amount even when clamped; for
        /// example, 8/10 healed by 5 shows 5 and ends at 10.
        /// </summary>
        public void Heal(int amount)
        {
            if (stats.currentHealth < stats.MaxHealth)
            {
                DamageSplash.CreateSplash(SplashType.Heal, amount.ToString(), (Vector2)transform.position + Vector2.up * 2, this.transform, true);
                stats.currentHealth = Mathf.Min(stats.currentHealth + amount, stats.MaxHealth);
                AudioController.Instance.PlaySound("Sorceress_UsePotion");
            }
        }

        /// <summary>
        /// Pushes directly away from the pusher, using only the sign of each axis offset. For
        /// example, pusher at (2,2), target at (3,5) and push 2 give direction (1,1) and
        /// destination (5,7). An occupant at the destination is pushed one space in turn,
        /// recursively, and this unit moves only if that chain succeeds. Returns whether this unit
        /// moved.
        /// </summary>
        public bool GetPushedBack(Unit pusher, int pushback)
        {
            int xDir = Mathf.Clamp(currentSpace.x - pusher.currentSpace.x, -1, 1);
            int yDir = Mathf.Clamp(currentSpace.y - pusher.currentSpace.y, -1, 1);

            int xTarget = currentSpace.x + (xDir * pushback);
            int yTarget = currentSpace.y + (yDir * pushback);

            if (GridManager.instance.WithinBounds(xTarget, yTarget))
            {
                GridSpace space = GridManager.instance.grid[xTarget, yTarget];
                bool spaceIsAvailable = true;
                if (space.occupyingUnit != null)
                {
                    spaceIsAvailable = space.occupyingUnit.GetPushedBack(pusher, 1);
                }

                if (spaceIsAvailable)
                {
                    // The slide animation starts now, but OccupySpace updates currentSpace at
                    // once, so grid logic sees the new space immediately.
                    StartCoroutine(DoMoveToPosition(space.transform.position, true, 1f, false, false));
                    OccupySpace(space);
                    StartCoroutine(TryExplodeMine(space));
                    UnitManager.instance.RefreshActiveUnitMoveRange();
                    return true;
                }
            }

            return false;
        }

        public virtual bool CanBePushed()
        {
            return true;
        }

        /// <summary>
        /// Disables this component and its collider and frees the space. A friendly unit that is
        /// neither a companion nor "skull" opens the reverse-time interface after 0.1 s. Any other
        /// unit is removed from its team list.
        /// </summary>
        public virtual void Die(bool doAnimation = true)
        {
            if (doAnimation)
            {
                bool usingNonFriendlyGore = CheatsHandler.ExcessiveGore && !IsFriendly;
                anim.Die(usingNonFriendlyGore);

                if (!string.IsNullOrEmpty(onDeathSoundId))
                {
                    AudioController.Instance.PlaySound(onDeathSoundId);
                }
            }

            // Disable the unit and its collider
            enabled = false;
            Collider2D c = GetComponent<Collider2D>();
            if (c != null)
            {
                c.enabled = false;
            }

            // Turn off dialogue speaker if you have one
            DialogueSpeaker speaker = GetComponentInChildren<DialogueSpeaker>();
            if (speaker != null)
            {
                speaker.Interrupt(false);
            }

            currentSpace.occupyingUnit = null;
            UnitManager.instance.UnExamineUnit(this);
            UnitManager.instance.RefreshActiveUnitMoveRange();
            if (selectionPointer != null)
                selectionPointer.SetBool("stayopen", false);

            // Show the reverse time UI if this unit isn't a companion or a skull
            if (IsFriendly && !stats.isCompanion && stats.unitId != "skull")
            {
                CustomCoroutine.WaitThenExecute(0.1f, ShowReverseInterface);
            }
            // Otherwise remove the unit (so that it wont show up in the preview)
            else
            {
                // The doAnimation flag doubles as the wait flag, so an animated death lingers for
                // 5 s before the object is destroyed.
                Remove(doAnimation);
            }

            OnDeath();
        }

        /// <summary>
        /// Companions and "skull" units leave team. Every other unit is removed from enemyTeam.
        /// </summary>
        public void Remove(bool waitBeforeRemove = true)
        {
            if (currentSpace != null)
            {
                currentSpace.occupyingUnit = null;
            }

            if (stats.isCompanion || stats.unitId == "skull")
                UnitManager.instance.team.Remove(this);
            else
                UnitManager.instance.enemyTeam.Remove(this as EnemyUnit);

            if (waitBeforeRemove)
                Destroy(gameObject, 5f);
            else
                Destroy(gameObject);
        }

        protected virtual void PlayHitAnimation()
        {
            anim.TakeHit();
        }

        protected virtual void OnDeath()
        { }

        protected virtual void OnAttacked(Unit target)
        { }

        protected virtual void PlayShieldAnimation()
        { }
        #endregion

        #region Turn End
        /// <summary>
        /// Records this object's name on TurnTracker before showing the reverse interface.
        /// </summary>
        private void ShowReverseInterface()
        {
            TurnTracker.lastKilledUnitID = gameObject.name;
            TurnTracker.instance.SetInterfaceShown(true);
        }

        /// <summary>
        /// Applies damage and push to the stored target. Piercing then hits the unit behind it at
        /// full damage without push, the subclass hook runs, and finally the turn either continues
        /// or ends.
        /// </summary>
        protected virtual void AttackAnimationComplete()
        {
            if (currentAttackTarget != null)
            {
                currentAttackTarget.TakeHit(this, stats.AttackDamage, stats.AttackPush);

                if (stats.AttackPiercing > 0)
                {
                    HandlePiercing(currentAttackTarget);
                }

                OnAttacked(currentAttackTarget);
                TryCompleteOrders();
            }
        }
        #endregion

        #region Piercing
        /// <summary>
        /// Called on the unit that was hit; returns whoever stands one space beyond it, away from
        /// the shooter. For example, shooter at (1,4) and target at (1,2) give direction (0,-1), so
        /// (1,1) is checked. Only ranged shooters with piercing get a result.
        /// </summary>
        public Unit GetPiercingTarget(Unit shooter)
        {
            if (shooter.IsRangedAttacker && shooter.stats.AttackPiercing > 0)
            {
                int xDir = Mathf.Clamp(currentSpace.x - shooter.currentSpace.x, -1, 1);
                int yDir = Mathf.Clamp(currentSpace.y - shooter.currentSpace.y, -1, 1);

                int xTarget = currentSpace.x + xDir;
                int yTarget = currentSpace.y + yDir;

                if (GridManager.instance.WithinBounds(xTarget, yTarget))
                {
                    return GridManager.instance.grid[xTarget, yTarget].occupyingUnit;
                }
            }

            return null;
        }

        private void HandlePiercing(Unit target)
        {
            Unit piercedUnit = target.GetPiercingTarget(this);
            if (piercedUnit != null)
            {
                piercedUnit.TakeHit(this, stats.AttackDamage, 0);
            }
        }
        #endregion Piercing

        #region Mines
        private void LayMineOnSpace(GridSpace space)
        {
            space.LayMine(true);
        }
        #endregion

        #region Placement
        /// <summary>
        /// Clears highlights, starts the walk along GridManager's path and claims the destination
        /// straight away. Ignored unless a move order is chosen or forceMove is set.
        /// </summary>
        public void MoveTo(GridSpace space, bool forceMove = false)
        {
            if (state == State.MoveOrderChosen || forceMove)
            {
                GridManager.instance.DeactivateAll();
                StopCoroutine(MoveAlongPath(null));
                StartCoroutine(MoveAlongPath(GridManager.instance.GetPathToSpace(currentSpace, space)));
                OccupySpace(space);
            }
        }

        public virtual void PlaceOnClosestSpace()
        {
            PlaceOnSpace(GridManager.instance.ClosestSpaceToRealPos(transform.position));
        }

        /// <summary>
        /// Teleports without walking or triggering step effects, and claims the space.
        /// </summary>
        public virtual void PlaceOnSpace(GridSpace space)
        {
            OccupySpace(space);
            transform.position = currentSpace.transform.position;
        }
        #endregion

        #region Rendering
        /// <summary>
        /// Computes the order from the given transform but applies it to this unit's first
        /// RecursiveSortingOrder child.
        /// </summary>
        protected virtual void SetSortingOrder(Transform t)
        {
            int sortOrder = GridManager.GetSortOrder(t);
            RecursiveSortingOrder sortOrderScript = GetComponentInChildren<RecursiveSortingOrder>();
            if (sortOrderScript != null)
            {
                sortOrderScript.SetSortingOrder(sortOrder);
            }
        }
        #endregion

        #region Pathing
        /// <summary>
        /// Frees the old space before claiming the new one, so this method never leaves the unit
        /// recorded on two spaces.
        /// </summary>
        protected void OccupySpace(GridSpace space)
        {
            if (currentSpace != null)
                currentSpace.occupyingUnit = null;

            currentSpace = space;
            space.occupyingUnit = this;
        }

        /// <summary>
        /// Walks the path one space at a time. A mine may be laid on the starting space and on each
        /// intermediate space, and each step ends with an enemy-only mine check. If
        /// EndMovementMidPath returns true (by default, on death), the unit claims the space it
        /// reached and stops.
        /// </summary>
        protected virtual IEnumerator MoveAlongPath(List<GridSpace> path)
        {
            state = State.Moving;

            if (CanLayMine()) LayMineOnSpace(currentSpace);

            // Play Animation
            anim.SetWalking(true);
            anim.GetComponent<Animator>().speed = 1.75f;

            foreach (GridSpace space in path)
            {
                if (IsFriendly)
                {
                    // StartMagnetism gathers units only while the Magnetism cheat is active. The
                    // drop check then releases any that could not follow into the next space.
                    StartMagnetism(transform.position);
                    CheckSpaceToDropMagnetizedEnemies(space);
                }

                OnStepOnSpace(space);
                yield return StartCoroutine(DoMoveToPosition(space.transform.position, false, 1f, false, false));

                if (IsFriendly && !CheatsHandler.instance.CheatIsActive(CheatType.Magnetism)) EndMagnetism();

                // Compared by reference with the last element, so the destination never gets a
                // mine from this line.
                if (space != path[path.Count - 1] && CanLayMine()) LayMineOnSpace(space);

                yield return StartCoroutine(TryExplodeMine(space));

                if (EndMovementMidPath())
                {
                    OccupySpace(space);
                    break;
                }
            }

            // Stop Animation
            anim.SetWalking(false);
            anim.GetComponent<Animator>().speed = 1;

            if (IsFriendly) EndMagnetism();

            EndPathMovement();
        }

        protected virtual bool EndMovementMidPath()
        {
            return IsDead;
        }

        /// <summary>
        /// Counts the move and settles the state.
        /// </summary>
        protected void EndPathMovement()
        {
            didMoveThisTurn = true;
            movesThisTurn++;
            CompleteMoveOrder();

            // If stopped on the same turn that the unit attacks, end its turn immediately
            if (attacksThisTurn == 1 && !CanAttackAgain())
            {
                CompleteOrders();
            }

            //Enemy units or active player units
            else if (EnemyOrActivePlayer() && !CompletedOrders && !CanMoveAgain())
            {
                InitiateAttackOrder(false);
            }
        }

        /// <summary>
        /// Runs before the step animation. With PassDamage, a friendly unit hits each targetable
        /// enemy standing on a space in its path, for the upgrade's highest magnitude truncated to
        /// int (2.7 becomes 2).
        /// </summary>
        protected virtual void OnStepOnSpace(GridSpace space)
        {
            space.OnStepPast();
            anim.footstepSound = space.footstepSound;

            if (IsFriendly && GameData.SurvivorData.HasUpgradeOfType(UpgradeType.PassDamage) && space.occupyingUnit != null && !space.occupyingUnit.IsFriendly && space.occupyingUnit.CanTarget())
            {
                AudioController.Instance.PlaySound("Raider_Slice");
                int amount = (int)GameData.SurvivorData.HighestMagnitudeOfUpgradeType(UpgradeType.PassDamage);
                space.occupyingUnit.TakeHit(this, amount, 0);
            }
        }

        /// <summary>
        /// Only living enemies trigger mines. Damage is 12 times the highest MineDamage magnitude,
        /// with a minimum multiplier of 1: magnitude 3 gives 36, and no upgrade gives 12. An enemy
        /// killed this way ends its orders after the splash delay.
        /// </summary>
        public IEnumerator TryExplodeMine(GridSpace space)
        {
            // Explode mines when enemies stop on one
            if (!IsFriendly && !IsDead && space.HasMine)
            {
                space.ExplodeMine();

                // Wait for the explode animation to start playing
                yield return new WaitForSeconds(0.25f);

                // Receive damage from the mine
                int mineDamageMultiplier = Mathf.Max(1, (int)GameData.SurvivorData.HighestMagnitudeOfUpgradeType(UpgradeType.MineDamage));
                    TakeHit(null, 12 * mineDamageMultiplier, 0);

                if (anim != null)
                    anim.SetWalking(false);

                // Wait for damage splash
                yield return new WaitForSeconds(0.5f);
                if (IsDead)
                {
                    CompleteOrders();
                    yield break;
                }
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||. Main friendly units lay a mine on every check with the
        /// MineFoot cheat, or with the MineAbility upgrade on about 10% of checks (Random.value
        /// above 0.9).
        /// </summary>
        private bool CanLayMine()
        {
            return IsFriendly && !stats.isCompanion && (CheatsHandler.instance != null && CheatsHandler.instance.CheatIsActive(CheatType.MineFoot) || (GameData.SurvivorData.HasUpgradeOfType(UpgradeType.MineAbility) && Random.value > 0.9f));
        }
        #endregion

        #region Move
        /// <summary>
        /// Lerps from the starting position at MoveSpeed × moveSpeedMod world units per second and
        /// snaps to pos once within 0.1; a distance of 4.75 at speed 4.75 takes about one second. A
        /// pushed unit faces against its motion and plays takehit instead of walking. The method
        /// first waits for any other move on this unit to finish.
        /// </summary>
        public virtual IEnumerator DoMoveToPosition(Vector3 pos, bool pushed = false, float moveSpeedMod = 1f, bool sortEveryFrame = false, bool setWalkTrigger = true)
        {
            yield return new WaitUntil(() => !moving);
            pos = new Vector3(pos.x, pos.y, 0);
            moving = true;

            if (setWalkTrigger)
            {
                anim.SetWalking(true);
                anim.GetComponent<Animator>().speed = 1.75f * moveSpeedMod;
            }
            else if (pushed && !IsDead)
            {
                anim.GetComponent<Animator>().SetTrigger("takehit");
            }

            if (pos.x < transform.position.x)
            {
                anim.SetFacing(pushed ? Facing.Right : Facing.Left);
            }
            else
            {
                anim.SetFacing(pushed ? Facing.Left : Facing.Right);
            }

            float moveTime = 0;
            Vector2 originalPos = transform.position;
            float dist = Vector2.Distance(pos, originalPos);
            while (Vector2.Distance(pos, transform.position) > 0.1f)
            {
                moveTime += (1 / dist) * MoveSpeed * Time.deltaTime * moveSpeedMod;
                transform.position = Vector2.Lerp(originalPos, pos, moveTime);

                if (sortEveryFrame)
                    SetSortingOrder(transform);

                yield return new WaitForEndOfFrame();
            }

            transform.position = pos;

            if (setWalkTrigger)
            {
                anim.GetComponent<Animator>().speed = 1;
                anim.SetWalking(false);
            }

            moving = false;
        }

        #endregion

        #region Magnetism
        /// <summary>
        /// Creates a separate object carrying MatchPosition aimed at this unit's transform, with
        /// destroyIfTargetNull set. Magnetized units are parented under it during a walk.
        /// </summary>
        private void CreateMagnetismParent()
        {
            magnetismParent = new GameObject().transform;
            magnetismParent.name = name + " Magnetism Parent";
            MatchPosition magnetMatch = magnetismParent.gameObject.AddComponent<MatchPosition>();
            magnetMatch.target = this.transform;
            magnetMatch.destroyIfTargetNull = true;
        }

        /// <summary>
        /// Collects units adjacent to the grid space nearest the walker's actual position, skipping
        /// itself and units already held.
        /// </summary>
        private void StartMagnetism(Vector3 pos)
        {
            if (CheatsHandler.instance.CheatIsActive(CheatType.Magnetism))
            {
                GridSpace space = GridManager.instance.ClosestSpaceToRealPos(pos);
                List<Unit> adjacentUnits = GridManager.instance.GetAdjacentUnitsToSpace(space);
                foreach(Unit adjacentUnit in adjacentUnits)
                {
                    if (adjacentUnit != this)
                    {
                        if (!magnetizedUnits.Contains(adjacentUnit))
                        {
                            magnetizedUnits.Add(adjacentUnit);
                            adjacentUnit.SetIsMagnetized(this, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Positions come from the nearest spaces to the real transforms, because the currentSpace
        /// field already holds the path's end during a walk. Each held unit keeps its offset into
        /// the next space; for example, a walker at (2,2) stepping to (3,2) with a unit at (2,3)
        /// sends it to (3,3). A unit whose landing space is off-grid or occupied is released.
        /// </summary>
        private void CheckSpaceToDropMagnetizedEnemies(GridSpace upcomingSpace)
        {
            if (magnetizedUnits.Count > 0)
            {
                List<Unit> toRemove = new List<Unit>();
                GridSpace currentSpace = GridManager.instance.ClosestSpaceToRealPos(transform.position);
                foreach(Unit magnetizedUnit in magnetizedUnits)
                {
                    GridSpace enemySpace = GridManager.instance.ClosestSpaceToRealPos(magnetizedUnit.transform.position);
                    int xDiff = enemySpace.x - currentSpace.x;
                    int yDiff = enemySpace.y - currentSpace.y;
                    int xTarget = upcomingSpace.x + xDiff;
                    int yTarget = upcomingSpace.y + yDiff;

                    bool xYWithinBounds = GridManager.instance.WithinBounds(xTarget, yTarget);
                    bool isSpaceAvailable = false;
                    if (xYWithinBounds)
                    {
                        GridSpace space = GridManager.instance.grid[xTarget, yTarget];
                        isSpaceAvailable = space.occupyingUnit == null;
                    }

                    if (!isSpaceAvailable || !xYWithinBounds)
                    {
                        magnetizedUnit.SetIsMagnetized(this, false);
                        toRemove.Add(magnetizedUnit);
                    }
                }

                magnetizedUnits.RemoveAll(x => toRemove.Contains(x));
            }
        }

        private void EndMagnetism()
        {
            foreach (Unit unit in magnetizedUnits)
            {
                unit.SetIsMagnetized(this, false);
            }

            magnetizedUnits.Clear();
        }

        /// <summary>
        /// Releasing reparents the unit under UnitManager and snaps it to its nearest space, which
        /// also updates which space it occupies.
        /// </summary>
        public void SetIsMagnetized(Unit magnetizer, bool magnetized)
        {
            if (magnetized)
            {
                transform.SetParent(magnetizer.magnetismParent);
            }
            else
            {
                transform.SetParent(UnitManager.instance.transform);
                PlaceOnClosestSpace();
            }
        }
        #endregion
    }
}
