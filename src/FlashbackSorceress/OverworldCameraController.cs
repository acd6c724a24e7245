/*
 * Overworld camera singleton that moves between framing targets. Camera volumes report when the
 * player enters or leaves them. The controller remembers the current and previous volume, takes
 * zoom, follow mode, audio cutoff, vignette and mist targets from the current one, and restarts a
 * shared moveTimer. FixedUpdate eases position and orthographic size from previousPosition toward
 * intendedPosition along motionSmoothCurve, evaluated at moveTimer. Once an encounter zoom starts,
 * it hands position and zoom to the base class's lerps instead. Each unpaused step it also applies
 * an optional vertical sway and blends the vignette intensity and mist alpha toward their targets.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace FlashbackSorceress
{
    public class OverworldCameraController : CameraController
    {
        private enum Mode
        {
            Volumes,
            FreeFollow
        }

        /// <summary>
        /// Assigned in Awake, so the most recently awakened controller is the one that other
        /// scripts reach.
        /// </summary>
        public static OverworldCameraController instance;

        [Header("Overworld Parameters")]
        public Camera UICamera;
        /// <summary>
        /// Also copied into the base moveSpeed in Awake. In FixedUpdate it scales how fast
        /// moveTimer grows: speed 0.5 advances it by 2.0 per second, so a curve spanning 0 to 1 is
        /// crossed in 0.5 seconds.
        /// </summary>
        [SerializeField] private float speed = 0;
        [SerializeField] private AnimationCurve motionSmoothCurve = null;

        [SerializeField] private MeshRenderer mist1 = null;
        [SerializeField] private MeshRenderer mist2 = null;

        [SerializeField] private bool cameraVerticalSway = false;

        //internal
        private float swayMovementDelta = 0;

        /// <summary>
        /// Kept so that leaving the current volume can fall back to the one entered before it.
        /// </summary>
        private OverworldCameraVolume previousCamVolume;
        private OverworldCameraVolume currentCamVolume;

        /// <summary>
        /// Set by both zoom methods and never cleared in this class; from then on FixedUpdate
        /// ignores volume mode and uses the base lerps.
        /// </summary>
        private bool encounterStarted = false;

        private float moveTimer = 0;

        /// <summary>
        /// Target intensity; the effect's actual intensity is eased toward it in FixedUpdate.
        /// </summary>
        private float intendedVignetting = 0.00f;

        private float currentMist = 0.0f;
        private float intendedMist = 0.0f;

        public OverworldCameraVolume CurrentVolume
        {
            get { return currentCamVolume; }
        }

        private const float DEFAULT_VIGNETTING = 0.17f;

        /// <summary>
        /// Start point of each eased move. It is reset to the camera's position on every volume
        /// entry, while EnterVolume resets moveTimer to 0, so each move starts from wherever the
        /// camera is.
        /// </summary>
        private Vector2 previousPosition;

        /// <summary>
        /// One-shot request that is cleared on the next volume entry whether or not the snap
        /// happened.
        /// </summary>
        private bool snapToNextVolume = false;

        private Mode mode = Mode.Volumes;

        private void Awake()
        {
            instance = this;

            // The base lerp speed starts at the inspector value; encounter mode overrides it with
            // 1.5.
            moveSpeed = speed;

            previousPosition = transform.position;
            intendedPosition = transform.position;

            Effects.FadeIn(Color.black, 0.5f, true);
        }

        public void ZoomIntoEncounter()
        {
            SetZoom(2.0f, 2.0f);
            // Targets a point one unit above the player.
            this.intendedPosition = (Vector2)OverworldPlayerController.instance.transform.position + Vector2.up;
            encounterStarted = true;
        }

        public void ZoomIntoRoom()
        {
            SetZoom(3.0f, 0.1f);
            encounterStarted = true;
        }

        public void OnEnterCameraVolume(OverworldCameraVolume volume)
        {
            // The previous volume changes only when the volume actually changes, so re-entering
            // the same volume does not overwrite the fallback with itself.
            if (currentCamVolume != volume)
            {
                previousCamVolume = currentCamVolume;
            }
            currentCamVolume = volume;
            EnterVolume(currentCamVolume);

            if (this.snapToNextVolume)
            {
                // A snap only happens within the first second after the level loads; later
                // requests are cleared without snapping.
                if (Time.timeSinceLevelLoad < 1)
                {
                    this.MoveDirectlyToIntendedPosition();
                }
                this.snapToNextVolume = false;
            }

            // Recorded after any snap, so the next eased move starts from the snapped position.
            this.previousPosition = transform.position;
        }

        public void OnExitCameraVolume(OverworldCameraVolume volume)
        {
            // Only leaving the current volume matters, and with no previous volume the camera
            // stays put. For example, after entering A then B, leaving B re-enters A, which makes
            // B the previous volume.
            if (currentCamVolume == volume && previousCamVolume != null)
            {
                OnEnterCameraVolume(previousCamVolume);
            }
        }

        public void SnapToNextVolume()
        {
            this.snapToNextVolume = true;
        }

        private void EnterVolume(OverworldCameraVolume volume)
        {
            SetZoom(volume.zoom, 2.0f);

            // Free follow sets no fixed target here; FixedUpdate takes the player's position as
            // the target each step.
            if (volume.freeFollowMode)
            {
                mode = Mode.FreeFollow;
            }
            else
            {
                mode = Mode.Volumes;
                this.intendedPosition = (Vector2)volume.transform.position;
                // Camera shakes are centred on the volume's position.
                this.shakeCenterPosition = this.intendedPosition;
            }

            if (volume.audioCutoff)
            {
                // Volumes with audioCutoff set the loop cutoff to 450, and all others set it to
                // float.MaxValue.
                AudioController.Instance.SetLoopCutoff(450);
            }
            else
            {
                AudioController.Instance.SetLoopCutoff(float.MaxValue);
            }

            // A vignetting value between 0 and 2 scales 0.17, giving targets from 0 to 0.34; for
            // example, 1 gives 0.17.
            this.intendedVignetting = volume.vignetting * DEFAULT_VIGNETTING;
            this.intendedMist = volume.mistEffect;
            this.moveTimer = 0;
        }

        private void FixedUpdate()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            // In encounter mode the volume logic is skipped, and the base class lerps run at a
            // fixed speed of 1.5.
            if (encounterStarted)
            {
                moveSpeed = 1.5f;

                LerpPosition();
                LerpZoom();
            }
            else
            {
                switch (mode)
                {
                    case Mode.Volumes:
                        this.moveTimer += Time.fixedDeltaTime * this.speed * 4.0f;

                        Vector2 actualPosition = Vector2.Lerp(this.previousPosition, this.intendedPosition, this.motionSmoothCurve.Evaluate(this.moveTimer));
                        this.transform.position = new Vector3(actualPosition.x, actualPosition.y, this.transform.position.z);
                        break;
                    case Mode.FreeFollow:
                        // The target moves with the player each step and is passed through
                        // BoundIntendedPosition, while previousPosition stays where the volume was
                        // entered, so the lerp runs from that fixed start toward a moving target.
                        this.intendedPosition = OverworldPlayerController.instance.transform.position;
                        BoundIntendedPosition();

                        this.moveTimer += Time.fixedDeltaTime * this.speed * 4.0f;

                        actualPosition = Vector2.Lerp(this.previousPosition, this.intendedPosition, this.motionSmoothCurve.Evaluate(this.moveTimer));
                        this.transform.position = new Vector3(actualPosition.x, actualPosition.y, this.transform.position.z);
                        break;
                }

                var camera = this.GetComponent<Camera>();
                // The same curve value drives size, vignette and mist, so they all settle on the
                // timing of the current move.
                camera.orthographicSize = Mathf.Lerp(camera.orthographicSize, this.intendedSize, this.motionSmoothCurve.Evaluate(this.moveTimer));
            }

            if (cameraVerticalSway)
            {
                swayMovementDelta += Time.fixedDeltaTime * 1.0f;

                // Sway amplitude is 0.15 and drops to 0.05 once "IrvingBattleCompleted" is set.
                // Because the sine is taken of elapsed seconds, one full sway takes about 6.28
                // seconds.
                float amplitude = GameData.SorceressData.HasFlag("IrvingBattleCompleted") ? 0.05f : 0.15f;
                float verticalOffset = Mathf.Sin(swayMovementDelta) * amplitude;
                // Writes the local y directly, replacing it on every step while sway is on.
                transform.localPosition = new Vector3(transform.localPosition.x, verticalOffset, transform.localPosition.z);
            }

            // Applied every step in this scene once the flag is set, so these values override the
            // vignette and mist targets taken from volumes.
            if (SceneLoader.CurrentScene == "flashback_sorceress_1" && GameData.SorceressData.HasFlag("VallamirReleased"))
            {
                intendedVignetting = 0.20f;
                intendedMist = 0.1f;
            }

            var vignette = this.GetComponent<VignetteAndChromaticAberration>();
            vignette.intensity = Mathf.Lerp(vignette.intensity, this.intendedVignetting, this.motionSmoothCurve.Evaluate(this.moveTimer));
            
            this.currentMist = Mathf.Lerp(this.currentMist, this.intendedMist, this.motionSmoothCurve.Evaluate(this.moveTimer));

            // The mist level sets the alpha of a white _TintColor on both mist materials.
            this.mist1.material.SetColor("_TintColor", new Color(1, 1, 1, currentMist));
            this.mist2.material.SetColor("_TintColor", new Color(1, 1, 1, currentMist));
        }
    }
}
