/*
 * Starts loading the start screen in the background as soon as the splash scene opens, then plays
 * an intro sound and animation. The held scene activates once OnAnimComplete runs. Returning
 * players can reach that early with Space or Escape.
 */
using UnityEngine;

public class SplashScreen : MonoBehaviour 
{
    private bool sceneStarted;

    private void Start()
    {
        // Start the start screen scene
        SceneLoader.StartAsyncLoad("start_screen");
        AudioController.Instance.StopLoop();

        // Clean up any audio controllers left over from pause menu
        if (InputControlledAudio.instance != null)
        {
            Destroy(InputControlledAudio.instance.gameObject);
        }

        AudioController.Instance.PlaySound("lightning_clap2");
        if (GameData.IsFirstPlay())
        {
            AudioController.Instance.PlaySound("OhSusannah_Dream");
            GetComponent<Animation>().Play("splash_screen_firsttime");
        }
        else
        {
            GetComponent<Animation>().Play("splash_screen");
        }
    }

    private void Update()
    {
        if (InGameOptions.Paused) return;

        // First-time players cannot skip the splash.
        if (!GameData.IsFirstPlay())
        {
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Escape))
            {
                OnAnimComplete();
            }
        }
    }

    private void OnAnimComplete()
    {
        if (!sceneStarted)
        {
            SceneLoader.CompleteAsyncLoad();
            // The flag makes CompleteAsyncLoad run only once, even if this method is reached more
            // than once.
            sceneStarted = true;
        }
    }
}
