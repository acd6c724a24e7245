/*
 * Plays the "spin" animation from its first frame on layer 0 each time SaveManager raises
 * SavedGame, subscribing once in Start.
 */
using SaveLoad;

using UnityEngine;

public class SaveIndicator : MonoBehaviour
{
	[SerializeField]
	private Animator anim;

	// Use this for initialization
	private void Start ()
	{
		SaveManager.SavedGame += ShowSave;
	}

	private void OnDestroy ()
	{
		SaveManager.SavedGame -= ShowSave;
	}

	private void ShowSave()
	{
		//trigger animation for one circle
		anim.Play("spin", 0, 0f);
	}
}
