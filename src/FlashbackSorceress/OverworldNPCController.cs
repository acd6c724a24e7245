/*
 * Drives an NPC's OverworldMovement every frame using one of six patrol patterns. Start seeds the
 * direction for the axis patterns. Trigger contact with any non-player collider reverses it
 * through OnHitWall, while touching the player, or a dialogue when pauseDuringDialogue is set,
 * halts the NPC. Horizontal and Vertical patrols can stutter between moving and pausing on a
 * randomized timer; StrayRandom and Avoid alternate random-length bursts in one cardinal direction
 * with stops; Homing heads straight at the player. Update writes moveDir and passes it to Move at
 * its end.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace FlashbackSorceress
{
    public class OverworldNPCController : MonoBehaviour 
    {
        public enum PatrolPattern
        {
            Idle,
            Horizontal,
            Vertical,
            Homing,
            StrayRandom,
            Avoid
        }
        public PatrolPattern pattern;

        /// <summary>
        /// Base number of seconds between the move/pause toggles on axis patrols; zero turns
        /// stuttering off.
        /// </summary>
        public float moveStutterTime;
        /// <summary>
        /// Scales CustomRandom.ZeroCenteredValue to vary each stutter interval around
        /// moveStutterTime.
        /// </summary>
        public float stutterVolatility;

        /// <summary>
        /// The direction kept during a stutter pause, so that movement resumes the same way.
        /// </summary>
        Vector2 oldMoveDir = new Vector2();
        Vector2 moveDir = new Vector2();

        bool straying;
        /// <summary>
        /// These timers are shared by the stutter and stray logic. strayTime starts at 0, so the
        /// first frame with a nonzero deltaTime triggers a toggle.
        /// </summary>
        float strayTimer;
        float strayTime;

        [SerializeField] bool pauseDuringDialogue;

        /// <summary>
        /// Set while the player's collider stays in this trigger; Update freezes the NPC while it
        /// holds.
        /// </summary>
        bool touchingPlayer;

        void Start()
        {
            if (pattern == PatrolPattern.Horizontal)
            {
                moveDir = new Vector2(1, 0);
            }
            else if (pattern == PatrolPattern.Vertical)
            {
                moveDir = new Vector2(0, 1);
            }
            // For Idle, Homing, StrayRandom and Avoid, moveDir stays zero until Update sets it.
            oldMoveDir = moveDir;
        }
        
        public void SetPatrolPattern(PatrolPattern pattern)
        {
            this.pattern = pattern;
        }

        void OnTriggerEnter2D(Collider2D other) 
        {
            var player = other.GetComponent<OverworldPlayerController>();
            // Any collider without OverworldPlayerController counts as a wall.
            if (!player)
            {
                OnHitWall();
            }
        }

        void OnTriggerStay2D(Collider2D other) 
        {
            var player = other.GetComponent<OverworldPlayerController>();
            if (player)
            {
                touchingPlayer = true;
            }
        }

        void OnTriggerExit2D(Collider2D other) 
        {
            var player = other.GetComponent<OverworldPlayerController>();
            if (player)
            {
                touchingPlayer = false;
            }
        }

        /// <summary>
        /// Reverses direction on the current axis. StrayRandom and Avoid move along only one axis
        /// at a time, so flipping whichever component is nonzero sends them back the way they came.
        /// A zero vector is left unchanged, and Idle and Homing ignore walls.
        /// </summary>
        void OnHitWall()
        {
            if (pattern == PatrolPattern.Horizontal)
            {
                moveDir.x *= -1;
            }
            else if (pattern == PatrolPattern.Vertical)
            {
                moveDir.y *= -1;
            }
            else if (pattern == PatrolPattern.StrayRandom)
            {
                if (moveDir.x != 0)
                {
                    moveDir.x *= -1;
                }
                else if (moveDir.y != 0)
                {
                    moveDir.y *= -1;
                }
            }
            else if (pattern == PatrolPattern.Avoid)
            {
                if (moveDir.x != 0)
                {
                    moveDir.x *= -1;
                }
                else if (moveDir.y != 0)
                {
                    moveDir.y *= -1;
                }
            }
        }

        /// <summary>
        /// StrayRandom picks one of the four directions uniformly; the integer Random.Range
        /// excludes 4. Avoid scores each direction by the player's distance from a point one unit
        /// that way and keeps the farthest. On a tie, the earlier entry wins, so down beats up.
        /// </summary>
        void ChooseNewDirection()
        {
            var dirs = new Vector2[4] {Vector2.down, Vector2.left, Vector2.right, Vector2.up};
            if (pattern == PatrolPattern.StrayRandom)
            {
                moveDir = dirs[Random.Range(0, 4)];
            }
            else if (pattern == PatrolPattern.Avoid)
            {
                var maxDistanceDir = dirs[0];
                var maxDistance = DistanceToPlayer(dirs[0]);
                for(int i = 1; i < 4; i++)
                {
                    var determine = DistanceToPlayer(dirs[i]);
                    if (maxDistance < determine)
                    {
                        maxDistance = determine;
                        maxDistanceDir = dirs[i];
                    }
                }
                moveDir = maxDistanceDir;
            }
        }

        float DistanceToPlayer(Vector2 direction) 
        {
            // Only x and y are offset; the z of this object's position is kept.
            return Vector2.Distance(transform.position + new Vector3(direction.x, direction.y, 0), OverworldPlayerController.instance.transform.position);
        }

        void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            // Velocity is set to zero so the body stops rather than coasting. The early return
            // also skips the pattern timers, so they freeze.
            if (touchingPlayer || (DialogueHandler.instance.interactionOccurring && pauseDuringDialogue))
            {
                // stop
                GetComponent<OverworldMovement>().Move(Vector2.zero);
                return;
            }


            // Movement
            if (pattern == PatrolPattern.Horizontal || pattern == PatrolPattern.Vertical)
            {
                if (moveStutterTime != 0)
                {
                    strayTimer += Time.deltaTime;
                    if (strayTimer > strayTime)
                    {
                        // The next interval is randomized. For example, moveStutterTime 2 and
                        // volatility 0.5 with a random value of -0.4 give 1.8 seconds.
                        strayTime = moveStutterTime + (stutterVolatility * CustomRandom.ZeroCenteredValue);
                        strayTimer = 0f;
                        // Alternates between paused and moving, restoring the saved direction on
                        // resume.
                        if (moveDir == Vector2.zero)
                        {
                            moveDir = oldMoveDir;
                        }
                        else
                        {
                            oldMoveDir = moveDir;
                            moveDir = new Vector2(0, 0);
                        }
                    }
                }
            }
            else if (pattern == PatrolPattern.Idle)
            {
                moveDir = new Vector2();
            }
            else if (pattern == PatrolPattern.Homing)
            {
                // go towards the player
                moveDir = (OverworldPlayerController.instance.transform.position - transform.position).normalized;
            }
            else if (pattern == PatrolPattern.StrayRandom || pattern == PatrolPattern.Avoid)
            {
                strayTimer += Time.deltaTime;
                if (strayTimer > strayTime)
                {
                    strayTimer = 0.0f;
                    // Each burst or pause lasts a random 0 to 1 seconds, and straying flips each
                    // time, so movement and stops alternate.
                    strayTime = Random.value * 1.0f;
                    straying = !straying;

                    if (straying)
                    {
                        ChooseNewDirection();
                    }
                    else
                    {
                        moveDir = Vector2.zero;
                    }
                }
            }

            // Called every frame, even with a zero vector, so the animation and sorting are
            // refreshed.
            GetComponent<OverworldMovement>().Move(moveDir);
        }
    }
}
