/*
 * Stretches a laser sprite along the aim each frame. It raycasts against a configured layer mask
 * and sets the local x scale to the distance to the first hit, or to maxLength when nothing is
 * hit, keeping the hit and the direction for subclasses.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class LaserSight : MonoBehaviour
    {
        [SerializeField]
        private LayerMask baseLayerMask;

        protected RaycastHit2D currentRaycastHit;

        protected Vector2 rayDir;

        private Renderer laserRenderer;

        public Renderer Renderer
        {
            get { return laserRenderer; }
        }

        [SerializeField]
        private float maxLength = 20;

        private void Start()
        {
            laserRenderer = GetComponentInChildren<Renderer>();
        }

        protected virtual void Update()
        {
            if (InGameOptions.Paused) return;

            Vector2 origin = transform.position;

            rayDir = (origin - CustomMath.PolarOffset(transform.position, 100, transform.eulerAngles.z)).normalized;
            // The ray starts one unit out along rayDir, while the drawn length is still measured
            // from the transform itself.
            origin += rayDir;
            float length = maxLength;

            float scalingHack = 1;

            Humanoid humanoid = GetComponentInParent<Humanoid>();
            if (humanoid != null)
            {
                // Cancels the holder's x scale: a hit 6 units away under a humanoid scaled by 2
                // gives a local x scale of 3.
                scalingHack = 1 / humanoid.transform.localScale.x;
            }

            int layerMask = (int)baseLayerMask;
            currentRaycastHit = Physics2D.Raycast(origin, rayDir, maxLength, layerMask);
            if (currentRaycastHit.transform != null)
            {
                length = Vector2.Distance(transform.position, currentRaycastHit.point);
                Debug.DrawLine(origin, currentRaycastHit.point, Color.green);
            }

            transform.localScale = new Vector2(length * scalingHack, transform.localScale.y);
        }
    }
}
