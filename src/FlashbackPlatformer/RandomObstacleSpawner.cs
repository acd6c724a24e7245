using System.Collections.Generic;
using UnityEngine;

namespace FlashbackPlatformer
{
	/// <summary>
	/// Spawns a random obstacle at the spawn point on each timer tick and sends it left at the
	/// scroll speed. Progress through the level is the share of obstacleCount spawned; the last
	/// one starts the boarding level's jump sequence.
	/// </summary>
	public class RandomObstacleSpawner : TimedBehaviour
	{
		[Header("Obstacle Spawner")]
		[SerializeField] private List<GameObject> obstacles = new List<GameObject>();
		[SerializeField] private Transform spawnPoint;
		[SerializeField] private float scrollSpeed = 10f;
		[SerializeField] private float lifetime = 5f;
		[SerializeField] private int obstacleCount = 30;

		private List<GameObject> spawnedObjects = new List<GameObject>();
		private int spawnedCount;

		/// <summary>
		/// 0 at the start of the level, 1 once every obstacle has spawned.
		/// </summary>
		public float normalizedProgressValue
		{
			get { return Mathf.Clamp01(spawnedCount / (float)obstacleCount); }
		}

		protected override void OnTimerReached()
		{
			if (spawnedCount >= obstacleCount)
			{
				return;
			}

			GameObject obstacle = Instantiate(obstacles[Random.Range(0, obstacles.Count)], spawnPoint.position, Quaternion.identity);
			Rigidbody2D body = obstacle.AddComponent<Rigidbody2D>();
			body.isKinematic = true;
			body.velocity = Vector2.left * scrollSpeed;
			Destroy(obstacle, lifetime);
			spawnedObjects.Add(obstacle);

			spawnedCount++;
			if (spawnedCount == obstacleCount)
			{
				BoardingLevelController.instance.SendMessage("StartJumpSequence");
			}
		}

		/// <summary>
		/// Removes every obstacle still on screen.
		/// </summary>
		public void ClearAllObjects()
		{
			foreach (GameObject obstacle in spawnedObjects)
			{
				if (obstacle != null)
				{
					Destroy(obstacle);
				}
			}
			spawnedObjects.Clear();
		}
	}
}
