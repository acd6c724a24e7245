using System.Collections;
using UnityEngine;

namespace FlashbackSpacemarine
{
    /// <summary>
    /// Small spider belched out by the giant boss: it runs to the point it was sent to, then goes
    /// for the player like any melee enemy. Killing it destroys it.
    /// </summary>
    public class SpiderSpawnEnemy : MeleeEnemy
    {
        public void MoveTo(Vector2 point)
        {
            StartCoroutine(RunToThenAttack(point));
        }

        private IEnumerator RunToThenAttack(Vector2 point)
        {
            // Waits a frame so Start, which holds the enemy in place, has run first.
            yield return null;
            MoveToPoint(point, true);
            yield return new WaitUntil(() => DestinationReached);
            Alert(Player.instance.Humanoid);
        }
    }
}
