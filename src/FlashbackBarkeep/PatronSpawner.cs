/*
 * Keeps its own list of the patrons it made, dropping destroyed ones each frame so their counter
 * spots become free again, and gives each new patron the first spot that no listed patron holds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackBarkeep
{
    /// <summary>
    /// While enabled, sends a new patron from its position to a free counter spot every spawn
    /// interval. The patrons it sent can be hidden and shown together.
    /// </summary>
    public class PatronSpawner : MonoBehaviour
    {
        [SerializeField]
        private BarPatron patronPrefab;
        [SerializeField]
        private List<Transform> counterSpots = new List<Transform>();
        [SerializeField]
        private float spawnInterval = 2.5f;

        private List<BarPatron> patrons = new List<BarPatron>();
        private float timer;

        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            patrons.RemoveAll(p => p == null);

            timer += Time.deltaTime;
            if (timer < spawnInterval)
            {
                return;
            }

            // The timer is reset only when a spot is found, so with the counter full it stays past
            // the interval and a patron appears on the first frame a spot frees.
            Transform spot = counterSpots.Find(s => !patrons.Exists(p => p.CounterSpot == s));
            if (spot != null)
            {
                timer = 0f;
                // Patrons go under the spawner's parent, not the spawner, so turning the spawner
                // off leaves them in place.
                BarPatron patron = Instantiate(patronPrefab, transform.position, Quaternion.identity, transform.parent);
                patron.SetCounterSpot(spot);
                patron.gameObject.SetActive(true);
                patrons.Add(patron);
            }
        }

        public void SetPatronsActive(bool active)
        {
            patrons.RemoveAll(p => p == null);
            foreach (BarPatron patron in patrons)
            {
                patron.gameObject.SetActive(active);
            }
        }
    }
}
