/*
 * Moves an overworld character through its Rigidbody2D, drives its animator, and keeps each child
 * sprite and particle renderer layered relative to the root sprite. Start records each child
 * renderer's authored sorting order once. SetSortOrder then lets OverworldSorter choose the root's
 * order and adds it to each recorded value; it runs after every Move and SetPosition. MountVehicle
 * and Dismount toggle a vehicle mode that swaps the move speed, the trail and the engine sound
 * volume, and Move picks the moving or idling clip on each call while mounted. The two coroutines
 * step the character along one axis until it passes a target coordinate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace FlashbackSorceress
{
    public class OverworldMovement : MonoBehaviour 
    {
        // used by the player and NPCs
        [SerializeField] OverworldCharacterAnim anim;
        /// <summary>
        /// Authored sortingOrder of each child sprite and particle renderer, captured once in
        /// Start. Later orders are these values offset by the root's order, so the baseline itself
        /// is never overwritten.
        /// </summary>
        Dictionary<Renderer, int> originalSortOrders = new Dictionary<Renderer, int>();
        public float moveSpeed;

        // vehicle stuff
        [Header("Vehicle")]
        public bool vehicle;
        [SerializeField] TrailRenderer vehicleTrail;
        /// <summary>
        /// Walking speed saved by MountVehicle so that Dismount can restore it.
        /// </summary>
        float originalMoveSpeed;
        const float VEHICLE_MOVE_SPEED = 6.0f;

        void Start()
        {
            // The true argument includes inactive children, so renderers that are switched on
            // later still get an entry.
            foreach(var spriteRenderer in GetComponentsInChildren<SpriteRenderer>(true)) 
            {
                originalSortOrders.Add(spriteRenderer, spriteRenderer.sortingOrder);
            }
            foreach(var particle in GetComponentsInChildren<ParticleSystem>(true)) 
            {
                Renderer renderer = particle.GetComponent<Renderer>();
                originalSortOrders.Add(renderer, renderer.sortingOrder);
            }

            // set all their sortOrders
            SetSortOrder();

            if (vehicleTrail != null) {vehicleTrail.enabled = false;}
        }

        public void MountVehicle()
        {
            // This guard makes a repeated mount a no-op, so originalMoveSpeed only ever captures
            // the walking speed. Without it, a second call would store the vehicle speed and
            // Dismount could not restore walking.
            if (!vehicle)
            {
                AudioController.Instance.PlaySound("Overworld_Bike_Mount");
                originalMoveSpeed = moveSpeed;
                moveSpeed = VEHICLE_MOVE_SPEED;
                // Clear drops the points from any earlier ride, so the new trail starts at the
                // current position.
                vehicleTrail.Clear();
                vehicleTrail.enabled = true;

                var vehicleAudio = GetComponent<AudioSource>();
                if (vehicleAudio != null)
                {
                    // The clip is not stopped on dismount; the volume goes to 0.5 here and back to
                    // 0 in Dismount.
                    vehicleAudio.volume = 0.5f;
                }

                anim.SetOnVehicle(true);

                vehicle = true;
            }
        }

        public void Dismount()
        {
            if (vehicle)
            {
                AudioController.Instance.PlaySound("Overworld_Bike_Mount");
                moveSpeed = originalMoveSpeed;
                StopTrail();

                var vehicleAudio = GetComponent<AudioSource>();
                if (vehicleAudio != null)
                {
                    vehicleAudio.volume = 0.0f;
                }

                anim.SetOnVehicle(false);

                vehicle = false;
            }
        }

        public void OnVehicleTurned()
        {
            AudioController.Instance.PlaySoundAtLimitedFrequency("Overworld_Bike_Turn", 0.2f, CustomRandom.RandomBetween(0.8f, 1.2f));
        }

        /// <summary>
        /// Leaves the current trail behind to fade out. A cleared, disabled clone takes its place
        /// under the same parent, while the original is unparented so it stays where it is in the
        /// world and is destroyed after 3 seconds. vehicleTrail then refers to the clone, ready for
        /// the next MountVehicle.
        /// </summary>
        void StopTrail()
        {
            if (vehicleTrail != null)
            {
                // make a copy
                var copy = Object.Instantiate(vehicleTrail.gameObject);
                copy.transform.SetParent(vehicleTrail.transform.parent);
                copy.transform.position = vehicleTrail.transform.position;
                copy.transform.localScale = vehicleTrail.transform.localScale;
                var copyTrail = copy.GetComponent<TrailRenderer>();

                // stop this one
                copyTrail.Clear();
                copyTrail.enabled = false;

                // remove this target trail from this object, have it fade out
                vehicleTrail.transform.parent = null;
                Object.Destroy(vehicleTrail.gameObject, 3f);
                vehicleTrail = copyTrail;
            }
        }

        public void Move(Vector2 moveDir)
        {
            // Velocity is direction times speed: a unit direction at moveSpeed 2 gives 2 units per
            // second, and a zero vector stops the body.
            GetComponent<Rigidbody2D>().velocity = moveDir * moveSpeed;

            // animate
            if (moveDir.magnitude > 0.0f && !vehicle)
            {
                // The walk animation scales with speed, so moveSpeed 3 plays at 1.5x. On the
                // vehicle or when standing still, it plays at the normal rate.
                anim.Speed = moveSpeed / 2.0f;
            }
            else
            {
                anim.Speed = 1.0f;
            }
            anim.AnimateMovement(moveDir);

            // The position changes depth ordering, so the character is re-sorted on every call.
            SetSortOrder();

            // bike audio
            if (vehicle)
            {
                var vehicleAudio = GetComponent<AudioSource>();
                if (vehicleAudio != null)
                {
                    AudioClip newAudioClip = null;
                    if (moveDir != Vector2.zero)
                    {
                        newAudioClip = AudioController.Instance.GetSFX("Overworld_Bike_Moving");
                    }
                    else
                    {
                        newAudioClip = AudioController.Instance.GetSFX("Overworld_Bike_Idling");
                    }

                    // The clip is swapped and restarted only when it changes, so a clip that is
                    // already playing isn't restarted from its beginning on every call.
                    if (newAudioClip != vehicleAudio.clip)
                    {
                        vehicleAudio.clip = newAudioClip;
                        vehicleAudio.Play();
                    }
                }
            }
        }

        public void SetPosition(Vector2 position) 
        {
            transform.position = position;
            SetSortOrder();
        }

        /// <summary>
        /// OverworldSorter sets the root sprite's sortingOrder, and each recorded child is then
        /// placed at its authored order plus that value. For example, a child authored at 2 under a
        /// root sorted to 40 gets 42. The root is excluded because GetComponentsInChildren returns
        /// it too, and renderers added after Start have no entry and are left alone.
        /// </summary>
        void SetSortOrder()
        {
            var spriteRenderer = GetComponent<SpriteRenderer>();
            OverworldSorter.SetSortOrder(spriteRenderer);
            // No true argument is passed here, so inactive children are skipped until they are
            // active on a later call.
            foreach(var child in GetComponentsInChildren<SpriteRenderer>()) 
            {
                if (originalSortOrders.ContainsKey(child) && child != spriteRenderer)
                {
                    child.sortingOrder = originalSortOrders[child] + spriteRenderer.sortingOrder;
                }
            }

            foreach(var child in GetComponentsInChildren<ParticleSystem>()) 
            {
                Renderer renderer = child.GetComponent<Renderer>();
                if (originalSortOrders.ContainsKey(renderer))
                {
                    renderer.sortingOrder = originalSortOrders[renderer] + spriteRenderer.sortingOrder;
                }
            }
        }

        /// <summary>
        /// Steps along x one frame at a time until the position passes newX, then stops. The
        /// direction is fixed at the start, so the loop ends on the first frame past the target
        /// instead of turning back. If the character is already at newX, it only stops.
        /// </summary>
        public IEnumerator MoveHorizontalTo(float newX)
        {
            // figure out direction
            bool movingLeft = transform.position.x > newX;

            while((movingLeft && transform.position.x > newX) || (!movingLeft && transform.position.x < newX))
            {
                Move(movingLeft ? Vector2.left : Vector2.right);

                // The velocity set by Move is carried by physics while this waits for the next
                // frame.
                yield return new WaitForEndOfFrame();
            }

            Move(Vector2.zero);
        }

        /// <summary>
        /// Same as MoveHorizontalTo, along y.
        /// </summary>
        public IEnumerator MoveVerticalTo(float newY)
        {
            // figure out direction
            bool movingDown = transform.position.y > newY;

            while((movingDown && transform.position.y > newY) || (!movingDown && transform.position.y < newY))
            {
                Move(movingDown ? Vector2.down : Vector2.up);

                yield return new WaitForEndOfFrame();
            }

            Move(Vector2.zero);
        }
    }
}
