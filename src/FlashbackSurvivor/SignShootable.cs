/*
 * Shooting the sign turns off its collider so it can't be hit twice, swaps in the broken sprite,
 * hides the icon, starts the particles and plays a wood-break sound.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
    public class SignShootable : SWKModShootable
    {
        [SerializeField] private SpriteRenderer icon;
        [SerializeField] private Sprite brokenSprite;
        [SerializeField] private GameObject particles;

        public override bool OnShoot()
        {
            GetComponent<Collider2D>().enabled = false;
            GetComponent<SpriteRenderer>().sprite = brokenSprite;
            particles.SetActive(true);
            icon.enabled = false;
            AudioController.Instance.PlaySound("wood_break_1");
            return true;
        }
    }
}
