using UnityEngine;

namespace FlashbackFPP
{
    /// <summary>
    /// The grid tactics scene: when the player's unit dies the screen fades to black and the scene
    /// is loaded again.
    /// </summary>
    public class FPPScene4 : FPPScene
    {
        private bool playerDead;

        public void OnPlayerDeath()
        {
            if (playerDead)
            {
                return;
            }
            playerDead = true;

            FirstPersonController.instance.SetMoveMode(FirstPersonController.MovementMode.Locked);
            FPPCameraController.instance.Effects.FadeOut(Color.black, 1f);
            AudioController.Instance.StopLoop();

            SceneLoader.StartAsyncLoad(SceneLoader.CurrentScene);
            CustomCoroutine.WaitThenExecute(1.25f, () =>
            {
                SceneLoader.CompleteAsyncLoad();
            });
        }
    }
}
