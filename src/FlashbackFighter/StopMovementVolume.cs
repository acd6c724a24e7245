/*
 * Trigger that locks one side of the player's movement while the player is inside: left when
 * lockLeft is set, otherwise right. It remembers the last player it touched, so Disable can switch
 * off the collider and release both locks.
 */
using UnityEngine;

namespace FlashbackFighter
{
  public class StopMovementVolume : MonoBehaviour
  {
    public bool lockLeft;
    private PlayerFighterController player;

    public void Disable()
    {
      GetComponent<BoxCollider2D>().enabled = false;
      if (player != null)
      {
        player.SetMovementLocked(false, false);
      }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
      TrySetMovementLocked(true, other);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
      TrySetMovementLocked(false, other);
    }

    private void TrySetMovementLocked(bool locked, Collider2D col)
    {
      var player = col.GetComponent<PlayerFighterController>();
      if (player != null)
      {
        this.player = player;
        if (lockLeft)
        {
          // Each call also clears the lock on the other side.
          player.SetMovementLocked(locked, false);
        }
        else
        {
          player.SetMovementLocked(false, locked);
        }
      }
    }
  }
}
