/*
 * An enemy unit in the first-person grid combat that snaps to grid spaces on X and Z while keeping
 * its own height. It slides between positions in a coroutine and orders its rendering by distance
 * to the first-person controller. At start it occupies the nearest grid space. When hit it plays a
 * flesh sound and, if it survives, hands itself to UnitManager for examination. While
 * InGameOptions.Paused is set, its Update skips the base update entirely.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FlashbackSurvivor;

using Random = UnityEngine.Random;

namespace FlashbackFPP
{
    public class EnemyUnit3D : EnemyUnit
    {
        [SerializeField]
        private Animator frontAnim;

        private const float FRONT_ANGLE = 40.0f;

        protected override float MoveSpeed
        {
            get
            {
                // World units per second. DoMoveToPosition turns this into a per-frame fraction of
                // the trip.
                return 8.0f;
            }
        }

        protected override void Start()
        {
            // Replaces the base Start without calling it, so placement on the nearest space is the
            // only start-up work.
            PlaceOnClosestSpace();
        }

        protected override void Update()
        {
            if (InGameOptions.Paused)
                return;

            base.Update();
        }

        public override void PlaceOnClosestSpace()
        {
            PlaceOnSpace(GridManager.instance.ClosestSpaceToRealPos(transform.position, true));
        }

        public override void PlaceOnSpace(GridSpace space)
        {
            OccupySpace(space);
            // Only X and Z come from the space, so the unit keeps its current height. This reads
            // currentSpace, so OccupySpace must have set it first.
            this.transform.position = new Vector3(this.currentSpace.transform.position.x, this.transform.position.y, this.currentSpace.transform.position.z);
        }

        public override void TakeHit(Unit attacker, int damage, int pushback)
        {
            base.TakeHit(attacker, damage, pushback);

            AudioController.Instance.PlaySound("flesh_hit");

            if (!IsDead)
            {
                // Only units still alive are examined after a hit.
                UnitManager.instance.ExamineUnit(this);
            }
        }

        public override IEnumerator DoMoveToPosition(Vector3 pos, bool pushed = false, float moveSpeedMod = 1.0f, bool sortEveryFrame = false, bool setWalkTrigger = true)
        {
            anim.SetWalking(true, 2.25f);
            anim.GetComponent<Animator>().speed = 1.75f * moveSpeedMod;

            // moveTime is the Lerp fraction from originalPos to pos. Each frame adds
            // MoveSpeed*deltaTime*moveSpeedMod/dist, so the trip takes
            // dist/(MoveSpeed*moveSpeedMod) seconds. For example, 4 units at speed 8 with mod 1
            // takes 0.5 s.
            float moveTime = 0.0f;
            Vector3 originalPos = this.transform.position;
            float dist = Vector3.Distance(pos, originalPos);

            // The target takes the starting Y, so movement is purely horizontal.
            pos = new Vector3(pos.x, originalPos.y, pos.z);
            // If the start is already within 0.1 of the target, the loop never runs. The move then
            // snaps straight to the target.
            while(Vector3.Distance(pos, this.transform.position) > 0.1f)
            {
                moveTime += (1.0f / dist) * MoveSpeed * Time.deltaTime * moveSpeedMod;
                this.transform.position = Vector3.Lerp(originalPos, pos, moveTime);

                if(sortEveryFrame)
                {
                    SetSortingOrder(this.transform);
                }

                yield return new WaitForEndOfFrame();
            }

            // Snaps exactly onto the target, because the loop stops up to 0.1 short. Then it
            // restores normal animator speed.
            this.transform.position = pos;
            anim.GetComponent<Animator>().speed = 1.0f;
            anim.SetWalking(false, 2.25f);

            yield break;
        }

        protected override void PlayDamageSplash(int damage)
        {
            DamageSplash splash = DamageSplash.CreateSplash(SplashType.DamageBuff, damage.ToString(), this.transform.position, this.transform, true);
            // The splash is parented to the unit, sits 1.5 above its origin and is turned 180
            // degrees about Y relative to it.
            splash.transform.localPosition = new Vector3(0.0f, 1.5f, 0.0f);
            splash.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
        }

        protected override GridSpace ClosestSpaceToTargetUnit(List<GridSpace> range)
        {
            Unit target = UnitManager.instance.PrimaryTarget;

            // Starts from range[0], so range must not be empty.
            GridSpace closestSpace = range[0];
            Vector2 targetPos = CustomMath.ConvertToXZ(target.currentSpace.transform.position);
            foreach (GridSpace space in range)
            {
                Vector2 spacePos = CustomMath.ConvertToXZ(space.transform.position);
                Vector2 closestSpacePos = CustomMath.ConvertToXZ(closestSpace.transform.position);

                // The strict comparison means that on equal distances the earlier space in range
                // is kept.
                if (Vector2.Distance(spacePos, targetPos) < Vector2.Distance(closestSpacePos, targetPos))
                {
                    closestSpace = space;
                }
            }

            return closestSpace;
        }

        protected override void SetSortingOrder(Transform t)
        {
            // Order is -10 times the rounded distance to the player. At 3.4 units that gives -30
            // and at 7 units -70, so nearer units get the higher order and draw in front.
            int tileMapOrder = -10 * Mathf.RoundToInt(Vector3.Distance(this.transform.position, FirstPersonController.instance.transform.position));
            RecursiveSortingOrder sortingOrder = GetComponentInChildren<RecursiveSortingOrder>();
            if (sortingOrder != null)
            {
                sortingOrder.SetSortingOrder(tileMapOrder, "UI");
            }
        }
    }
}
