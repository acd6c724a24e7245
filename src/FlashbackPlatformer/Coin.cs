using UnityEngine;

namespace FlashbackPlatformer
{
	/// <summary>
	/// A pickup: touching or shooting it adds one to the player's coin count.
	/// </summary>
	public class Coin : PlatformerCollidable
	{
		[Header("Sound Effects")]
		[SerializeField] private string collectSound;

		public override void OnCollision()
		{
			Collect();
		}

		public void Collect()
		{
			PlatformerController.instance.CoinCount++;
			AudioController.Instance.PlaySound(collectSound);
			Destroy(gameObject);
		}
	}
}
