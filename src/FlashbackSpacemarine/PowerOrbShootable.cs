/*
 * Turns a breakable into an orb that lights up once when a projectile hits it. On that hit it
 * records a progress flag, plays a sound numbered by NumOrbsHit, colours itself and its cords,
 * swaps the foot sprites and hides its pixel counterpart. On scene load, a flag that is already
 * recorded restores the lit look.
 */
using FlashbackSorceress;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class PowerOrbShootable : ProjectileBreakable
    {
        [Header("Power Orb")]
        [SerializeField] private string progressFlag;
        [SerializeField] private Color onColor;
        [SerializeField] private List<SpriteRenderer> cordSections;
        [SerializeField] private List<SpriteRenderer> feet;
        [SerializeField] private GameObject pixelOrb;
        [SerializeField] private Sprite feetSpriteOn;

        private bool on;

        public override void ApplyStateData(SceneState.SceneObjectState state)
        {
            if (GameData.SpacemarineData.HasFlag(progressFlag))
            {
                // Passing false means restoring from saved data neither re-adds the flag nor plays
                // the sound.
                SetOn(false);
            }
        }

        public override void OnProjectileHit(RayProjectile projectile)
        {
            SetOn(true);
        }

        private void SetOn(bool addFlag)
        {
            // The on guard means a second hit, or a hit after a restore, changes nothing and plays
            // no sound.
            if (!on)
            {
                on = true;

                if (addFlag)
                {
                    GameData.SpacemarineData.AddFlag(progressFlag);
                    int numHit = GameData.SpacemarineData.NumOrbsHit();
                    AudioController.Instance.PlaySound("Orb_Lofi " + numHit);
                }

                GetComponent<SpriteRenderer>().color = onColor;
                foreach (var section in cordSections)
                { 
                    section.color = onColor;
                }
                foreach (var foot in feet)
                {
                    foot.sprite = feetSpriteOn;
                }

                pixelOrb.SetActive(false);
            }
        }
    }
}
