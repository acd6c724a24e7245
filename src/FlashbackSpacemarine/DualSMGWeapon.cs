/*
 * Runs a pair of submachine guns that fire in turn from a left and a right muzzle, switching sides
 * after every shot in SingleShot. Holding AltClick turns on split shooting, which plays a
 * side-firing animation and raises BaseDamage by 25% over the value cached in Start. Releasing
 * AltClick or pressing Confirm goes back to the front stance and the cached damage.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class DualSMGWeapon : Weapon
    {
        [Header("Dual SMG's")]
        [SerializeField]
        private SpriteRenderer leftSMG;

        [SerializeField]
        private SpriteRenderer rightSMG;

        [SerializeField]
        private Transform leftBulletSpawnPos;

        [SerializeField]
        private Transform rightBulletSpawnPos;

        private bool shootFromLeft;

        private bool splitShooting;

        /// <summary>
        /// Damage captured in Start; split mode always scales from this value, so toggling many
        /// times never compounds the multiplier.
        /// </summary>
        private float regularModeDamage;

        private const float SPLIT_SHOOT_DAMAGE_MODIFIER = 1.25f;

        public bool SplitShooting
        {
            get { return splitShooting; }
        }

        private void Start()
        {
            regularModeDamage = BaseDamage;
        }

        public override Vector3 ProjectileSpawnPosition
        {
            get
            {
                return shootFromLeft ? leftBulletSpawnPos.position : rightBulletSpawnPos.position;
            }
        }

        private void SetSplitShooting(bool splitShooting)
        {
            this.splitShooting = splitShooting;
            GetComponent<Animator>().SetTrigger(splitShooting ? "shoot side" : "shoot front");
            // For example, a cached 8 becomes 10 in split mode and 8 again when split mode ends.
            BaseDamage = regularModeDamage * (splitShooting ? SPLIT_SHOOT_DAMAGE_MODIFIER : 1);
        }

        protected override void Update()
        {
            if (InGameOptions.Paused) return;

            base.Update();

            if (Input.GetButtonDown("AltClick"))
            {
                SetSplitShooting(true);
            }
            else if (Input.GetButtonUp("AltClick") || Input.GetButtonDown("Confirm"))
            {
                SetSplitShooting(false);
            }
        }

        protected override Vector2 GetTrajectory()
        {
            // The aim runs from the active gun's sprite to its muzzle, then is turned about the z
            // axis by a random angle in degrees between -Spread and Spread.
            Vector2 sourcePosition = shootFromLeft ? leftSMG.transform.position : rightSMG.transform.position;

            Vector2 angle = Quaternion.AngleAxis(Random.Range(-Spread, Spread), Vector3.forward) * (ProjectileSpawnPosition - (Vector3)sourcePosition).normalized;

            return angle;
        }

        protected override void SingleShot(Humanoid shooter, Vector3 trajectory)
        {
            base.SingleShot(shooter, trajectory);
            shootFromLeft = !shootFromLeft;
        }
    }
}
