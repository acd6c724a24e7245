using UnityEngine;

namespace FlashbackSorceress
{
	public class BattleCameraController : CameraController
	{
		public static BattleCameraController instance;

		void Awake()
		{
			instance = this;
		}

		// Use this for initialization
		void Start()
		{
			intendedPosition = transform.position;
		}

		// Update is called once per frame
		void Update()
		{
			if ( InGameOptions.Paused ) return;

			// While shaking, the shake code owns the position. Otherwise the camera eases back to
			// the fixed battle position.
			if ( !shaking )
			{
				moveSpeed = 10f;
				intendedPosition = new Vector2( 0, -0.5f );
				LerpPosition();
			}
		}
	}
}
