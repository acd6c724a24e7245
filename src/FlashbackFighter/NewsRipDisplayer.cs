/*
 * Switches between a back camera view and the normal background plus fight UI, with a glitch
 * flicker at both ends of the shown period. ShowForSeconds starts a coroutine that shows the
 * camera view, hides it briefly and shows it again before the main wait. It flickers the same way
 * before hiding the view for good.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFighter
{
  public class NewsRipDisplayer : MonoBehaviour
  {
    [SerializeField]
    private GameObject backCamera;
    [SerializeField]
    private GameObject backgroundImage;
    [SerializeField]
    private GameObject fightUI;

    public void SetRipShown(bool shown)
    {
      backCamera.SetActive(shown);
      backgroundImage.SetActive(!shown);
      // fightUI is optional; only the camera and background must be assigned.
      if (fightUI != null)
        fightUI.SetActive(!shown);
    }

    public void ShowForSeconds(float seconds)
    {
      this.StartCoroutine(DoShowForSeconds(seconds));
    }

    private IEnumerator DoShowForSeconds(float seconds)
    {
      AudioController.Instance.PlaySound("glitch");
      SetRipShown(true);
      yield return new WaitForSeconds(0.1f);
      SetRipShown(false);
      yield return new WaitForSeconds(0.075f);
      SetRipShown(true);
      yield return new WaitForSeconds(seconds);
      SetRipShown(false);
      yield return new WaitForSeconds(0.075f);
      SetRipShown(true);
      yield return new WaitForSeconds(0.1f);
      SetRipShown(false);
    }
  }
}
