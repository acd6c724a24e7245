/*
 * Switches the background music to the track named by bgmId when the pixel-form player controller
 * enters this trigger.
 */
using FlashbackSorceress;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class PixelBGMVolume : MonoBehaviour
    {
        [SerializeField] private string bgmId;

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.GetComponent<OverworldPlayerController>())
            {
                SpacemarineRPGManager.instance.SetAudioTrack(bgmId);
            }
        }
    }
}
