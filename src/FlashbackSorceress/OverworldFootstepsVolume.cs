/*
 * Sets the footstep sound of any object entering this volume whose children include an
 * OverworldCharacterAnim.
 */
using UnityEngine;

namespace FlashbackSorceress
{
	public class OverworldFootstepsVolume : MonoBehaviour
	{
		public FootstepSounds sound;

		private void OnTriggerEnter2D(Collider2D other)
		{
			OverworldCharacterAnim anim = other.GetComponentInChildren<OverworldCharacterAnim>();
			if (anim != null)
			{
				anim.SetFootstepSound(sound);
			}
		}
	}
}
