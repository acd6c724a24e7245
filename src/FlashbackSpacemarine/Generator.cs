/*
 * Runs a scripted hacking sequence on a generator, which a caller starts as a coroutine. It swaps
 * to the hacking visuals, then after one second shows the screen and case lights and starts a beep
 * loop. It turns each light red 1.5 s apart. Finally it switches off the glow, columns and lights,
 * blackens the cords and stops the beeps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class Generator : MonoBehaviour
    {
        [SerializeField]
        private GameObject glow;

        [SerializeField]
        private GameObject screen;

        [SerializeField]
        private GameObject hackingParent;

        [SerializeField]
        private GameObject notHackingParent;

        [SerializeField]
        private GameObject caseLights;

        [SerializeField]
        private List<SpriteRenderer> lights;

        [SerializeField]
        private Sprite redLightSprite;

        [SerializeField]
        private List<GameObject> columns3D;

        [SerializeField]
        private Transform cordsParent;

        public IEnumerator HackSequence()
        {
            hackingParent.SetActive(true);
            notHackingParent.SetActive(false);

            AudioController.Instance.PlaySound("PlaceItem_Generic 1");

            yield return new WaitForSeconds(1f);

            screen.SetActive(true);
            caseLights.SetActive(true);

            // The handle is kept so the endless beep loop can be stopped at the end of the
            // sequence.
            var lightsBeep = StartCoroutine(LoopBeeps());

            yield return new WaitForSeconds(3f);

            // Total running time is 4 s plus 1.5 s per light, e.g. 8.5 s with three lights.
            foreach (var l in lights)
            {
                l.sprite = redLightSprite;

                AudioController.Instance.PlaySound("PotionMachine_Overload");

                yield return new WaitForSeconds(1.5f);
            }

            glow.SetActive(false);

            foreach (var g in columns3D)
            {
                g.SetActive(false);
            }

            foreach ( var s in cordsParent.GetComponentsInChildren<SpriteRenderer>() )
            {
                s.color = Color.black;
            }

            AudioController.Instance.PlaySound("PotionMachine_Overload");
            AudioController.Instance.PlaySound("PotionMachine_Off");

            caseLights.SetActive(false);
            screen.SetActive(false);

            StopCoroutine(lightsBeep);
        }

        private IEnumerator LoopBeeps()
        {
            // Never ends on its own; it runs until HackSequence stops it or the GameObject is
            // deactivated or destroyed.
            while (true)
            {
                AudioController.Instance.PlaySound("computer_voice");
                yield return new WaitForSeconds(0.5f);
            }
        }
    }
}
