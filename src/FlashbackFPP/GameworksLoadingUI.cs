/*
 * A scripted loading screen. After 2 s it shows each loading item localized with 0 to 3 trailing
 * dots, adding a dot every dotTime. totalLength is split evenly across the items, then it fires
 * "complete" and shows the completion text for 1 s.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace FlashbackFPP
{
    public class GameworksLoadingUI : MonoBehaviour
    {
        [SerializeField]
        private float totalLength;

        [Header("Refs")]
        [SerializeField]
        private Animator anim;
        [SerializeField]
        private TextMeshPro text;
        

        [Header("Loading Params")]
        public List<string> loadingItems = new List<string>();
        [SerializeField]
        private float dotTime = 0.5f;

        public IEnumerator LoadingSequence()
        {
            gameObject.SetActive(true);
            this.text.text = String.Empty;

            yield return new WaitForSeconds(2f);

            // For example, totalLength 6 with 3 items gives 2 s per item. With an empty list the
            // float division gives infinity, but no item runs and it goes straight to completion.
            float lengthPerItem = this.totalLength / this.loadingItems.Count;

            // The dot count carries over from one item to the next instead of resetting.
            int dotsCounter = 0;
            foreach (string item in this.loadingItems)
            {
                float timer = 0.0f;

                // Time moves in whole dotTime steps, so an item's span rounds up. With 2.2 s and
                // dotTime 0.5, the item shows for 2.5 s.
                while (timer < lengthPerItem)
                {
                    this.text.text = Localization.LocalizeText(item, false);

                    for (int i = 0; i < dotsCounter; i++)
                    {
                        this.text.text += ".";
                    }

                    yield return new WaitForSeconds(this.dotTime);

                    timer += this.dotTime;
                    dotsCounter++;
                    if (dotsCounter > 3)
                    {
                        dotsCounter = 0;
                    }
                }
            }
            anim.SetTrigger("complete");
            this.text.text = Localization.LocalizeText("Loading complete.", false);

            yield return new WaitForSeconds(1f);
        }
    }
}
