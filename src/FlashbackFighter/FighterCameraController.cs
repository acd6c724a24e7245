/*
 * Keeps the fight camera easing toward a fixed resting point, and at the start of each fight lifts
 * it to height 5 and lets it pan back down after a pause.
 */
using UnityEngine;

namespace FlashbackFighter
{
    public class FighterCameraController : CameraController
    {
        public static FighterCameraController instance;
        
        private readonly Vector2 DEFAULT_POSITION = new Vector2(0, -0.5f);
        
        private void Awake()
        {
            instance = this;
        }

        public void InitializeFight()
        {
            transform.position = new Vector3(0, 5, transform.position.z);
            // Disabling the component stops Update from running, so the camera holds at height 5
            // for 2.5 seconds until PanDown re-enables it at a move speed of 2.
            enabled = false;
            CustomCoroutine.WaitThenExecute(2.5f, PanDown);
        }

        private void PanDown()
        {
            moveSpeed = 2f;
            enabled = true;
        }

        void Update()
        {
            if (InGameOptions.Paused) return;
            
            if (!shaking)
            {
                intendedPosition = DEFAULT_POSITION;
                LerpPosition();
            }
        }
    }
}
