using UnityEngine;

namespace FlashbackSpacemarine
{
    /// <summary>
    /// Chaser of the detention-center escape: once shown it drifts after the player, speeding up
    /// over time, and kills the player on reaching them.
    /// </summary>
    public class SpecterEnemy : MonoBehaviour
    {
        [SerializeField]
        private float startSpeed = 3f;

        [SerializeField]
        private float acceleration = 0.25f;

        [SerializeField]
        private float catchRadius = 1f;

        private float speed;

        private void OnEnable()
        {
            speed = startSpeed;
        }

        private void Update()
        {
            if (InGameOptions.Paused || Player.instance == null || Player.instance.Hittable.IsDead)
            {
                return;
            }

            speed += acceleration * Time.deltaTime;
            Vector2 playerPosition = Player.instance.transform.position;
            transform.position = Vector2.MoveTowards(transform.position, playerPosition, speed * Time.deltaTime);

            if (Vector2.Distance(transform.position, playerPosition) <= catchRadius)
            {
                Player.instance.Hittable.ForceDeath();
            }
        }
    }
}
