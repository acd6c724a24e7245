using System.Collections;
using UnityEngine;

namespace FlashbackFPP
{
    /// <summary>
    /// The first-person player: walks level with the Horizontal and Vertical axes through its
    /// CharacterController and looks with the mouse axes, turning its body for yaw and the view
    /// transform for pitch. Moves and looks can be locked, the view can be held on a target, and
    /// scripted moves walk it to a point on the ground.
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    public class FirstPersonController : MonoBehaviour
    {
        public enum MovementMode
        {
            Default,
            Locked
        }

        public static FirstPersonController instance;

        [SerializeField]
        private Transform view;
        [SerializeField]
        private MovementMode movementMode;
        [SerializeField]
        private float walkSpeed = 4f;
        [SerializeField]
        private float lookSensitivity = 2f;
        [SerializeField]
        private float maxPitch = 80f;
        [SerializeField]
        private float lookTargetSpeed = 6f;

        private CharacterController characterController;
        private float yaw;
        private float pitch;
        private bool hasLookTarget;
        private Vector3 lookTarget;
        private bool walking;
        private bool scriptedMove;

        public bool MoveLocked
        {
            get { return movementMode == MovementMode.Locked; }
        }

        public bool LookLocked { get; set; }

        public bool IsMoving
        {
            get { return walking || scriptedMove; }
        }

        private void Awake()
        {
            instance = this;
            characterController = GetComponent<CharacterController>();
            yaw = transform.eulerAngles.y;
            if (view != null)
            {
                pitch = Mathf.DeltaAngle(0f, view.localEulerAngles.x);
            }
        }

        public void SetMoveMode(MovementMode mode)
        {
            movementMode = mode;
        }

        /// <summary>
        /// Turns the view onto the point until ClearLookTarget, whatever the look lock.
        /// </summary>
        public void ForceLookTarget(Vector3 target)
        {
            lookTarget = target;
            hasLookTarget = true;
        }

        /// <summary>
        /// Gives the view back to the mouse from where the forced look left it.
        /// </summary>
        public void ClearLookTarget()
        {
            hasLookTarget = false;
        }

        /// <summary>
        /// Walks straight to the ground point (x, z) at walking speed, keeping the height, and ends
        /// there.
        /// </summary>
        public IEnumerator DoMoveToPosition(Vector2 xz)
        {
            scriptedMove = true;
            Vector3 target = new Vector3(xz.x, transform.position.y, xz.y);
            while (transform.position != target)
            {
                if (!InGameOptions.Paused)
                {
                    target.y = transform.position.y;
                    transform.position = Vector3.MoveTowards(transform.position, target, walkSpeed * Time.deltaTime);
                }
                yield return null;
            }
            scriptedMove = false;
        }

        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            UpdateLook();
            UpdateWalk();
        }

        private void UpdateLook()
        {
            if (hasLookTarget)
            {
                Vector3 toTarget = lookTarget - (view != null ? view.position : transform.position);
                if (toTarget != Vector3.zero)
                {
                    float targetYaw = Mathf.Atan2(toTarget.x, toTarget.z) * Mathf.Rad2Deg;
                    float flat = new Vector2(toTarget.x, toTarget.z).magnitude;
                    float targetPitch = -Mathf.Atan2(toTarget.y, flat) * Mathf.Rad2Deg;
                    float t = Mathf.Clamp01(lookTargetSpeed * Time.deltaTime);
                    yaw = Mathf.LerpAngle(yaw, targetYaw, t);
                    pitch = Mathf.LerpAngle(pitch, targetPitch, t);
                }
            }
            else if (!LookLocked)
            {
                yaw += Input.GetAxis("Mouse X") * lookSensitivity;
                pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * lookSensitivity, -maxPitch, maxPitch);
            }
            else
            {
                // The camera is driven elsewhere while locked.
                return;
            }

            transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            if (view != null)
            {
                view.localRotation = Quaternion.Euler(pitch, 0f, 0f);
            }
        }

        private void UpdateWalk()
        {
            Vector3 input = Vector3.zero;
            if (!MoveLocked && !scriptedMove)
            {
                input = new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical"));
                if (input.magnitude > 1f)
                {
                    input.Normalize();
                }
            }
            walking = input != Vector3.zero;

            // No gravity: the player keeps its height, as room floors fold in and out under it.
            if (walking)
            {
                characterController.Move(transform.rotation * input * walkSpeed * Time.deltaTime);
            }
        }
    }
}
