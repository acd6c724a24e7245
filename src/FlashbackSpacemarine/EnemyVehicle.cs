/*
 * Drives a flying enemy through three phases chosen by a private state field: it drops straight
 * down, then orbits an ellipse around the world origin while firing missiles, and leaves only
 * after Retreat is called. Update runs the current phase each unpaused frame, and both moving
 * phases first turn the nose toward humanoidTarget through UpdateRotation. Start falls back to the
 * player's humanoid when no target was set, so UpdateRotation has a target from the first frame.
 * Missiles go through FireMissile, which parents each one under the enemy manager.
 */
using UnityEngine;
namespace FlashbackSpacemarine
{
    public class EnemyVehicle : EnemyAI
    {
        [Header("Vehicle")]
        public float movementForce = 6.0f;

        public float circleRadius;
        public float circleSpeed = 1.0f;
        /// <summary>
        /// Base interval in seconds between missiles; the timer restarts at a random value, so the
        /// real gap varies around this.
        /// </summary>
        public float shootRate;

        [SerializeField]
        private GameObject missilePrefab;

        /// <summary>
        /// Starts in FlyIn; FlyIn moves on to Circle by itself, and FlyOut is reached only through
        /// Retreat.
        /// </summary>
        private State state = State.FlyIn;
        private enum State{FlyIn, Circle, FlyOut};
        private float shootTimer;
        private float circleTimer;
        private float flyOutTimer;

        protected override void Awake()
        {
            // Only registers with the enemy manager; no other setup is done here.
            EnemyManager.instance.RegisterEnemy( this );
        }

        protected override void Start()
        {
            if (humanoidTarget == null)
            {
                humanoidTarget = Player.instance.Humanoid;
            }
        }

        /// <summary>
        /// Switches to FlyOut from any phase; the flyOutTimer delay starts counting from that
        /// frame.
        /// </summary>
        public void Retreat()
        {
            state = State.FlyOut;
        }

        private void FireMissile()
        {
            GameObject missle = Instantiate(missilePrefab);
            missle.transform.SetParent( EnemyManager.instance.transform );
            missle.transform.position = transform.position;
            // Pitch is random in the range 0.8 to 1.2, so repeated shots sound slightly different.
            AudioController.Instance.PlaySoundWithPitch("AlienShip_Shoot", 0.8f + Random.value * 0.4f);
        }

        private void UpdateRotation()
        {
            // Eases the up vector toward the target direction at rate deltaTime*5 instead of
            // snapping, so the ship turns smoothly.
            transform.up = Vector3.Lerp(transform.up,
                (humanoidTarget.transform.position - transform.position).normalized, Time.deltaTime * 5.0f);
            // Keeps only the Z angle so the sprite stays flat in the 2D plane after the vector
            // blend.
            transform.rotation = Quaternion.Euler(0.0f, 0.0f, transform.rotation.eulerAngles.z);
        }

        private void Update()
        {
            if( InGameOptions.Paused )
                return;

            Vector2 targetPos = Vector2.zero;
            switch (state)
            {
                case State.FlyIn:
                    UpdateRotation();
                    transform.position += (Vector3.down * Time.deltaTime * 6.0f);
                    // The ship leaves FlyIn once it drops below 1.15 times circleRadius; with
                    // circleRadius 4 that is y < 4.6.
                    targetPos = Vector2.zero + (Vector2.up*circleRadius * 1.15f);

                    if (transform.position.y < targetPos.y)
                    {
                        state = State.Circle;
                        // Restarting at zero makes the orbit begin at its top point (sin 0, cos
                        // 0), i.e. (0, 0.7*circleRadius), below where FlyIn stopped, so the Lerp
                        // carries the ship down to it.
                        circleTimer = 0.0f;
                    }
                    break;
                case State.Circle:
                    UpdateRotation();
                    circleTimer += Time.deltaTime;
                    Vector2 circleStart = Vector2.zero;
                    targetPos = Vector2.zero;
                    // The orbit is an ellipse centred on the origin, wider than it is tall: with
                    // circleRadius 4 the X half-width is 4.6 and the Y half-height is 2.8.
                    targetPos.x = circleStart.x + (Mathf.Sin(circleTimer * circleSpeed) * circleRadius * 1.15f);
                    targetPos.y = circleStart.y + (Mathf.Cos(circleTimer * circleSpeed) * circleRadius * 0.7f);

                    // Follows the moving orbit point with a fast Lerp rather than setting the
                    // position, which smooths the move from the FlyIn end point.
                    transform.position = Vector2.Lerp( transform.position, targetPos, Time.deltaTime * 10.0f );

                    // Shots build up only while the ship is toward the left or right ends of the
                    // ellipse, where |x| exceeds |y|.
                    if (Mathf.Abs(targetPos.x) > Mathf.Abs(targetPos.y))
                    {
                        shootTimer += Time.deltaTime;
                        if (shootTimer > shootRate)
                        {
                            FireMissile();
                            // A reset between -0.5 and 0.5 means the next shot comes after roughly
                            // shootRate-0.5 to shootRate+0.5 seconds of side time.
                            shootTimer = CustomRandom.RandomBetween(-0.5f, 0.5f);
                        }
                    }
                    break;
                case State.FlyOut:
                    flyOutTimer += Time.deltaTime;
                    // Spins 30 degrees per second during the whole retreat.
                    transform.localRotation = Quaternion.Euler(0.0f, 0.0f, transform.localRotation.eulerAngles.z + Time.deltaTime * 30.0f);
                    if (flyOutTimer > 2.0f)
                    {
                        // After a 2 second spin it moves away from the world origin along its own
                        // position vector at 3 units per second.
                        transform.position += transform.position.normalized * Time.deltaTime * 3.0f;
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
