/*
 * Drives the survivor-mode camera each frame. It picks a target position and zoom from a focus
 * request, the active enemy's turn or player input. It passes these to the inherited bounding and
 * lerping, adds a random sway, and rescales the UI to match the zoom. While a focus target is set,
 * enemy-following and manual panning stop until ClearTarget is called.
 */
using System.Collections;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class SurvivorCameraController : CameraController
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened controller is the one reached here.
        /// </summary>
        public static SurvivorCameraController instance;

        [Header("Survivor Camera")]

        public bool controlsActive = true;

        /// <summary>
        /// Upper zoom limit for the scroll wheel; the lower limit of 5 is fixed in Update.
        /// </summary>
        [SerializeField]
        private float maxCamSize = 7.0f;
        [SerializeField]
        private float startCamSize = 5.0f;

        public float swaySpeed;
        [SerializeField]
        private Transform UIParent;

        /// <summary>
        /// While true, Update skips enemy-following and manual panning, and queued moves wait.
        /// </summary>
        private bool focusTarget;

        private Vector2 swayPosition;
        private Vector2 swayTarget;
        private float swayTimer;
        private const float SWAY_TIME = 2f;

        private const float X_MOVE_MARGIN = 1f;
        private const float Y_MOVE_MARGIN = 1f;
        private const float MOVE_AMOUNT = 10f;
        /// <summary>
        /// When true, holding the cursor within the margins of a screen edge pans the camera as the
        /// movement buttons do.
        /// </summary>
        private bool EDGE_BASED_MOVEMENT = false;

        public bool UsedMoveControls { get; set; }

        void Awake()
        {
            instance = this;
        }

        void Start()
        {
            intendedPosition = transform.position;
            moveSpeed = MOVE_AMOUNT;
        }

        public void ZoomToStartSize()
        {
            intendedSize = startCamSize;
        }

        public void MoveTo(Vector2 pos)
        {
            intendedPosition = pos;
        }

        public void QueueMoveTo(Vector2 pos)
        {
            // The move runs on a coroutine that waits for ClearTarget, so it does not override an
            // active focus.
            StartCoroutine(DoQueueMove(pos));
        }

        public void DisableSway()
        {
            swaySpeed = 0;
            // Zero speed freezes the lerp, and zeroing the offset stops anything being added to
            // the position.
            swayPosition = Vector2.zero;
        }

        private IEnumerator DoQueueMove(Vector2 pos)
        {
            yield return new WaitUntil(() => !focusTarget);
            MoveTo(pos);
        }

        public void FocusTarget(Vector2 target)
        {
            // Aims half a unit below the target, then bounds it at once instead of waiting for the
            // next Update.
            intendedPosition = target + Vector2.down * 0.5f;
            BoundIntendedPosition(false);
            focusTarget = true;
        }

        public void ClearTarget()
        {
            focusTarget = false;
        }

        void Update()
        {
            if (InGameOptions.Paused) return;
            if(UnitManager.instance && UnitManager.instance.enabled && !UnitManager.instance.EnemyTeamDestroyed){
                if(controlsActive && !DialogueHandler.instance.interactionOccurring){
                    var mouseWheel = Input.GetAxis("Mouse ScrollWheel");
                    // Scrolling up shrinks the orthographic size to zoom in: a wheel value of 0.1
                    // lowers it by 1, then the clamp keeps it between 5 and maxCamSize.
                    intendedSize -= (mouseWheel*MOVE_AMOUNT);
                    intendedSize = Mathf.Clamp(intendedSize, 5.0f, maxCamSize);
                    if(mouseWheel != 0)
                        ZoomSpeed = MOVE_AMOUNT;
                }
            }
            else{
                // Outside active combat, or once the enemy team is destroyed, the zoom target
                // snaps back to 5.
                intendedSize = 5.0f;
            }
            //If we're not targeting something, do the default thing
            if(!focusTarget){
                // During the enemy turn the camera follows the acting enemy, unless the turn
                // tracker is reversing.
                if(UnitManager.instance && UnitManager.instance.IsEnemyTurn && UnitManager.instance.activeEnemy != null && !TurnTracker.instance.Reversing){
                    Vector2 enemyPos = UnitManager.instance.activeEnemy.GetCameraFocusPoint();
                    intendedPosition = enemyPos;
                }
                else if(controlsActive && !DialogueHandler.instance.interactionOccurring){
                    bool lClick = false;
                    bool rClick = false;
                    bool uClick = false;
                    bool dClick = false;
                    if(EDGE_BASED_MOVEMENT){
                        Vector2 pos = Cursor.instance.transform.position;
                        float camRight = this.GetCameraEdgePosition(false);
                        float camLeft = this.GetCameraEdgePosition(true);
                        float camTop = transform.position.y + GetComponent<Camera>().orthographicSize;
                        float camBottom = transform.position.y - GetComponent<Camera>().orthographicSize;
                        lClick = pos.x > camRight - X_MOVE_MARGIN;
                        rClick = pos.x < camLeft + X_MOVE_MARGIN;
                        uClick = pos.y > camTop - Y_MOVE_MARGIN;
                        dClick = pos.y < camBottom + Y_MOVE_MARGIN;
                    }
                    
                    if(Input.GetButton("MoveRight") || lClick){
                        // Unscaled time keeps panning at 10 units per second even when the time
                        // scale is changed.
                        intendedPosition += Vector2.right * MOVE_AMOUNT * Time.unscaledDeltaTime;
                        UsedMoveControls = true;
                    }
                    if(Input.GetButton("MoveLeft") || rClick){
                        intendedPosition += Vector2.left * MOVE_AMOUNT * Time.unscaledDeltaTime;
                        UsedMoveControls = true;
                    }
                    if(Input.GetButton("EnterDoor") || uClick){
                        intendedPosition += Vector2.up * MOVE_AMOUNT * Time.unscaledDeltaTime;
                        UsedMoveControls = true;
                    }
                    if(Input.GetButton("MoveDown") || dClick){
                        intendedPosition += Vector2.down * MOVE_AMOUNT * Time.unscaledDeltaTime;
                        UsedMoveControls = true;
                    }
                }
            }
            // Bounding and lerping run before sway, so the sway offset is added on top of the
            // bounded position.
            BoundAndMovePosition();
            HandleSway();
            ScaleUI();
        }

        private void BoundAndMovePosition()
        {
            BoundIntendedPosition(true);
            LerpCameraParameters();
            Vector2 BoundedPosition = BoundPosition((Vector2)transform.position, true);
            transform.position = new Vector3(BoundedPosition.x, BoundedPosition.y, transform.position.z);
        }

        private void HandleSway()
        {
            swayTimer += Time.deltaTime;
            if(swayTimer > SWAY_TIME){
                swayTimer = 0;
                // Picks a random direction at a fixed radius of 0.35 units every two seconds of
                // scaled time.
                swayTarget = Random.insideUnitCircle.normalized * 0.35f;
            }
            swayPosition = Vector2.Lerp(swayPosition, swayTarget, Time.deltaTime * swaySpeed);
            transform.position += (Vector3)swayPosition;
        }

        private void ScaleUI()
        {
            // Uses the lerped size, not the target: at size 7 the UI parent scales to 1.4, keeping
            // its on-screen size as at size 5.
            float scale = GetComponent<Camera>().orthographicSize / 5f;
            UIParent.transform.localScale = new Vector2(scale, scale);
        }
    }
}
