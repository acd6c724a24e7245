/*
 * Quits the application once the end-credits VideoPlayer reaches its end, which raises
 * loopPointReached.
 */
using UnityEngine;
using UnityEngine.Video;

public class EndCreditsScene : MonoBehaviour {

    [SerializeField]
    private VideoPlayer player;

    private void Start() {
        player.loopPointReached += EndReached;
    }

    private void EndReached(VideoPlayer vp)
    {
        Application.Quit();
    }


}
