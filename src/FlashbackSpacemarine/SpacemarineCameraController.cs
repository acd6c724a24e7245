/*
 * Moves an orthographic camera each LateUpdate toward a chosen point, then applies zoom, bounds
 * and shake. The point is the player with a lead toward the cursor, a focus target, or a freely
 * panned sniper view. Easing of position and zoom comes from CameraController through
 * intendedPosition, intendedSize and its Lerp methods. In pixel mode the overworld player is
 * followed from FixedUpdate instead. Zoom pulses and additive zoom change the target size only for
 * a while, and sub cameras copy the final size.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SpacemarineCameraController : CameraController
    {
        public static SpacemarineCameraController instance;

        const float SHAKE_SPEED = 50.0f;        

        [Header("Spacemarine")]
        public Camera UICamera;
        [SerializeField]
        private List<Camera> subCameras = new List<Camera>();

        #region Params

        [Header("Params")]
        [SerializeField]
        private float cursorInfluence = 1.0f;

        [SerializeField]
        private float baseZoom = 6.5f;

        #endregion

        #region Sniper Effect
        
        [Header("Sniper Effect")]
        [SerializeField]
        private LerpPosition topSniperMask;
        [SerializeField]
        private LerpPosition bottomSniperMask;

        [SerializeField]
        private AudioSource sniperAudio;

        #endregion

        private Vector2 shakePosition;
        private Vector2 intendedShakePosition;

        private Vector2 focusTarget;
        private bool focusingTarget = false;
        public bool DoBoundPosition { get; set; }

        void Awake()
        {
            instance = this;
            DoBoundPosition = true;
        }

        void Start ()
        {
            GetComponent<Camera>().orthographicSize = baseZoom;

            ResetZoom();

            // Snaps to the player on the first frame instead of easing there from where the camera
            // was placed.
            MoveDirectlyToPlayer();

            if (SceneLoader.CurrentScene == "flashback_spacemarine_bombrun")
            {
                Effects.FadeIn(Color.white, 0.15f, true);
            }
            else
            {
                Effects.FadeIn(Color.black, 2.0f, true);
            }
        }

        public void MoveDirectlyToPlayer()
        {
            // In pixel mode the camera follows the overworld player instead of Player.
            if (SpacemarineRPGManager.IsPixelMode)
            {
                intendedPosition = FlashbackSorceress.OverworldPlayerController.instance.transform.position;
                BoundIntendedPosition(true);
                MoveDirectlyToIntendedPosition();
            }
            else if (Player.instance != null)
            {
                focusingTarget = false;
                intendedPosition = Player.instance.transform.position;
                BoundIntendedPosition(true);
                MoveDirectlyToIntendedPosition();
            }
        }
        
        public void FocusTarget(Vector2 target)
        {
            focusingTarget = true;
            focusTarget = target;
            intendedPosition = target;
        }

        public void ClearTarget()
        {
            focusingTarget = false;
        }

        public void SetBaseZoom(float zoom, float zoomSpeed)
        {
            // Stored so later pulses and ResetZoom return to this zoom rather than to the old one.
            baseZoom = zoom;
            SetZoom(zoom, zoomSpeed);
        }

        private bool sniperMode;

        public void SetSniperMode(bool sniperMode)
        {
            this.sniperMode = sniperMode;

            // The masks are activated in both modes; leaving sniper mode slides them out to ±5
            // instead of hiding them.
            topSniperMask.gameObject.SetActive(true);
            bottomSniperMask.gameObject.SetActive(true);
            topSniperMask.LocalPosition = new Vector2(0, sniperMode ? 2.5f : 5);
            bottomSniperMask.LocalPosition = new Vector2(0, sniperMode ? -2.5f : -5);

            topSniperMask.speed = bottomSniperMask.speed = sniperMode ? 4 : 8;
            AudioController.Instance.SetLoopCutoff(sniperMode ? 200 : float.MaxValue);

            sniperAudio.Stop();

            if (sniperMode)
            {
                sniperModeBuildup = AudioController.Instance.PlaySound("Sniper_Focus buildup");
                sniperAudio.Play();
            }
            else
            {
                if (sniperModeBuildup != null)
                {
                    // Destroying the object returned by PlaySound cuts off the buildup sound if
                    // sniper mode ends while it plays.
                    Destroy(sniperModeBuildup.gameObject);
                }
            }
        }

        private const float X_MOVE_MARGIN = 2.5f;
        private const float Y_MOVE_MARGIN = 2.5f;
        private const float MOVE_AMOUNT = 18f;
        private AudioSource sniperModeBuildup;

        private void UpdateSniperMode()
        {
            Vector2 moveDir = Vector2.zero;

            if (Input.GetButton("MoveRight"))
            {
                moveDir += Vector2.right;
            }

            if (Input.GetButton("MoveLeft"))
            {
                moveDir += Vector2.left;
            }

            if (Input.GetButton("EnterDoor"))
            {
                moveDir += Vector2.up;
            }

            if (Input.GetButton("MoveDown"))
            {
                moveDir += Vector2.down;
            }

            // Unscaled time keeps the pan at 18 units per second even when the time scale is
            // changed.
            intendedPosition += moveDir.normalized * MOVE_AMOUNT * Time.unscaledDeltaTime;
        }

        private float addZoom;
        public void SetAdditiveZoom(float addZoom)
        {
            this.addZoom = addZoom;
        }
        public void ZoomPulse(float magnitude = 1)
        {
            // Example: baseZoom 6.5 and magnitude 1 give 6.475, and ResetZoom brings it back to
            // 6.5 after 0.1 s.
            SetZoom(baseZoom - (0.025f * magnitude), 30);
            CustomCoroutine.WaitThenExecute(0.1f, ResetZoom, false);
        }
        public void ShakeInDirection(Vector2 direction)
        {
            intendedShakePosition = direction;
        }

        public void StartCameraShake(float magnitude, float frequency)
        {
            StartCoroutine(DoShake(magnitude, frequency));
        }

        /// <summary>
        /// Loops for as long as the coroutine runs, kicking the shake in a new random direction of
        /// length magnitude every frequency seconds.
        /// </summary>
        private IEnumerator DoShake(float magnitude, float frequency)
        {
            while (true)
            {
                ShakeInDirection((Random.insideUnitCircle.normalized) * magnitude);
                yield return new WaitForSeconds(frequency);
            }
        }

        void LateUpdate()
        {
            if (InGameOptions.Paused)
            {
                return;
            }
            if (Player.instance == null)
            {
                return;
            }

            if (!SpacemarineRPGManager.IsPixelMode)
            {
                if (sniperMode)
                {
                    UpdateSniperMode();
                }
                else if (focusingTarget)
                {
                    intendedPosition = focusTarget;
                }
                else
                {
                    intendedPosition = Player.instance.transform.position;
                    // The lead is 5 × cursorInfluence units toward the cursor, measured from the
                    // camera's current position.
                    intendedPosition += (Vector2)(Cursor.instance.transform.position - transform.position).normalized * (5 * cursorInfluence);
                }
            }

            float originalIntendedSize = intendedSize;
            // Additive zoom is subtracted only for this frame's easing and restored below, so it
            // never builds up in intendedSize.
            intendedSize -= addZoom;

            if (DoBoundPosition)
            {
                BoundIntendedPosition(true);
            }

            if (SpacemarineRPGManager.IsPixelMode)
            {
                LerpZoom();
            }
            else
            {
                LerpCameraParameters();
            }
            intendedSize = originalIntendedSize;

            float newSize = GetComponent<Camera>().orthographicSize;
            foreach (Camera cam in subCameras)
            {
                cam.orthographicSize = newSize;
            }

            // The shake target decays at half the rate the shake follows it, so each kick rises
            // quickly and then fades out.
            intendedShakePosition = Vector2.Lerp(intendedShakePosition, Vector2.zero, Time.deltaTime * SHAKE_SPEED * 0.5f);
            shakePosition = Vector2.Lerp(shakePosition, intendedShakePosition, Time.deltaTime * SHAKE_SPEED);
            // Added after easing, as an offset on the final position.
            transform.position += (Vector3)shakePosition;
        }

        void FixedUpdate()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            if (SpacemarineRPGManager.IsPixelMode)
            {
                // In pixel mode position eases here in the physics step, while LateUpdate only
                // handles its zoom.
                intendedPosition = FlashbackSorceress.OverworldPlayerController.instance.transform.position;
                this.LerpPosition(Time.fixedDeltaTime);
            }
        }

        private void ResetZoom()
        {
            SetZoom(baseZoom, 10f);
        }
    }
}
