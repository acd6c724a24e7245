/*
 * Half a second after the scene starts, plays the main camera's activate_cheat animation and
 * deactivates the purgatory object.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
    public class SWKModCastleScene : MonoBehaviour
    {
        [SerializeField] private GameObject purgatory;

        void Start()
        {
            CustomCoroutine.WaitThenExecute(0.5f, DisablePurgatory);
        }

        private void DisablePurgatory()
        {
            Camera.main.GetComponent<Animation>().Play("activate_cheat");
            purgatory.SetActive(false);
        }
    }
}
