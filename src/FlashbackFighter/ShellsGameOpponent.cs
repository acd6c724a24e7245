using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFighter
{
    /// <summary>
    /// Third opponent of the champion fight, a shell game: the fighter hides among look-alike
    /// shells and they swap places. While shuffling every strike is blocked; afterwards only a
    /// strike at the real one lands, and each hit starts a new shuffle. It strikes at the player
    /// when the player comes within range.
    /// </summary>
    public class ShellsGameOpponent : AIFighterController
    {
        [Header("Shells Game")]
        [SerializeField] private List<LerpPosition> shells = new List<LerpPosition>();
        [SerializeField] private int swapsPerShuffle = 5;
        [SerializeField] private float swapTime = 0.4f;
        [SerializeField] private float strikeTime = 2.5f;

        private bool activated;
        private bool shuffling;
        private float strikeTimer;

        public void Activate()
        {
            activated = true;
            StartCoroutine(Shuffle());
        }

        /// <summary>
        /// Refills health and starts over with a new shuffle, after the player is revived.
        /// </summary>
        public void Reset()
        {
            StopAllCoroutines();
            RefillHealth();
            striking = false;
            shuffling = false;
            strikeTimer = 0f;
            SetInputEvents();
            Activate();
        }

        protected override void OnHit(FighterController.StrikeType type, float knockBack = 0f)
        {
            base.OnHit(type, knockBack);
            if (!KnockedOut)
            {
                StartCoroutine(Shuffle());
            }
        }

        /// <summary>
        /// Swaps two random places at a time among the fighter and its shells; autoDefend blocks
        /// all strikes until the shuffle ends.
        /// </summary>
        private IEnumerator Shuffle()
        {
            shuffling = true;
            autoDefend = true;
            List<LerpPosition> places = new List<LerpPosition>(shells);
            places.Add(GetComponent<LerpPosition>());
            for (int i = 0; i < swapsPerShuffle; i++)
            {
                int a = Random.Range(0, places.Count);
                int b = (a + Random.Range(1, places.Count)) % places.Count;
                Vector2 posA = places[a].Position;
                places[a].Position = new Vector2(places[b].Position.x, posA.y);
                places[b].Position = new Vector2(posA.x, places[b].Position.y);
                AudioController.Instance.PlaySound("swish");
                yield return new WaitForSeconds(swapTime);
            }
            autoDefend = false;
            shuffling = false;
            strikeTimer = 0f;
        }

        private void Update()
        {
            if (InGameOptions.Paused) return;
            if (!activated || shuffling || striking || KnockedOut) return;

            strikeTimer += Time.deltaTime;
            if (strikeTimer > strikeTime && InStrikingRange())
            {
                strikeTimer = 0f;
                StartCoroutine(WarnThenStrike((FighterController.StrikeType)Random.Range(0, 3)));
            }
        }
    }
}
