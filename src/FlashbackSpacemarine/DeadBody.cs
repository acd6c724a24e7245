using UnityEngine;

namespace FlashbackSpacemarine
{
    /// <summary>
    /// A corpse that, unless permanent, waits a while, fades out and destroys itself.
    /// </summary>
    public class DeadBody : MonoBehaviour
    {
        public bool permanent;

        [SerializeField]
        private float decayDelay = 10f;

        [SerializeField]
        private float decaySpeed = 0.1f;

        /// <summary>
        /// Alpha lost per second once the corpse starts to fade.
        /// </summary>
        public float DecaySpeed { get { return decaySpeed; } set { decaySpeed = value; } }

        private float age;
        private float alpha = 1f;

        private void Update()
        {
            if (InGameOptions.Paused || permanent)
            {
                return;
            }

            age += Time.deltaTime;
            if (age < decayDelay)
            {
                return;
            }

            alpha -= decaySpeed * Time.deltaTime;
            SetAlpha(Mathf.Max(alpha, 0f));

            if (alpha <= 0f)
            {
                Destroy(gameObject);
            }
        }

        private void SetAlpha(float a)
        {
            foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>())
            {
                Color c = sprite.color;
                c.a = a;
                sprite.color = c;
            }

            // A LerpColor on the corpse would pull the alpha back, so its target fades too.
            LerpColor lerpColor = GetComponent<LerpColor>();
            if (lerpColor != null)
            {
                lerpColor.intendedColor.a = a;
            }
        }
    }
}
