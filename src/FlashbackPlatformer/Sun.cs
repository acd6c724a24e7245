/*
 * Places the sun each unpaused frame by how far the camera sits from the right bound, measured
 * against the distance between the two bound transforms.
 */
using UnityEngine;

namespace FlashbackPlatformer
{
	public class Sun : MonoBehaviour
	{
		[SerializeField] Transform leftBound, rightBound;
		[SerializeField] float startX, endX;
		[SerializeField] float startY, endY;

		private void Update()
		{
			if ( InGameOptions.Paused ) return;

			// For example, with bounds at x 0 and 10 and the camera at 2.5, x = 7.5 / 10 = 0.75,
			// so the sun sits 0.75 × |startX − endX| below startX.
			float x = Mathf.Abs( rightBound.position.x - PlatformingCameraController.instance.transform.position.x ) / Mathf.Abs( rightBound.position.x - leftBound.position.x );
			float y = Mathf.Abs( rightBound.position.y - PlatformingCameraController.instance.transform.position.y ) / Mathf.Abs( rightBound.position.y - leftBound.position.y );

			transform.position = new Vector2( startX - Mathf.Abs( startX - endX ) * x, startY - Mathf.Abs( startY - endY ) * y );
		}
	}
}
