/*
 * Runs a fixed scripted sequence on Start: a glitch sound, then after 1.5 seconds the music loop
 * and the party event object. It then polls every frame until the "LazarusDarkSword" flag appears,
 * and finally upgrades the save data, switches the loop to static and sends the player through the
 * linked teleporter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
    public class OverworldVoidScene : MonoBehaviour
    {
        [SerializeField] private GameObject partyEventObj;
        [SerializeField] private OverworldTeleporter teleporter;
        private void Start()
        {
            StartCoroutine(SceneEvent());
        }

        private IEnumerator SceneEvent()
        {
            AudioController.Instance.PlaySound("glitch");
            yield return new WaitForSeconds(1.5f);
            
            AudioController.Instance.SetLoop("vallamir_theme");
            AudioController.Instance.SetLoopVolume(1f, false);
            
            partyEventObj.SetActive(true);

            // Polls once per frame with no timeout, so the sequence only continues once the flag
            // is set.
            while (!GameData.SorceressData.HasFlag("LazarusDarkSword"))
            {
                yield return new WaitForEndOfFrame();
            }

            GameData.SorceressData.UpgradeSpacemarine();
            AudioController.Instance.SetLoop("static");
            // With the flag set, the teleporter's toVoid check resolves to false, so its
            // destination comes from its toTown setting.
            teleporter.Teleport();
        }
    }
}
