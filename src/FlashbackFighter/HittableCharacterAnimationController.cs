using UnityEngine;

namespace FlashbackFighter
{
    /// <summary>
    /// Animation controller of a fighter's body that flashes red when hit. Every sprite below it
    /// is tinted; defaultColor is the tint it returns to.
    /// </summary>
    public class HittableCharacterAnimationController : CharacterAnimationController
    {
        public Color defaultColor = Color.white;

        /// <summary>
        /// Tints every sprite of the body red.
        /// </summary>
        public void SetColorRed()
        {
            SetSpritesColor(Color.red);
        }

        /// <summary>
        /// Tints every sprite of the body back to defaultColor.
        /// </summary>
        public void SetColorDefault()
        {
            SetSpritesColor(defaultColor);
        }

        private void SetSpritesColor(Color c)
        {
            foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>())
            {
                sprite.color = c;
            }
        }
    }
}
