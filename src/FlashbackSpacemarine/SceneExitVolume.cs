/*
 * When the player enters, locks movement and saves the scene state, the player's arrival position
 * and the game. It then fades to black and loads newSceneId once the fade ends. The load can also
 * wait for any dialogue to finish, and the music loop can fade out alongside the fade. The
 * triggered flag is never reset, so the exit fires once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SceneExitVolume : SpacemarineCollisionVolume
    {
        #region Serialized Fields
        [SerializeField] private string newSceneId;
        [SerializeField] private Vector2 playerPositionOffset;
        [SerializeField] private bool waitForDialogue;
        [SerializeField] private bool fadeAudioVolume;
        #endregion

        /// <summary>
        /// This sets the fade duration and the realtime wait before loading, so the two stay in
        /// step.
        /// </summary>
        private float transitionLength = 1;
        private bool triggered;

        protected override void OnCollision(Humanoid other)
        {
            if (!triggered)
            { 
                if (other == Player.instance.Humanoid)
                {
                    triggered = true;
                    other.MovementLocked = true;
                    SceneStateManager.instance.SaveSceneState();
                    // The saved spawn point is the volume position plus the offset. For example,
                    // (5,2) plus (1,0) gives (6,2).
                    SceneStateManager.instance.SavePlayerPosition((Vector2)transform.position + playerPositionOffset);
                    SaveLoad.SaveManager.Save();
                    StartTransition();
                }
            }
        }

        private void StartTransition()
        {
            SpacemarineCameraController.instance.Effects.FadeOut(Color.black, transitionLength);
            StartCoroutine(WaitForTransition());
            if (fadeAudioVolume)
            {
                AudioController.Instance.FadeOutLoop(1);
            }
        }

        private IEnumerator WaitForTransition()
        {
            // The realtime wait keeps the delay matched to the fade even if timeScale has changed.
            yield return new WaitForSecondsRealtime(transitionLength);
            if (waitForDialogue)
            {
                yield return new WaitUntil(() => SpacemarineDialogueHandler.Instance.interactionOccurring == false);
            }
            CompleteTransition();
        }

        private void CompleteTransition()
        {
            SceneLoader.Load(newSceneId);
        }
    }
}
