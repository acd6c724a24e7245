/*
 * Eases the camera between its resting spot and a requested pose along an AnimationCurve.
 * OffsetToPosition and ReturnToCenter only set origin, target and timer; Update does the motion
 * each unpaused frame while the timer is below 1.25 and a curve has been set. The resting spot is
 * the parent's world position plus an offset captured at Start.
 */
using UnityEngine;

namespace FlashbackFPP
{
	public class FPPCameraController : CameraController
	{
		public static FPPCameraController instance;

		private Vector3 defaultLocalPosition;
		
		private Vector3 originPosition;
		private Vector3 targetPosition;

		private Quaternion originRotation;
		private Quaternion targetRotation;
		private bool changeRotation;

		private AnimationCurve moveCurve = null;

		private float moveTimer = 0f;

		void Awake()
		{
			instance = this;
		}

		// Use this for initialization
		void Start()
		{
			// Only the parent's x scale is applied: with x scale 2, a local offset of (0,1,0)
			// becomes (0,2,0).
			defaultLocalPosition = transform.localPosition * transform.parent.localScale.x;
		}

		/// <summary>
		/// With fromCurrentPosition the move starts from the previous target, so offsets can be
		/// chained without passing back through the resting spot.
		/// </summary>
		public void OffsetToPosition(Vector3 moveTo, Vector3 lookAt, float speed, AnimationCurve curve, bool fromCurrentPosition = false)
		{
			moveTimer = 0;

			this.moveSpeed = speed;
			this.moveCurve = curve;

			if (fromCurrentPosition)
				originPosition = targetPosition;
			else
				originPosition = transform.parent.position + defaultLocalPosition;

			targetPosition = moveTo;
			targetRotation = Quaternion.LookRotation((lookAt - targetPosition).normalized, Vector3.up);

			originRotation = transform.rotation;
			changeRotation = true;
		}

		/// <summary>
		/// Reuses the curve from the last OffsetToPosition; with no curve ever set, Update moves
		/// nothing.
		/// </summary>
		public void ReturnToCenter(float speed, bool immediate = false)
		{
			moveTimer = 0;

			this.moveSpeed = speed;

			originPosition = targetPosition;
			targetPosition = transform.parent.position + defaultLocalPosition;

			// Rotation heads back to the one captured when the last offset began; immediate makes
			// origin equal target so the pose snaps there.
			targetRotation = originRotation;
			originRotation = transform.rotation;

			if (immediate)
			{
				originPosition = targetPosition;
				originRotation = targetRotation;
			}
		}

		// Update is called once per frame
		void Update()
		{
			if (InGameOptions.Paused)
			{
				return;
			}

			if (moveTimer < 1.25f && moveCurve != null)
			{
				float curveTime = moveCurve.Evaluate(moveTimer);
			
				transform.position = Vector3.Lerp(originPosition, targetPosition, curveTime);

				if (changeRotation)
					transform.rotation = Quaternion.Lerp(originRotation, targetRotation, curveTime);
			}

			moveTimer += Time.deltaTime * moveSpeed;
		}
	}
}
