/*
 * Moves the object back and forth between two markers along an animation curve; each leg ends once
 * the timer passes 1.
 */
using UnityEngine;

namespace FlashbackPlatformer
{
	public class MovingObject : MonoBehaviour
	{
		[SerializeField] private float moveSpeed;
		[SerializeField] private Transform marker1;
		[SerializeField] private Transform marker2;
		[SerializeField] private AnimationCurve curve;


		private bool movingToMarker1 = false;

		/// <summary>
		/// Legs from marker1 to marker2 run at moveSpeed times this ratio and the return legs at
		/// moveSpeed divided by it; with 2, the first is four times faster.
		/// </summary>
		[SerializeField] private float markerSpeedRatio = 1f;

		private float moveTimer = 0.5f;

        private void Awake()
        {
			// Moved out of this object so the markers stay fixed instead of travelling with it.
			marker1.SetParent(transform.parent);
			marker2.SetParent(transform.parent);

		}

        void Update()
		{
			if (InGameOptions.Paused)
				return;
			
			if (movingToMarker1)
			{
				moveTimer += Time.deltaTime * moveSpeed * markerSpeedRatio;

				transform.position = Vector2.Lerp(marker1.position, marker2.position, curve.Evaluate(moveTimer));
			}
			else
			{
				moveTimer += Time.deltaTime * moveSpeed / markerSpeedRatio;
				transform.position = Vector2.Lerp(marker2.position, marker1.position, curve.Evaluate(moveTimer));
			}

			if (moveTimer > 1f)
			{
				this.movingToMarker1 = !movingToMarker1;
				moveTimer = 0;
			}
		}
	}
}
