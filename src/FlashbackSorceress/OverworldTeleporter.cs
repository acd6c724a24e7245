/*
 * Teleport pads with two modes. A town pad is lit when a named flag is set; any other pad is lit
 * when a death position exists, and during one stretch of progress a fallback death position is
 * written first. Touching a lit pad snaps the player to it and disables movement, then starts an
 * async scene load, plays the teleport animation and fade, updates the save data and completes the
 * load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
    public class OverworldTeleporter : MonoBehaviour
    {
        /// <summary>
        /// Set to true just before a non-void load completes; nothing in this class sets it back to
        /// false.
        /// </summary>
        public static bool teleportedFromLastScene = false;
        
        [SerializeField] private Animation anim;
        [SerializeField] private Sprite onSprite;
        [SerializeField] private Sprite offSprite;
        [SerializeField] private bool toTown;
        [SerializeField] private bool toVoid;
        [SerializeField] private string flagToSetOn;
        private void Start()
        {
            if (toTown)
            {
                SetOn(GameData.SorceressData.HasFlag(flagToSetOn));
            }
            else
            {
                // The fallback is written only when the stored death position is not already in
                // that scene, and only between the "ShipIntro" and "Orb3Found" flags.
                if (GameData.SorceressData.deathPosition == null || !(GameData.SorceressData.deathPosition.scene == "flashback_sorceress_4"))
                {
                    if (GameData.SorceressData.HasFlag("ShipIntro") && !GameData.SorceressData.HasFlag("Orb3Found"))
                    {
                        GameData.SorceressData.deathPosition = new SorceressFlashbackData.PositionEntry("flashback_sorceress_4", Vector2.down);
                    }
                }
                // Evaluated after any fallback assignment above, so that assignment can turn the
                // pad on.
                SetOn(GameData.SorceressData.DeathPositionSet());
            }
        }

        public void SetOn(bool on)
        {
            anim.GetComponent<SpriteRenderer>().sprite = on ? onSprite : offSprite;
            if(on)
                anim.Play();
            else 
                anim.Stop();
            // A pad that is off has its collider disabled, so OnTriggerEnter2D cannot start a
            // teleport.
            GetComponent<BoxCollider2D>().enabled = on;
        }
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.GetComponent<OverworldPlayerController>())
            {
                Teleport();
            }
        }

        public void Teleport()
        {
            var movement = OverworldPlayerController.instance.GetComponent<OverworldMovement>();
            // Snaps the player to the pad's position before the scripted step and animation.
            movement.SetPosition(transform.position);
            OverworldPlayerController.instance.movementEnabled = false;
            StartCoroutine(DoTeleport());
        }
        private IEnumerator DoTeleport()
        {
            // This overwrites the field, so once "LazarusDarkSword" is set the pad stays non-void
            // for the rest of its life. toVoid only changes the destination when toTown is also
            // set.
            toVoid = toVoid && !GameData.SorceressData.HasFlag("LazarusDarkSword");
            if(toTown)
                SceneLoader.StartAsyncLoad(toVoid ? "flashback_sorceress_2_void" : "flashback_sorceress_1");
            else
                SceneLoader.StartAsyncLoad(GameData.SorceressData.deathPosition.scene);

            yield return new WaitForSeconds(0.5f);
            
            var movement = OverworldPlayerController.instance.GetComponent<OverworldMovement>();
            movement.Move(Vector2.down);
            yield return new WaitForSeconds(0.5f);
            
            movement.GetComponentInChildren<Animator>().SetTrigger("teleport");
            AudioController.Instance.PlaySound("MagicTeleporter_Use");
            
            yield return new WaitForSeconds(1f);
            OverworldCameraController.instance.Effects.FadeOut(Color.black, 0.25f);

            yield return new WaitForSeconds(1f);

            if (toVoid)
            {
                
            }
            else if(toTown)
            {
                // Both non-void branches raise the static flag and update the save data before the
                // load completes.
                teleportedFromLastScene = true;
                GameData.SorceressData.ResetInTown(false);
            }
            else
            {
                teleportedFromLastScene = true;
                GameData.SorceressData.OnTeleport();
            }
            SceneLoader.CompleteAsyncLoad();
        }
        
    }
}
