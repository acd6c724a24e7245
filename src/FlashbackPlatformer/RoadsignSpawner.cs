using System.Collections.Generic;
using UnityEngine;

namespace FlashbackPlatformer
{
	/// <summary>
	/// Spawns the road signs in turn at the spawn point on each timer tick and scrolls them left,
	/// removing each once it passes despawnX. Stop ends the spawning and halts the signs where
	/// they are.
	/// </summary>
	public class RoadsignSpawner : TimedBehaviour
	{
		[Header("Roadsign Spawner")]
		[SerializeField] private List<GameObject> roadsigns = new List<GameObject>();
		[SerializeField] private Transform spawnPoint;
		[SerializeField] private float scrollSpeed = 10f;
		[SerializeField] private float despawnX = -30f;

		private List<GameObject> spawnedSigns = new List<GameObject>();
		private int nextSign;
		private bool stopped;

		protected override bool Paused
		{
			get { return stopped || InGameOptions.Paused; }
		}

		protected override void OnTimerReached()
		{
			spawnedSigns.Add(Instantiate(roadsigns[nextSign], spawnPoint.position, Quaternion.identity));
			nextSign = (nextSign + 1) % roadsigns.Count;
		}

		private void Update()
		{
			if (Paused)
			{
				return;
			}

			for (int i = spawnedSigns.Count - 1; i >= 0; i--)
			{
				GameObject sign = spawnedSigns[i];
				sign.transform.position += Vector3.left * scrollSpeed * Time.deltaTime;
				if (sign.transform.position.x < despawnX)
				{
					Destroy(sign);
					spawnedSigns.RemoveAt(i);
				}
			}
		}

		public void Stop()
		{
			stopped = true;
		}
	}
}
