/*
 * Trigger area where the player's fighter meets a speaker. Entering the area starts the speaker's
 * line, and pressing Confirm while inside cuts the speech off, plays hit sounds and unlocks an
 * achievement. The trigger callbacks track whether the player is inside, and Update reads that.
 * Each event has its own flag, so it runs at most once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFighter
{
  public class SecretAlligatorVolume : MonoBehaviour
  {
    [SerializeField]
    private DialogueSpeaker alleyGatorSpeaker;

    private bool playerIsColliding;
    private bool enterEventTriggered;
    private bool hitEventTriggered;

    private void OnTriggerEnter2D(Collider2D other)
    {
      if (other.GetComponent<PlayerFighterController>())
      {
        playerIsColliding = true;
        // The coroutine sets the flag before its first yield, and that part runs at once, so a
        // second entry already sees the flag.
        if (!enterEventTriggered)
        {
          StartCoroutine(DoEnteredEvent());
        }
      }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
      if (other.GetComponent<PlayerFighterController>())
      {
        playerIsColliding = false;
      }
    }

    private void Update()
    {
      if (InGameOptions.Paused)
        return;

      if (playerIsColliding && !hitEventTriggered && Input.GetButtonDown("Confirm"))
      {
        StartCoroutine(DoHitEvent());
      }
    }

    private IEnumerator DoEnteredEvent()
    {
      enterEventTriggered = true;
      alleyGatorSpeaker.SpeakMessage("Hey![w:0.4] What the [profanity:S]$%^@[profanity:E] u doin back here m8?");
      yield break;
    }

    private IEnumerator DoHitEvent()
    {
      hitEventTriggered = true;
      alleyGatorSpeaker.Interrupt(false);
      yield return new WaitForSeconds(0.1f);
      AudioController.Instance.PlaySound("hit");
      yield return new WaitForSeconds(0.1f);
      AudioController.Instance.PlaySound("knockout");
      // The achievement unlocks 0.7 s after the press in total.
      yield return new WaitForSeconds(0.5f);
      AchievementManager.Unlock(Achievement.ACH_FLASHBACK_FIGHTER_SECRET);
      yield break;
    }
  }
}
