/*
 * The player's unit in the first-person grid combat, whose movement is carried out by
 * FirstPersonController. Placement snaps X and Z to the nearest grid space. RefreshUnit selects
 * the unit and starts a move order, and paths are walked space by space through the controller.
 * Attacks fire the shotgun, aim the view at the target and shake the camera. Death is handed to
 * FPPScene4.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FlashbackSurvivor;

using Random = UnityEngine.Random;

namespace FlashbackFPP
{
    public class PlayerUnit3D : Unit
    {
        [SerializeField]
        private Animator shotgunAnim;

        /// <summary>
        /// True during MoveAlongPath. GridSpace3D reads it to ignore clicks while walking.
        /// </summary>
        public bool Moving
        {
            get;
            set;
        }

        protected override void Start()
        {
            PlaceOnClosestSpace();
        }

        public override void PlaceOnClosestSpace()
        {
            PlaceOnSpace(GridManager.instance.ClosestSpaceToRealPos(transform.position, true));
        }

        public override void PlaceOnSpace(GridSpace space)
        {
            OccupySpace(space);
            // Only X and Z come from the space, so the unit keeps its height.
            this.transform.position = new Vector3(this.currentSpace.transform.position.x, this.transform.position.y, this.currentSpace.transform.position.z);
        }

        public override void TakeHit(Unit attacker, int damage, int pushback)
        {
            base.TakeHit(attacker, damage, pushback);

            if (!IsDead)
            {
                UnitManager.instance.ExamineUnit(this);
            }
        }

        public override void RefreshUnit()
        {
            base.RefreshUnit();

            UnitManager.instance.SelectUnit(this);

            InitiateMoveOrder();
        }

        public override void CompleteOrders()
        {
            base.CompleteOrders();

            // Outside combat there is no UnitManager, so no turn is skipped.
            if (UnitManager.instance != null)
            {
                UnitManager.instance.SkipPlayerTurn();
            }
        }

        protected override void StartAttackAnimation(GridSpace gridSpace)
        {
            this.shotgunAnim.SetTrigger("fire");
            // The body's attack reports AttackAnimationComplete when the shot lands.
            anim.Attack(gridSpace, IsRangedAttacker);

            // Aims 1.8 units above the target unit's position, which needs an occupying unit on
            // gridSpace.
            FirstPersonController.instance.ForceLookTarget(gridSpace.occupyingUnit.transform.position + Vector3.up * 1.8f);
        }

        protected override void AttackAnimationComplete()
        {
            base.AttackAnimationComplete();
            FPPCameraController.instance.ShakeCamera(0.3f, 0.1f, 15f, 0.2f);

            // Releases the aim set in StartAttackAnimation.
            FirstPersonController.instance.ClearLookTarget();

            AudioController.Instance.FadeLoopIfNotPlaying("survivor_hardcoremode", 1f);
        }

        protected override void PlayHitAnimation()
        {
            AudioController.Instance.PlaySound("flesh_hit");
            FPPCameraController.instance.Effects.FadeIn(TextColorUtil.RED_COLOR, 0.1f, true);
            FPPCameraController.instance.ShakeCamera(0.04f, 0.05f, float.MaxValue, 0.5f);
        }

        public override void Die(bool doAnimation = true)
        {
            // The base Die isn't called. Death is left entirely to the scene, which must be an
            // FPPScene4.
            var scene = FPPScene.instance as FPPScene4;
            scene.OnPlayerDeath();
        }

        protected override IEnumerator MoveAlongPath(List<GridSpace> path)
        {
            this.Moving = true;

            foreach (GridSpace space in path)
            {
                // The controller takes the space's X and Z as a 2D target.
                Vector2 spacePos2D = new Vector2(space.transform.position.x, space.transform.position.z);
                // Each step waits for the previous one to finish.
                yield return StartCoroutine(FirstPersonController.instance.DoMoveToPosition(spacePos2D));
            }

            EndPathMovement();

            // The turn only ends on its own when no enemy is in range, so it stays open otherwise.
            if(!EnemiesInRange())
            {
                CompleteOrders();
            }

            // Cleared last, so Moving is still true while CompleteOrders runs.
            Moving = false;
        }
    }
}
