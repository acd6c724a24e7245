using UnityEngine;

namespace FlashbackFPP
{
	/// <summary>
	/// Scales between minScale and maxScale by camera distance; minDistance must be below
	/// maxDistance or the division is zero.
	/// </summary>
	public class DistanceScaledObject : MonoBehaviour 
	{
		public float maxDistance;
		public Vector3 maxScale;
		public float minDistance;
		public Vector3 minScale;

		// Update is called once per frame
		void Update()
		{
			if (InGameOptions.Paused)
			{
				return;
			}

			float distance = Vector3.Distance(transform.position, FPPCameraController.instance.transform.position);
			
			float clampedDist = Mathf.Clamp(distance, minDistance, maxDistance);
			
			// clampedDist = minDist --> Min Scale
			// clampedDist = maxDist --> Max Scale
			float scaleLerp = (maxDistance - clampedDist) / (maxDistance - minDistance);
			
			transform.localScale = Vector3.Lerp(minScale, maxScale, 1f - scaleLerp);
		}
	}
}
