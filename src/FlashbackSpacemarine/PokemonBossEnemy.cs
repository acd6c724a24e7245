using System.Collections;
using UnityEngine;

namespace FlashbackSpacemarine
{
    /// <summary>
    /// First boss of the artifact room. It keeps charging at the player and hurts them on
    /// contact; its WeakspotHittable child reports hits, and lethal damage destroys it.
    /// </summary>
    public class PokemonBossEnemy : MonoBehaviour
    {
        [SerializeField]
        private float chargeSpeed = 10f;

        [SerializeField]
        private float chargeDistance = 8f;

        [SerializeField]
        private float restTime = 1.5f;

        [SerializeField]
        private float contactRadius = 1.5f;

        [SerializeField]
        private float contactDamage = 1f;

        [SerializeField]
        private string hitSoundId = "flesh_hit";

        [SerializeField]
        private string deathSoundId = "gunshot_heavy";

        private const float CONTACT_COOLDOWN = 1f;

        private float lastContactTime = float.MinValue;
        private bool dead;

        private void OnEnable()
        {
            StartCoroutine(ChargeLoop());
        }

        private void Update()
        {
            if (InGameOptions.Paused || dead || Player.instance == null)
            {
                return;
            }

            Vector2 playerPosition = Player.instance.transform.position;
            if (Vector2.Distance(transform.position, playerPosition) <= contactRadius
                && Time.time - lastContactTime > CONTACT_COOLDOWN)
            {
                lastContactTime = Time.time;
                Player.instance.Hittable.OnMeleeHit(contactDamage, transform.position);
            }
        }

        private IEnumerator ChargeLoop()
        {
            while (!dead)
            {
                yield return new WaitForSeconds(restTime);
                yield return new WaitWhile(() => InGameOptions.Paused);

                // Charges a fixed distance toward where the player stood when it set off.
                Vector2 start = transform.position;
                Vector2 direction = ((Vector2)Player.instance.transform.position - start).normalized;
                Vector2 end = start + direction * chargeDistance;
                while (!dead && Vector2.Distance(transform.position, end) > 0.01f)
                {
                    if (!InGameOptions.Paused)
                    {
                        transform.position = Vector2.MoveTowards(transform.position, end, chargeSpeed * Time.deltaTime);
                    }
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Sent up by the weakspot on every hit.
        /// </summary>
        private void OnDamageTaken()
        {
            AudioController.Instance.PlaySoundAtLimitedFrequency(hitSoundId, 0.1f);
        }

        /// <summary>
        /// Sent up by the weakspot when its health runs out.
        /// </summary>
        private void OnLethalDamage()
        {
            dead = true;
            AudioController.Instance.PlaySound(deathSoundId);
            SpacemarineCameraController.instance.ZoomPulse();
            Destroy(gameObject);
        }
    }
}
