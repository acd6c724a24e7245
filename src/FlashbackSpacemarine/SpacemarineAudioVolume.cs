/*
 * Sets the audio loop cutoff to audioCutoff when an object with a Player component enters. Other
 * humanoids leave the audio unchanged, and the cutoff stays until something sets it again.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SpacemarineAudioVolume : SpacemarineCollisionVolume
    {
        #region Serialized Fields
        [SerializeField] private float audioCutoff;
        #endregion

        protected override void OnCollision(Humanoid other)
        {
            if (other.GetComponent<Player>())
            {
                AudioController.Instance.SetLoopCutoff(audioCutoff);
            }
        }
    }
}
