using UnityEngine;

namespace FlashbackSpacemarine
{
    /// <summary>
    /// Lets the player pick up the weapon it sits on by clicking it, once the weapon lies loose,
    /// within reach and has not just been dropped.
    /// </summary>
    public class WeaponInteractable : SpacemarineInteractable
    {
        private Weapon weapon;

        [SerializeField]
        private float pickupRange = 3f;

        private const float PICKUP_DELAY_AFTER_DROP = 0.5f;

        private bool wasEquipped;
        private float unequipTime;

        private void Awake()
        {
            weapon = GetComponentInParent<Weapon>();
        }

        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            // Weapon keeps its drop time to itself, so the drop is seen here as the change.
            if (wasEquipped && !weapon.Equipped)
            {
                unequipTime = Time.time;
            }
            wasEquipped = weapon.Equipped;

            weapon.SetPickupHintShown(IsCurrentFocus && CanPickup());
        }

        public bool CanPickup()
        {
            return !weapon.Equipped
                && Player.instance != null
                && Time.time - unequipTime > PICKUP_DELAY_AFTER_DROP
                && Vector2.Distance(Player.instance.transform.position, weapon.transform.position) <= pickupRange;
        }

        public override CursorType GetInteractionType()
        {
            return CanPickup() ? CursorType.Pickup : CursorType.Default;
        }

        public override void OnCursorSelectStart()
        {
            if (CanPickup())
            {
                Player.instance.Humanoid.PickupWeapon(weapon);
                weapon.SetPickupHintShown(false);
            }
        }
    }
}
