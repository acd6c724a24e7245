/*
 * Drives an enemy on the grid. On each AI turn, CommitAIOrders picks a move toward the player
 * team, and InitiateAttackOrder hits the primary target or the first friendly unit in its
 * cross-shaped range, or ends its orders. Hits from a chaining attacker spread to adjacent enemies
 * through HandleChaining and ChainHit, which share one list so each enemy is struck once per
 * chain. On death the unit rolls a scrap drop, scales it by bonus upgrades and pays it out, twice
 * when the DuplicateScrap cheat is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Analytics;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class EnemyUnit : Unit
    {
        [Header("Enemy Unit")] 
        [SerializeField] private bool ignoreGasSpaces;
        
        private int scrapDrop;

        public void CommitAIOrders() 
        {
            ResetOrders();
            InitiateMoveOrder();
        }

        public override void OnCursorEnter()
        {
            base.OnCursorEnter();
            // Outside grid selection, hovering shows the unit's combined move and attack reach.
            // During selection, only targetable enemies are recoloured, with the stronger colour
            // when they stand on an attack space.
            if (!UnitManager.instance.SelectingGridSpace)
            {
                ShowAttackRange();
                anim.SetColor(GridManager.instance.attackBlockedTileColor);
            }
            else if (CanTarget())
            {
                if (OccupyingAttackSpace())
                    anim.SetColor(GridManager.instance.attackTileColor);
                else
                    anim.SetColor(GridManager.instance.attackBlockedTileColor);
            }
        }

        public override void OnCursorExit(bool wasDragOff)
        {
            base.OnCursorExit(wasDragOff);
            // Clears the reach display when no grid space is being chosen. During selection,
            // targetable enemies go back to the blocked or faded colour.
            if (!UnitManager.instance.SelectingGridSpace)
            {
                GridManager.instance.DeactivateAll();
                anim.SetColor(Color.white, false);
            }
            else if (CanTarget())
            {
                if (OccupyingAttackSpace())
                    anim.SetColor(GridManager.instance.attackBlockedTileColor);
                else
                    anim.SetColor(TextColorUtil.FADED_DARK_COLOR);
            }
        }

        private bool OccupyingAttackSpace()
        {
            return currentSpace != null 
                && (currentSpace.currentMode == GridSpace.Mode.AttackDuringMovement 
                    || currentSpace.currentMode == GridSpace.Mode.Attack);
        }
        
        public virtual bool TakeInitiative()
        {
            return false;
        }

        /// <summary>
        /// Defaults to the first child's position, so enemy prefabs need at least one child.
        /// </summary>
        public virtual Vector2 GetCameraFocusPoint()
        {
            return transform.GetChild(0).position;
        }
        
        protected override void InitiateMoveOrder()
        {
            state = State.MoveOrderChosen;
            List<GridSpace> spacesInRange = GridManager.instance.GetSpacesInRadius(currentSpace, stats.MoveRange);
            // Candidate destinations leave out occupied and spiked spaces, and also gas spaces
            // unless ignoreGasSpaces is set.
            spacesInRange.RemoveAll(x => x.occupyingUnit != null || x.hasSpikes || (!ignoreGasSpaces && x.HasGas)); // can't move to a space with another unit on it

            GridSpace attackPos = null;
            // Ranged attackers take the first move-then-attack position found, checking player
            // units in team order.
            if (IsRangedAttacker) {
                foreach (Unit enemy in UnitManager.instance.team) {
                    if (enemy != null) {
                        attackPos = GetMoveThenAttackPosition(enemy.currentSpace);
                        if (attackPos != null) {
                            break;
                        }
                    }
                }
            }

            // Otherwise the unit moves to the free space nearest the primary target, or stays put
            // when no space is free, so MoveTo always receives a space.
            if (attackPos == null && spacesInRange.Count > 0) {
                attackPos = ClosestSpaceToTargetUnit(spacesInRange);
            }
            
            if (attackPos == null) {
                attackPos = currentSpace;
            }

            MoveTo(attackPos, false);
        }

        public override void InitiateAttackOrder(bool activateRegionIfEmpty = true) {
            GridSpace targetPos = ChooseTarget();
            if (targetPos != null) {
                Attack(targetPos);
            }
            else {
                // With no target in range, the unit ends its orders instead of attacking.
                CompleteOrders();
            }
        }

        public override void TakeHit(Unit attacker, int damage, int pushback)
        {
            // A new chain list starts at the unit hit directly; chained hits run alongside this
            // normal hit, which keeps its pushback.
            if (attacker != null && attacker.stats.AttackChaining) {
                List<Unit> unitsChained = new List<Unit>();
                HandleChaining(attacker, damage, unitsChained);
            }
            base.TakeHit(attacker, damage, pushback);
        }

        public IEnumerator ChainHit(Unit attacker, int damage, List<Unit> chainedUnits) {
            // Each link waits 0.25 s, so the second and third enemies along a chain are hit about
            // 0.25 s and 0.5 s after the first.
            yield return new WaitForSeconds(0.25f);
            HandleChaining(attacker, damage, chainedUnits);
            // Chained hits repeat the original damage with zero pushback and call the base TakeHit
            // directly, so they do not start a new chain.
            base.TakeHit(attacker, damage, 0);
        }

        public bool CanChain(List<Unit> alreadyChainedUnits) {
            // Skips friendly units, sub-units, units that cannot be targeted and units already in
            // the chain.
            return !IsFriendly && !alreadyChainedUnits.Contains(this) && !IsSubUnit && CanTarget();
        }

        private void HandleChaining(Unit attacker, int damage, List<Unit> chainedUnits) {
            chainedUnits.Add(this);
            bool hasAdjacent = false;
            foreach (Unit unit in GridManager.instance.GetAdjacentUnitsToSpace(currentSpace)) {
                if (unit is EnemyUnit && (unit as EnemyUnit).CanChain(chainedUnits)) {
                    // Added before its coroutine starts, so a later neighbour check cannot chain
                    // the same unit twice.
                    chainedUnits.Add(unit);
                    StartCoroutine(DoChainEffect(this, unit));
                    StartCoroutine((unit as EnemyUnit).ChainHit(attacker, damage, chainedUnits));
                    hasAdjacent = true;
                }
            }
            // The end of a chain still plays the effect, with no target unit.
            if (!hasAdjacent) {
                StartCoroutine(DoChainEffect(this, null));
            }
        }

        private IEnumerator DoChainEffect(Unit from, Unit to, bool colorUnit = true) {
            GameObject chainEffect = null;
            // The visual link is skipped in the map battle scene; the sound, tint and pause still
            // run.
            if (SceneLoader.CurrentScene != "flashback_survivor_map_battle") {
                chainEffect = Instantiate(Resources.Load<GameObject>("Prefabs/FlashbackSurvivor/ChainEffect"));
                chainEffect.GetComponent<ChainEffect>().ShowChainBetween(from, to);
            }
            AudioController.Instance.PlaySoundAtLimitedFrequency("glitch", 0.1f, 1, 1, "chaineffect");
            if (colorUnit) {
                from.anim.GetComponent<MaterialSwapper>().SwapColor(Color.black, null, true);
            }
            yield return new WaitForEndOfFrame();
            // At timeScale 0.0001, the scaled wait of 0.2 × 0.0001 s lasts about 0.2 s of real
            // time.
            Time.timeScale = 0.0001f;
            yield return new WaitForSeconds(0.2f * Time.timeScale);
            Time.timeScale = 1f;
            if (chainEffect != null) {
                Destroy(chainEffect);
            }
        }

        protected virtual GridSpace ChooseTarget() {
            List<GridSpace> spacesInAttackRange = GridManager.instance.GetSpacesInCross(currentSpace, stats.AttackRange);

            // The primary target comes first; otherwise the first friendly unit in list order is
            // chosen.
            GridSpace targetSpace = spacesInAttackRange.Find(x =>
                x.occupyingUnit != null && x.occupyingUnit == UnitManager.instance.PrimaryTarget);
            if (targetSpace != null) {
                return targetSpace;
            }
            return spacesInAttackRange.Find(x => x.occupyingUnit != null && x.occupyingUnit.IsFriendly);
        }
        

        protected virtual void ShowAttackRange() {
            // Reach is move range plus attack range, so move 3 and attack 2 highlight a radius of
            // 5.
            var spacesInRange = GridManager.instance.GetSpacesInRadius(currentSpace, stats.AttackRange + stats.MoveRange);
            GridManager.instance.ActivateRegion(spacesInRange, GridSpace.Mode.ShowEnemyRange, this);
        }

        protected override void OnDeath()
        {
            if (SceneLoader.CurrentScene == "flashback_survivor_8" || SceneLoader.CurrentScene == "flashback_survivor_9") {
                AudioController.Instance.PlayRandomSound("Raider_Die_HardCore", false);
            }
            
            // Rolled once per death and kept in the field, because the delayed DropLoot calls read
            // it later.
            scrapDrop = stats.RandomScrapDrop;

            if (scrapDrop > 0) // don't bother with a spawn if there's no scrap to drop
            {
                if (GameData.SurvivorData.HasUpgradeOfType(UpgradeType.BonusScrap))
                {
                    // Scaled by the largest BonusScrap magnitude; RoundToInt rounds halves to
                    // even, so 7 × 1.5 = 10.5 gives 10.
                    scrapDrop = Mathf.RoundToInt(scrapDrop * GameData.SurvivorData.HighestMagnitudeOfUpgradeType(UpgradeType.BonusScrap));
                }
                
                // The payout comes 0.5 s after death; with DuplicateScrap, a glitch plays at 1 s
                // and an equal second payout comes at 1.25 s.
                CustomCoroutine.WaitThenExecute(0.5f, DropLoot);
                if(CheatsHandler.instance.CheatIsActive(CheatType.DuplicateScrap)) {
                    CustomCoroutine.WaitThenExecute(1f, Glitch);
                    CustomCoroutine.WaitThenExecute(1.25f, DropLoot);
                }
            }
        }

        private void DropLoot() {
            DropScrap(scrapDrop);
        }

        private void Glitch() {
            SurvivorCameraController.instance.GetComponent<Animation>().Play("distortiontransition_2");
        }
        
        private void DropScrap(int amount)
        {
            // Scrap is credited even if the unit object has already been destroyed; Unity's null
            // check on this only guards the particle burst.
            ScrapPanel.instance.GainScrap(amount);
            if (this != null)
            {
                GameObject particlePrefab = Instantiate(Resources.Load<GameObject>("Prefabs/FlashbackSurvivor/ScrapBurst"));
                particlePrefab.transform.position = transform.position;
                Destroy(particlePrefab, 5);
                ParticleSystem particle = particlePrefab.GetComponentInChildren<ParticleSystem>();
                particle.GetComponent<Renderer>().sortingOrder = GetComponentInChildren<RecursiveSortingOrder>().LastOrderChange;
                // The particle count matches the amount, capped at 100.
                particle.Emit(Mathf.Min(100,amount));
            }
        }

        protected virtual GridSpace ClosestSpaceToTargetUnit(List<GridSpace> range) {
            Unit primaryTarget = UnitManager.instance.PrimaryTarget;
            // range must not be empty and PrimaryTarget must be set; on a tie the earlier space is
            // kept, because the comparison is strict.
            GridSpace closest = range[0];
            foreach (GridSpace space in range) {
                if (Vector2.Distance(space.transform.position, primaryTarget.currentSpace.transform.position) < 
                    Vector2.Distance(closest.transform.position, primaryTarget.currentSpace.transform.position)) {
                    closest = space;
                }
            }
            return closest;
        }
        
        private IEnumerator ShowGridSelection()
        {
            yield break;
        }
    }
}
