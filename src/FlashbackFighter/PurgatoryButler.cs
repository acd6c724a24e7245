/*
 * Triggers a walk-away animation half a second after the object first comes into the camera's
 * frame. Once its first child is out of frame, checked with a 0.5 margin argument, the object is
 * deactivated.
 */
using UnityEngine;

namespace FlashbackFighter
{
  public class PurgatoryButler : MonoBehaviour
  {
    [SerializeField]
    private CameraController cam;
    private bool seen;

    private void Update()
    {
      if (InGameOptions.Paused)
        return;

      if (cam.PointIsWithinFrame(transform.position, 0) && !seen)
      {
        seen = true;
        CustomCoroutine.WaitThenExecute(0.5f, WalkAway);
      }
      else if (seen && !cam.PointIsWithinFrame(transform.GetChild(0).position, 0.5f))
      {
        gameObject.SetActive(false);
      }
    }

    private void WalkAway()
    {
      GetComponentInChildren<Animator>().SetTrigger("walkaway");
    }
  }
}
