/*
 * Tail piece of the Vurm boss that can't be targeted or damaged and hides between turns. On a move
 * order it emerges, waits one second, then runs the base movement. Each space it steps on loses
 * its gas, and movement can stop early on a mine. It keeps a base-chosen target only if its
 * occupant is the UnitManager's primary target, and its snout particles emit only while it moves
 * through gas.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
    public class VurmTailEnemy : EnemyUnit
    {
        [SerializeField]
        private ParticleSystem snoutParticles;

        protected override float MoveSpeed => 6f;

        bool spaceHadMine;
        bool spaceWasOccupied;

        protected override void Start()
        {
            base.Start();
            anim.GetComponent<Animator>().SetTrigger("hide");
        }

        protected override void Update()
        {
            // Pausing skips base.Update as well, so the whole unit freezes, not just the
            // particles.
            if (InGameOptions.Paused)
            {
                return;
            }

            base.Update();

            var em = snoutParticles.emission;
            em.enabled = state == State.Moving && currentSpace != null && currentSpace.HasGas;
        }

        protected override void TakeDamage(int damage)
        {
            // tail doesn't take damage
        }

        protected override void InitiateMoveOrder()
        {
            anim.GetComponent<Animator>().SetTrigger("emerge");
            // The state changes at once, before the one-second delay that lets the emerge
            // animation play.
            state = State.MoveOrderChosen;

            CustomCoroutine.WaitThenExecute(1f, base.InitiateMoveOrder);
        }

        protected override void OnStepOnSpace(GridSpace space)
        {
            space.ClearGas(false);
            spaceHadMine = space.HasMine;
            spaceWasOccupied = space.occupyingUnit != null;
        }

        protected override bool EndMovementMidPath()
        {
            // Never stops on an occupied space; otherwise stops where the base would, or on a cell
            // that had a mine.
            return !spaceWasOccupied && (base.EndMovementMidPath() || spaceHadMine);
        }

        protected override GridSpace ChooseTarget()
        {
            // After stepping on a mine, it picks no target.
            if (spaceHadMine)
            {
                return null;
            }

            GridSpace target = base.ChooseTarget();
            if (target != null && target.occupyingUnit == UnitManager.instance.PrimaryTarget)
            {
                return target;
            }
            else
            {
                return null;
            }
        }

        public override void CompleteOrders()
        {
            base.CompleteOrders();
            // An unconsumed emerge trigger is reset so it cannot replay after hiding.
            anim.GetComponent<Animator>().ResetTrigger("emerge");
            anim.GetComponent<Animator>().SetTrigger("hide");
        }

        public override bool CanTarget()
        {
            return false;
        }
    }
}
