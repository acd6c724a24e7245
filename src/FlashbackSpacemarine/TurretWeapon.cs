/*
 * A turret-mounted weapon found under a TurretVolume, whose shield lets RayProjectile pass bullets
 * fired by this turret's holder. Dropping it only marks it unequipped and hides the laser,
 * reloading refills the clip at once, and each shot spins up a barrel animation that winds down
 * over time.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class TurretWeapon : Weapon
    {
        [Header("Turret")]
        [SerializeField]
        private Transform shield;

        [SerializeField]
        private AnimatingSprite barrelSprite;

        private TurretVolume volume;

        public TurretVolume Volume
        {
            get { return volume; }
        }

        private float barrelSpinSpeed;

        private const float MAX_SPIN_SPEED = 20;

        public override bool DoSaveLoad
        {
            get
            {
                return false;
            }
        }

        public override bool ForceNearCarry
        {
            get
            {
                return true;
            }
        }

        private void Start()
        {
            volume = GetComponentInParent<TurretVolume>();
        }

        protected override void Update()
        {
            if (InGameOptions.Paused) return;

            base.Update();

            HandleBarrelSpin();
        }

        public bool TransformIsShield(Transform t)
        {
            return t == shield;
        }

        public override void Drop()
        {
            _equipped = false;
            _lastUnequipTime = Time.time;
            SetLaserSightEnabled(false);
        }

        public override void Reload()
        {
            _loadedAmmo = ClipSize;
        }

        protected override void SingleShot(Humanoid shooter, Vector3 trajectory)
        {
            base.SingleShot(shooter, trajectory);

            // Each shot adds 3, up to a cap of 20; decaying at 7.5 per second, a single shot's
            // spin stops after 0.4 seconds.
            barrelSpinSpeed += 3;
            if (barrelSpinSpeed > MAX_SPIN_SPEED)
            {
                barrelSpinSpeed = MAX_SPIN_SPEED;
            }
        }

        private void HandleBarrelSpin()
        {
            barrelSpinSpeed -= 7.5f * Time.deltaTime;

            if (barrelSpinSpeed <= 0)
            {
                barrelSpinSpeed = 0;
                barrelSprite.enabled = false;
            }
            else
            {
                // Faster spin gives a smaller animSpeed value: a speed of 20 sets 0.05, and a
                // speed of 3 sets about 0.33.
                barrelSprite.animSpeed = 1.0f / barrelSpinSpeed;
                barrelSprite.enabled = true;
            }
        }
    }
}
