/*
 * Plays the Vallamir cabin scene when the player touches this trigger. The player is stopped,
 * Vallamir appears, his theme starts and a dialogue event runs with both speakers. Then the loop
 * switches to static, Vallamir hides, movement comes back and the trigger object is deactivated
 * with its saved state set inactive.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

namespace FlashbackSorceress
{
	public class CabinSequencer : MonoBehaviour
	{
		[SerializeField] private GameObject vallamir;
		[SerializeField] private OverworldPlayerController sorceress;

		#region Unity Defualts
		private void OnTriggerEnter2D(Collider2D other)
		{
			if (other.GetComponent<OverworldPlayerController>())
			{
				OnSorceressHitTrigger();
			}
		}
		#endregion

		#region Private Functions
		private void OnSorceressHitTrigger()
		{
			StartCoroutine(CabinSequence());
		}
		private IEnumerator CabinSequence()
		{
			// Turning the trigger off first keeps a second contact from starting the sequence
			// again while it runs.
			GetComponent<BoxCollider2D>().enabled = false;
			sorceress.GetComponent<OverworldMovement>().Move(new Vector2(0.01f, 0));
			sorceress.movementEnabled = false;
			vallamir.SetActive(true);
			yield return new WaitForSeconds(1.5f);
			AudioController.Instance.SetLoop("vallamir_theme");
			AudioController.Instance.SetLoopVolume(1);
			yield return new WaitForSeconds(1.5f);
			DialogueHandler.instance.RunEventById("FlashbackSorceressVallamir1", new List<DialogueSpeaker> { sorceress.GetComponentInChildren<DialogueSpeaker>(), vallamir.GetComponentInChildren<DialogueSpeaker>() });
			yield return CustomCoroutine.WaitOnCondition(() => DialogueHandler.instance.interactionOccurring);
			AudioController.Instance.SetLoop("static");
			vallamir.GetComponentInChildren<Animator>().SetTrigger("hide");
			yield return new WaitForSeconds(0.5f);
			sorceress.movementEnabled = true;
			gameObject.SetActive(false);
			GetComponent<OverworldSavedObject>().GetState().active = false;
		}
		#endregion
	}
}
