/*
 * Click toggles the room music between paused and playing, with stop and start sound effects, and
 * flips the Animator's enabled flag alongside it.
 */
using UnityEngine;

public class GramophoneInteractable : EnvironmentInteractable {

	[SerializeField] private RoomAudioSource audioSource;

	/// <summary>
	/// Starts false, so the first toggle pauses.
	/// </summary>
	private bool paused;

	public override void OnCursorSelectEnd()
	{
		TogglePaused(true);
	}

	public void TogglePaused(bool playSFX)
	{
		paused = !paused;
		if (paused)
		{
			audioSource.GetComponent<AudioSource>().Pause();
			if (playSFX)
			{
				AudioController.Instance.PlaySoundAtLimitedFrequency("gramophone_stop", 0.75f);
			}
		}
		else
		{
			audioSource.GetComponent<AudioSource>().UnPause();
			audioSource.FadeToRoomVolume();
			if (playSFX)
			{
				AudioController.Instance.PlaySound("gramophone_start");
			}
		}
		GetComponent<Animator>().enabled = !GetComponent<Animator>().enabled;
	}
}
