/*
 * Sets up the biker when the scene starts, depending on whether the saved lamia encounter is still
 * active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
	public class BikerEvent : MonoBehaviour
	{
		[SerializeField] private OverworldSavedObject lamiaEncounter;
		[SerializeField] private GameObject biker;

		// Use this for initialization
		void Start()
		{
			// With the encounter beaten, the biker looks happy, and the party event fires only on
			// the first such load, guarded by the BikerSaved flag.
			if (!lamiaEncounter.GetState().active)
			{
				biker.GetComponentInChildren<CharacterFace>().SetEmotion(CharacterFace.Emotion.Happy);
				if (!GameData.SorceressData.HasFlag("BikerSaved"))
				{
					GameData.SorceressData.AddFlag("BikerSaved");
					GetComponent<OverworldPartyEvent>().TriggerEvent();
				}
			}
			else
			{
				StartCoroutine(InitialEncounter());
			}
		}
		private IEnumerator InitialEncounter()
		{
			// The encounter and the biker's collider stay off while the biker pleads, and the
			// encounter is turned back on only one second after the line ends.
			lamiaEncounter.enabled = false;
			biker.GetComponent<Collider2D>().enabled = false;
			biker.GetComponentInChildren<Animator>().SetTrigger("scared");
			OverworldPlayerController.instance.movementEnabled = false;
			yield return new WaitForSeconds(1);
			DialogueSpeaker speaker = biker.GetComponentInChildren<DialogueSpeaker>();
			speaker.SpeakMessage(@"H-[w:0.2] h-[w:0.2] help!");
			yield return new WaitUntil(() => !speaker.isSpeaking);
			yield return new WaitForSeconds(1);
			lamiaEncounter.enabled = true;
		}
	}
}
