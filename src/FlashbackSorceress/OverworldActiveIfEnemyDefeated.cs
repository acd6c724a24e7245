/*
 * Checks each unpaused frame whether the enemy encounter's state reports inactive; when it does,
 * it activates the target and disables itself so the checking stops.
 */
using UnityEngine;

namespace FlashbackSorceress
{
    /// <summary>
    /// Sets a gameobject active once the enemy a defeated
    /// </summary>
    public class OverworldActiveIfEnemyDefeated : MonoBehaviour
    {
        [SerializeField] private GameObject target;
        [SerializeField] private OverworldEnemyEncounter enemy;

        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            if (enemy.GetState().active == false)
            {
                target.SetActive(true);
                this.enabled = false;
            }
        }
    }
}
