/*
 * When the player's humanoid touches this volume, it reports the player's death to
 * SceneStateManager. It then plays a sound and sends a message up the hierarchy, but only when
 * those strings are set. Other humanoids have no effect.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class DeathVolume : SpacemarineCollisionVolume
    {
        #region Serialized Fields
        [SerializeField] private string soundId;
        [SerializeField] private string sendMessageUp;
        #endregion

        protected override void OnCollision(Humanoid other)
        {
            if (other == Player.instance.Humanoid)
            {
                SceneStateManager.instance.OnPlayerDeath();

                if (!string.IsNullOrEmpty(soundId))
                {
                    AudioController.Instance.PlaySound(soundId);
                }

                if (!string.IsNullOrEmpty(sendMessageUp))
                {
                    // SendMessageUpwards calls the named method on this GameObject and on each of
                    // its parents.
                    SendMessageUpwards(sendMessageUp);
                }
            }
        }
    }
}
