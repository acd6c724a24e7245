/*
 * A lock that projectiles toggle and whose state is saved with the scene. A hit flips it at most
 * once per second, and only while it counts as on screen. Saved state is replayed through the same
 * SetLocked path. SetLocked drives the animator, sounds, sprites, optional materials and colors,
 * and the active state of linked objects. With cannotRelock set, an unlocked lock stays unlocked.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FlashbackSpacemarine
{
    public class DoorLock : ProjectileBreakable
    {
        [Header("Lock")]
        [SerializeField]
        private bool changeMaterials = true;

        [SerializeField]
        private List<GameObject> disableObjects = new List<GameObject>();

        [SerializeField]
        private bool cannotRelock;

        public bool Locked
        {
            get
            {
                return locked;
            }
        }
        private bool locked = true;

        [Header("Visual")]
        [SerializeField]
        private Sprite lockedSprite;
        [SerializeField]
        private Sprite unlockedSprite;

        [SerializeField, ConditionalHide(nameof(changeMaterials))]
        private List<Renderer> materialsToChange;

        [SerializeField, ConditionalHide(nameof(changeMaterials))]
        private Material lockedMat;
        [SerializeField, ConditionalHide(nameof(changeMaterials))]
        private Material unlockedMat;

        [SerializeField]
        private bool changeColors;
        [SerializeField, ConditionalHide(nameof(changeColors))]
        private List<SpriteRenderer> spritesToChangeColor;
        [SerializeField, ConditionalHide(nameof(changeColors))]
        private Color lockedColor;
        [SerializeField, ConditionalHide(nameof(changeColors))]
        private Color unlockedColor;

        [Header("Sound")]
        [SerializeField]
        private string unlockSoundId;
        [SerializeField]
        private string lockSoundId;

        /// <summary>
        /// Starts at zero, so hits during the first second after a level load are ignored.
        /// </summary>
        private float lastHitTime;
        private const float HIT_COOLDOWN = 1f;

        protected override void SetStateData(SceneState.SceneObjectState state)
        {
            // Only the locked flag is stored; everything visual is rebuilt from it when the state
            // is applied.
            state.boolVal = locked;
        }

        public override void ApplyStateData(SceneState.SceneObjectState state)
        {
            SetLocked(state.boolVal);
        }

        /// <summary>
        /// Replaces the base behavior: there is no break trigger or break sound, only the toggle.
        /// </summary>
        public override void OnProjectileHit(RayProjectile projectile)
        {
            // Example: after a toggle at 2.0 s of level time, the next toggle needs a hit after
            // 3.0 s.
            if (Time.timeSinceLevelLoad - lastHitTime > HIT_COOLDOWN && IsOnScreen())
            {
                lastHitTime = Time.timeSinceLevelLoad;
                SetLocked(!locked);
            }
        }

        public void SetLocked(bool locked)
        {
            // Compares the current state, so once unlocked it ignores every later call.
            if (!this.locked && cannotRelock)
            {
                return;
            }

            this.locked = locked;

            animator.SetTrigger(locked ? "lock" : "unlock");

            // Sounds are skipped for the first half second after a scene reload, so state restored
            // by ApplyStateData changes the visuals silently.
            if (SceneStateManager.TimeSinceSceneReload > 0.5f)
            {
                if (locked && !string.IsNullOrEmpty(lockSoundId))
                {
                    AudioController.Instance.PlaySound(lockSoundId);
                }

                if (!locked && !string.IsNullOrEmpty(unlockSoundId))
                {
                    AudioController.Instance.PlaySound(unlockSoundId);
                }
            }

            // Without the include-inactive flag, this covers the lock's own sprite renderers and
            // those on active children. All of them get one sprite, including any also listed for
            // color changes.
            var spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
            foreach (var renderer in spriteRenderers)
            {
                renderer.sprite = locked ? lockedSprite : unlockedSprite;
            }

            if (changeMaterials)
            {
                foreach (var renderer in materialsToChange)
                {
                    renderer.material = locked ? lockedMat : unlockedMat;
                }
            }

            if (changeColors)
            {
                foreach (var s in spritesToChangeColor)
                {
                    s.color = locked ? lockedColor : unlockedColor;
                }
            }

            // Linked objects are shown while locked and hidden once unlocked.
            foreach (var item in disableObjects)
            {
                item.SetActive(locked);
            }
        }
    }
}
