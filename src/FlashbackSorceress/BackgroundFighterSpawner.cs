/*
 * Spawns copies of a fighter prefab under this object in time with the boss battle music. It waits
 * for that track to play, subscribes to its Koreography events, and lets text events switch timed
 * spawning on or off.
 */
using SonicBloom.Koreo;
using System.Collections;
using UnityEngine;

namespace FlashbackSorceress
{
    public class BackgroundFighterSpawner : TimedBehaviour
    {
        [SerializeField]
        private GameObject fighter;

        const string BGM_ID = "sorceress_battle_irvingboss";

        void Start()
        {
            StartCoroutine(WaitForSongToStartThenSubscribe());
        }

        IEnumerator WaitForSongToStartThenSubscribe()
        {
            yield return new WaitUntil(() => AudioController.Instance.LoopName == BGM_ID);
            AudioController.Instance.SubscribeToMusicEvent(MusicEvent);

            // Turn off until an event has hit
            enabled = false;
        }

        void OnDestroy()
        {
            if (AudioController.Instance)
            {
                AudioController.Instance.UnSubscribeToMusicEvent(BGM_ID, MusicEvent);
            }
        }

        void MusicEvent(KoreographyEvent evt)
        {
            if (evt.HasTextPayload())
            {
                // Only "FightersStart" turns spawning on and fires one spawn at once. Any other
                // text payload turns it off, and events without text leave it unchanged.
                if (evt.GetTextValue() == "FightersStart")
                {
                    // Turn spawner on
                    enabled = true;
                    // Reset and start spawning
                    Reset();
                    OnTimerReached();
                }
                else
                {
                    enabled = false;
                }
            }
        }

        protected override void OnTimerReached()
        {
            GameObject foo = Instantiate(fighter);
            foo.SetActive(true);
            // SetParent keeps the world position by default, so local position and scale are set
            // afterwards to snap the copy onto the spawner.
            foo.transform.SetParent(transform);
            // Place them at the spawner's origin
            foo.transform.localPosition = Vector2.zero;
            foo.transform.localScale = Vector3.one;
            Destroy(foo, 25f);
        }
    }
}
