using UnityEngine;

namespace FlashbackFPP
{
    /// <summary>
    /// An object in the 3D scene that Cursor3D finds by raycast. It takes the cursor events of the
    /// 2D InteractableObject and is only reachable within MaxInteractDistance of the camera.
    /// </summary>
    public class Interactable3D : InteractableObject
    {
        [SerializeField]
        private float maxInteractDistance = 10f;

        public float MaxInteractDistance
        {
            get { return maxInteractDistance; }
        }

        /// <summary>
        /// The cursor left without dragging off.
        /// </summary>
        public void OnCursorExit()
        {
            OnCursorExit(false);
        }
    }
}
