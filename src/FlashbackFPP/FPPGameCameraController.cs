/*
 * A game-screen camera that exposes itself as a static instance and drives the background panel
 * animation. It can unhide the "mask" sprite before the intro and play an up or down wipe clip.
 */
using System;
using UnityEngine;

using Random = UnityEngine.Random;

namespace FlashbackFPP
{
    public class FPPGameCameraController : BasicFollowCamera
    {
        public static FPPGameCameraController instance;

        [Header("Game Camera")]
        [SerializeField]
        private Animation backgroundAnim;

        private void Awake()
        {
            instance = this;
        }

        public void PreIntroAnimation()
        {
            backgroundAnim.transform.Find("mask").GetComponent<SpriteRenderer>().enabled = true;
        }

        public void WipeAnimation(bool wipeUp)
        {
            // Builds the clip name "gamepanel_wipe_up" or "gamepanel_wipe_down".
            backgroundAnim.Play("gamepanel_wipe_" + (wipeUp ? "up" : "down"));
        }
    }
}
