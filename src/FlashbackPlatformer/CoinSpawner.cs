using UnityEngine;

namespace FlashbackPlatformer
{
	/// <summary>
	/// Spawns a coin at the spawn point, raised by a random height up to heightRange, on each
	/// timer tick and sends it left at the scroll speed. Coins already out keep moving when the
	/// spawner is disabled.
	/// </summary>
	public class CoinSpawner : TimedBehaviour
	{
		[Header("Coin Spawner")]
		[SerializeField] private GameObject coinPrefab;
		[SerializeField] private Transform spawnPoint;
		[SerializeField] private float heightRange = 3f;
		[SerializeField] private float scrollSpeed = 10f;
		[SerializeField] private float lifetime = 5f;

		protected override void OnTimerReached()
		{
			Vector3 position = spawnPoint.position + Vector3.up * Random.value * heightRange;
			GameObject coin = Instantiate(coinPrefab, position, Quaternion.identity);

			Rigidbody2D body = coin.AddComponent<Rigidbody2D>();
			body.isKinematic = true;
			body.velocity = Vector2.left * scrollSpeed;
			Destroy(coin, lifetime);
		}
	}
}
