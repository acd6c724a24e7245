/*
 * Two-cell midriff segment of the Vurm boss: each piece links to its otherPiece, keeps that
 * piece's health at or below its own, and never moves or gets pushed. Dying removes the partner
 * and tells the head to queue its next phase.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
    public class VurmMidriffEnemy : EnemyUnit
    {
        /// <summary>
        /// The partner half; its health is synced down to this piece's, and it is removed when this
        /// piece dies.
        /// </summary>
        [Header("Vurm Midriff")]

        public VurmMidriffEnemy otherPiece;

        public VurmHeadEnemy head;

        protected override void Start()
        {
            base.Start();

            SyncStats();
        }

        public override void TakeHit(Unit attacker, int damage, int pushback)
        {
            base.TakeHit(attacker, damage, pushback);

            SyncStats();
        }

        public override bool CanBePushed()
        {
            return false;
        }

        public override string CreateStateCustomData()
        {
            // Writes "flipped" when the x scale is positive; applying it negates the x scale.
            return transform.localScale.x > 0 ? "flipped" : string.Empty;
        }

        public override void ApplyStateCustomData(string customData)
        {
            if (customData == "flipped")
            {
                transform.localScale = new Vector2(transform.localScale.x * -1, transform.localScale.y);
            }
        }

        protected override void InitiateMoveOrder()
        {
            CompleteOrders();
        }

        protected override void OnDeath()
        {
            base.OnDeath();
            otherPiece.Remove(true);

            VurmHeadEnemy vurm = FindObjectOfType<VurmHeadEnemy>();
            if (vurm != null)
            {
                vurm.OnMidriffDestroyed();
            }
        }

        private void SyncStats()
        {
            // Only lowers the partner: with this piece at 3 health and the other at 5, the other
            // drops to 3.
            if(otherPiece.stats.currentHealth > stats.currentHealth)
            {
                otherPiece.stats.currentHealth = stats.currentHealth;
            }
        }
    }
}
