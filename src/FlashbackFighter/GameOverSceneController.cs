/*
 * Drives the game-over scene. A dummy and a tutorial referee are paired as opponents, the next
 * fight scene is preloaded, and it is switched to through a white fade when the exit teleporter
 * fires. Time is slowed during the fade-out and restored before the loaded scene is completed.
 */
using UnityEngine;

namespace FlashbackFighter
{
    public class GameOverSceneController : MonoBehaviour
    {
        [SerializeField]
        private ExitTeleporter teleporter;
        [SerializeField]
        private CameraController camController;
        [SerializeField]
        private AIDummy dummy;
        [SerializeField]
        private AIRefereeTutorial referee;

        private void Awake()
        {
            // Each must have the other as opponent before AdvanceTutorial runs.
            dummy.SetOpponent(referee);
            referee.SetOpponent(dummy);
            referee.anim.SetBool("standing", false);
            referee.AdvanceTutorial();
        }

        private void Start()
        {
            SceneLoader.StartAsyncLoad("flashback_fighter_2");
            teleporter.SetCallback(OnTeleport);
            camController.Effects.FadeIn(Color.white, 2f, true);
        }

        private void OnTeleport()
        {
            // Half speed slows the fade-out. The 0.75 s wait is then followed by a reset to normal
            // speed before the scene switch.
            Time.timeScale = 0.5f;
            camController.Effects.FadeOut(Color.white, 0.1f);
            CustomCoroutine.WaitThenExecute(0.75f, OnTransitionComplete, false);
        }

        private void OnTransitionComplete()
        {
            Time.timeScale = 1f;
            SceneLoader.CompleteAsyncLoad();
        }
    }
}
