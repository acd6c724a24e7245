/*
 * Clicking sends the configured message to messageTarget, then disables this object's collider so
 * it takes no more clicks, and clears its outline.
 */
using UnityEngine;

namespace FlashbackFPP
{
    public class SendMessageInteractable3D : Outlined3DInteractable
    {
        [Header("Send Message")]
        [SerializeField]
        private string message;
        [SerializeField]
        private GameObject messageTarget;

        public override void OnCursorSelectStart()
        {
            messageTarget.SendMessage(message);
            GetComponent<Collider>().enabled = false;
            SetColor(Color.black);
        }
    }
}
