/*
 * Scene banner, reached through the static instance set in Awake, that announces round numbers and
 * knockouts with voice clips and animations. The two keyframe handlers have no callers in this
 * class; they play a sound, and the impact one also bursts particles.
 */
using UnityEngine;
using TMPro;

namespace FlashbackFighter
{
  public class RoundBannerUI : MonoBehaviour
  {
    public static RoundBannerUI instance;

    [SerializeField]
    private ParticleSystem burstParticles;
    [SerializeField]
    private TextMeshPro text;

    private void Awake()
    {
      instance = this;
    }

    public void StartRound(int roundNumber)
    {
      // Clip names are built from the round number, e.g. round 2 plays Announcer_R2.
      AudioController.Instance.PlaySound("Announcer_R" + roundNumber.ToString());
      text.text = string.Format(Localization.LocalizeText("ROUND {0}"), roundNumber);
      GetComponent<Animation>().Play();
    }

    public void ShowKO()
    {
      AudioController.Instance.PlaySound("Fighter_Announcer KO");
      GetComponent<Animation>().Play("ui_ko");
    }

    private void OnImpactKeyframe()
    {
      AudioController.Instance.PlaySound("rock_thump");
      burstParticles.Play();
    }

    private void OnFightKeyframe()
    {
      AudioController.Instance.PlaySound("fight_voice");
    }
  }
}
