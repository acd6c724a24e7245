/*
 * Draws a HUD panel for a target humanoid, which defaults to the player. A unit frame sits at the
 * target's screen position, and an info frame is offset according to the aim direction, with a
 * line joining the two. The panel also shows a health bar, an ammo grid with one image per round,
 * a reload bar, and a status bar for turret exit or sword charge. LateUpdate runs the four updates
 * in order on every unpaused frame. Frame positioning runs first because it can fill in the target
 * the other updates read.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using FlashbackUtils;
using TeamUtility.IO;

namespace FlashbackSpacemarine
{
    public class SquadmemberUI : MonoBehaviour
    {
        public static SquadmemberUI instance;

        public Humanoid target;

        [SerializeField] Camera uiCamera;

        [Header("Panels")]
        [SerializeField] LineRenderer connectingLine;
        [SerializeField] Transform unitFrame;
        [SerializeField] Transform infoFrame;

        [Header("Status")]
        [SerializeField] Transform statusBar;
        [SerializeField] LerpScale textScaler;
        [SerializeField] TMPro.TextMeshPro statusText;

        [Header("Health")]
        [SerializeField] Transform healthBarTopLayer;

        [Header("Ammo")]
        [SerializeField] GridLayoutGroup ammoGrid;
        [SerializeField] GameObject bulletObj;
        [SerializeField] SpriteRenderer weaponIcon;
        [SerializeField] Color spentAmmoColor;
        [SerializeField] Material defaultMaterial;
        [SerializeField] Material spentMaterial;

        [SerializeField] Transform reloadBar;
        [SerializeField] TMPro.TextMeshPro ammoText;

        /// <summary>
        /// These hold the weapon and ammo count from the last frame, so weapon switches and reloads
        /// can be detected.
        /// </summary>
        Weapon previousTargetWeapon;
        int previousAmmo;

        List<Image> bullets = new List<Image>();

        /// <summary>
        /// Scaled by the weapon's uiAmmoScale. Spacing is scaled only on x.
        /// </summary>
        readonly Vector2 BASE_AMMO_CELL_SIZE = new Vector2(0.05f, 0.17f);
        readonly Vector2 BASE_AMMO_SPACING = new Vector2(0.02f, 0.06f);

        /// <summary>
        /// infoPosition eases toward intendedInfoPosition each frame.
        /// </summary>
        Vector2 infoPosition;
        Vector2 intendedInfoPosition;

        bool simpleMode;

        /// <summary>
        /// This y scale represents a full bar for health, reload and status.
        /// </summary>
        const float MAX_HP_SCALE = 1.74f;

        Animation anim;

        void Awake()
        {
            instance = this;
            anim = GetComponent<Animation>();
        }
        /// <summary>
        /// Simple mode pins the info frame to a fixed offset and skips the ammo display.
        /// </summary>
        public void SetSimpleMode(bool simpleMode)
        {
            this.simpleMode = simpleMode;
            GetComponent<Animation>().Play(simpleMode ? "squadmemberui_open_simple" : "squadmemberui_open");
        }

        public void ShowSplitShootPrompt(bool show)
        {
            GetComponent<Animation>().Play(show ? "squadmemberui_splitshootprompt" : "squadmemberui_switchweapon");
        }

        /// <summary>
        /// Rebuilds the grid with one image per round in the clip, after setting the template's
        /// sprite so the clones use it. A null weapon leaves the old bullets in place. Example: a
        /// uiAmmoScale of 2 gives a cell size of (0.1, 0.34) and a spacing of (0.04, 0.06).
        /// </summary>
        void DisplayWeaponInfo(Weapon weapon)
        {
            if(weapon != null)
            {
                foreach(var bullet in bullets)
                {
                    Destroy(bullet.gameObject);
                }
                bullets.Clear();

                bulletObj.GetComponent<Image>().sprite = weapon.uiAmmoIcon;
                for(int i = 0; i < weapon.ClipSize; i++)
                {
                    var bullet = Instantiate(bulletObj);
                    bullet.SetActive(true);
                    bullet.transform.SetParent(ammoGrid.transform);
                    bullets.Add(bullet.GetComponent<Image>());
                }

                ammoGrid.cellSize = BASE_AMMO_CELL_SIZE * weapon.uiAmmoScale;
                ammoGrid.spacing = new Vector2(BASE_AMMO_SPACING.x * weapon.uiAmmoScale, BASE_AMMO_SPACING.y);
            }
        }
        void UpdateFramesPositions()
        {
            if(target == null)
            {
                target = Player.instance.Humanoid;
            }

            // With no active target or no equipped weapon, all three frames are hidden and
            // positioning stops for this frame.
            if (target == null || ReferenceEquals(target, null) || !target.isActiveAndEnabled || target.EquippedWeapon == null)
            {
                unitFrame.gameObject.SetActive(false);
                infoFrame.gameObject.SetActive(false);
                connectingLine.gameObject.SetActive(false);
                return;
            }

            float infoOffsetX = 0;
            float infoOffsetY = 0;
            Camera mainCam = SpacemarineCameraController.instance.GetComponent<Camera>();

            Vector2 targetPosition = target.transform.position;
            Vector2 targetLookPosition = target.LookPosition;

            // The target's world position goes through the main camera's viewport into the UI
            // camera's world space, so the frame lines up with the target on screen.
            Vector2 frameViewportPosition = mainCam.WorldToViewportPoint(targetPosition);
            Vector2 worldFramePosition = uiCamera.ViewportToWorldPoint(frameViewportPosition);
            
            unitFrame.transform.position = worldFramePosition + (simpleMode ? Vector2.zero : Vector2.up * 0.75f);


            float angle = CustomMath.GetAngleOnCircle(targetPosition, targetLookPosition) * Mathf.Rad2Deg;
            CustomMath.Quadrant quadrant = CustomMath.GetQuadrant(targetPosition, targetLookPosition);

            switch(quadrant - 1)
            {
                case CustomMath.Quadrant.TopRight:
                    infoOffsetX = -1.25f;
                    infoOffsetY = -0.5f;
                    break;
                case CustomMath.Quadrant.TopLeft:
                    infoOffsetX = 1.25f;
                    infoOffsetY = -0.5f;
                    break;
                case CustomMath.Quadrant.BottomLeft:
                case CustomMath.Quadrant.BottomRight:
                    // In this branch only x is set, and it falls linearly with the angle: 180°
                    // gives 0.375, 270° gives 0, and 360° gives -0.375.
                    infoOffsetX = (1f - ((angle - 180f) / 180f) - 0.5f) * 0.75f;
                    break;
            }
            var camtrans = SpacemarineCameraController.instance.UICamera;
            // Measures from the UI camera's top edge down to the info frame's current position,
            // minus a 2.5-unit margin. A negative result replaces the y offset and moves the frame
            // down by that amount.
            float distFromBottom = camtrans.transform.position.y + camtrans.orthographicSize - infoFrame.transform.position.y - 2.5f;
            if (distFromBottom < 0)
            {
                infoOffsetY = distFromBottom;
            }

            if (simpleMode)
            {
                intendedInfoPosition = new Vector2(1.95f, -2f);
            }
            else
            {
                intendedInfoPosition = new Vector2(infoOffsetX, infoOffsetY);
            }

            // This frame-rate-dependent smoothing covers about 13% of the remaining gap per frame
            // at 60 fps.
            infoPosition = Vector2.Lerp(infoPosition, intendedInfoPosition, Time.deltaTime * 8);
            infoFrame.transform.position = worldFramePosition + (Vector2.up * 2f) + infoPosition;

            connectingLine.SetPositions(new[] { unitFrame.position, infoFrame.position});
        }

        void UpdateHealthDisplay()
        {
            if(target != null)
            {
                Hittable targetHealth = target.GetComponent<Hittable>();
                // Example: at half health the bar's y scale is 0.87, and its colour is halfway
                // from white to red.
                float normalizedValue = MAX_HP_SCALE * targetHealth.NormalizedHealth;
                healthBarTopLayer.transform.localScale = new Vector2(healthBarTopLayer.transform.localScale.x, normalizedValue);
                healthBarTopLayer.GetComponent<SpriteRenderer>().color = Color.Lerp(Color.white, Color.red, 1f - targetHealth.NormalizedHealth);
            }
        }
        void UpdateAmmoDisplay()
        {
            if (simpleMode)
                return;

            bool newWeapon = false;
            if (target.EquippedWeapon != previousTargetWeapon)
            {
                DisplayWeaponInfo(target.EquippedWeapon);
                previousTargetWeapon = target.EquippedWeapon;
                newWeapon = true;

                // The switch animation is skipped during the first second after a level loads, so
                // the initial weapon assignment does not play it.
                if(Time.timeSinceLevelLoad > 1)
                {
                    anim.Stop();
                    anim.Play("squadmemberui_switchweapon");
                }
            }

            if(target.EquippedWeapon != null)
            {
                weaponIcon.sprite = target.EquippedWeapon.uiIcon;
                ammoText.text = target.EquippedWeapon.LoadedAmmo.ToString();

                // Example: ClipSize 6 with 4 loaded marks the first two images as spent.
                int bulletsMissing = target.EquippedWeapon.ClipSize - target.EquippedWeapon.LoadedAmmo;
                for (int i = 0; i < bullets.Count; i++)
                {
                    bullets[i].color = (i < bulletsMissing) ? spentAmmoColor : Color.white;
                    bullets[i].material = (i < bulletsMissing) ? spentMaterial : defaultMaterial;
                }

                // A rise in loaded ammo counts as a reload only when the weapon did not change
                // this frame and no animation is playing.
                if(target.EquippedWeapon.LoadedAmmo > previousAmmo && !newWeapon && !anim.isPlaying)
                {
                    //Some reload happened
                    anim.Play("squadmemberui_reload");
                }

                previousAmmo = target.EquippedWeapon.LoadedAmmo;

                reloadBar.transform.localScale = new Vector2(reloadBar.transform.localScale.x, MAX_HP_SCALE * target.EquippedWeapon.NormalizedReloadTime);
            }
        }

        void UpdateStatusDisplay()
        {
            float normalizedDisplayValue = 0;
            string statusString = string.Empty;
            // Always reads the player's weapon, even when the target is a squad member.
            Weapon weapon = Player.instance.Humanoid.EquippedWeapon;
            if (weapon != null)
            {
                TurretWeapon turret = weapon.GetComponent<TurretWeapon>();
                if (turret != null && turret.Volume != null)
                {
                    if (turret.Volume.PlayerExitProgress > 0.05f)
                    {
                        statusString = Localization.LocalizeText("EXIT TURRET", false);
                        normalizedDisplayValue = turret.Volume.PlayerExitProgress;
                    }
                }

                // When both apply, the sword check runs after the turret check and overwrites its
                // text and value.
                PowerSwordWeapon sword = weapon.GetComponent<PowerSwordWeapon>();
                if (sword != null)
                {
                    if (sword.ChargeProgress > 0.2f)
                    {
                        normalizedDisplayValue = sword.ChargeProgress;
                        statusString = Localization.LocalizeText(sword.ChargeProgress >= 1 ? "CHARGED" : "CHARGING", false).ToUpper();
                    }
                }
            }

            // An empty status string collapses the text to zero height. The bar's height is the
            // progress times 1.74 times 1.1.
            textScaler.Scale = new Vector2(1, string.IsNullOrEmpty(statusString) ? 0 : 1);
            statusBar.localScale = new Vector2(statusBar.localScale.x, normalizedDisplayValue * MAX_HP_SCALE * 1.1f);
            statusText.text = statusString;
        }
        void LateUpdate()
        {
            if (InGameOptions.Paused)
                return;

            UpdateFramesPositions();
            UpdateHealthDisplay();
            UpdateAmmoDisplay();
            UpdateStatusDisplay();
        }

    }
}
