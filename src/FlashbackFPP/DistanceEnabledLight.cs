/*
 * Each unpaused frame, switches the attached Light on only while the player is closer than
 * maxDistance (default 10 units), otherwise off.
 */
using UnityEngine;

namespace FlashbackFPP
{
	public class DistanceEnabledLight : MonoBehaviour
	{
		private Light lightComponent;
		
		[SerializeField]
		private float maxDistance = 10f;
		
		void Start()
		{
			lightComponent = GetComponent<Light>();
		}
		
		void Update()
		{
			if (InGameOptions.Paused)
			{
				return;
			}

			lightComponent.enabled = Vector3.Distance(FirstPersonController.instance.transform.position, transform.position) < maxDistance;
		}
	}
}
