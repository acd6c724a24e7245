using UnityEngine;

namespace FlashbackPlatformer
{
	/// <summary>
	/// Fires the player into the boarding level: plays its firing animation and sound and launches
	/// the player from the muzzle.
	/// </summary>
	public class Cannon : MonoBehaviour
	{
		public static Cannon instance;

		[SerializeField] private Transform muzzle;

		[Header("Sound Effects")]
		[SerializeField] private string launchSound;

		private void Awake()
		{
			instance = this;
		}

		public void StartLaunch()
		{
			GetComponent<Animation>().Play();
			AudioController.Instance.PlaySound(launchSound);

			PlatformerController.instance.transform.position = muzzle.position;
			PlatformerController.instance.Launch();
		}
	}
}
