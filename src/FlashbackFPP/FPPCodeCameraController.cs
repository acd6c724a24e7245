/*
 * Camera controller whose Awake stores the latest instance for FPPBattleManager.
 */
using UnityEngine;

namespace FlashbackFPP
{
	public class FPPCodeCameraController : CameraController
	{
		public static FPPCodeCameraController instance;

		void Awake()
		{
			instance = this;
		}
	}	
}
