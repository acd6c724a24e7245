/*
 * Runs the ending cutscene from Start as one coroutine while scene1 loads in the background. The
 * steps are timed waits, walks driven each frame, and dialogue events that the sequence waits out
 * by polling interactionOccurring. Two points wait on flags set only by OnSorceressPossess and
 * OnSorceressHitGround, which nothing in this class calls, so the scene holds there until they are
 * called. The load is completed only at the very end, after returningFromFlashback is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
	public class EndSceneSequence : MonoBehaviour
	{
		[SerializeField] private Sprite bulbOff;
		[SerializeField] private Sprite bulbOn;
		[SerializeField] private GameObject lightObj;
		[SerializeField] private SpriteRenderer lightBulb;
		[SerializeField] private GameObject litScene;
		[SerializeField] private ScreenEffects effects;
		[SerializeField] private Animation door;
		[SerializeField] private DialogueSpeaker irvingDialogue;
		[SerializeField] private DialogueSpeaker sorceressDialogue;
		[SerializeField] private DialogueSpeaker spacemarineDialogue;
		[SerializeField] private GameObject glitchingSpacemarine;
		[SerializeField] private GameObject vallamirObj;
		[SerializeField] private LerpPosition cameraMove;

		private bool sorceressPossessed;
		private bool sorceressHitGround;

		private void Start()
		{
			StartCoroutine(EndSequence());
			// The loop starts silent and is then faded back in.
			AudioController.Instance.SetLoopVolume(0);
			AudioController.Instance.FadeInLoop(0.1f);
			SetLightOn(false);
		}
		/// <summary>
		/// Switches the bulb sprite, the light object and the lit scene together, so the room is
		/// either fully lit or fully dark.
		/// </summary>
		private void SetLightOn(bool on)
		{
			lightBulb.sprite = (on) ? bulbOn : bulbOff;
			lightObj.SetActive(on);
			litScene.SetActive(on);
		}

		private void OnSorceressPossess()
		{
			sorceressPossessed = true;
		}
		private void OnSorceressHitGround()
		{
			sorceressHitGround = true;
		}

		/// EndSequence ///
		private IEnumerator EndSequence()
		{
			// The load starts at once, so scene1 can be ready by the time CompleteAsyncLoad is
			// called at the end.
			SceneLoader.StartAsyncLoad("scene1");
			yield return new WaitForSeconds(8);
			AudioController.Instance.PlaySound("Laboratory_Light");
			// Flickers the light on, off, on, off and on, with 0.1 s between steps, leaving it on.
			SetLightOn(true);
			yield return new WaitForSeconds(0.1f);
			SetLightOn(false);
			yield return new WaitForSeconds(0.1f);
			SetLightOn(true);
			yield return new WaitForSeconds(0.1f);
			SetLightOn(false);
			yield return new WaitForSeconds(0.1f);
			SetLightOn(true);
			yield return new WaitForSeconds(3);
			door.Play();
			yield return new WaitForSeconds(1);
			irvingDialogue.gameObject.SetActive(true);
			Animator irvingAnim = irvingDialogue.GetComponentInChildren<Animator>();
			irvingAnim.SetBool("movingforward", true);
			// Irving walks left at 2 units per second until x is 0.4 or less; from x = 2.4 that
			// takes about one second.
			while (irvingDialogue.transform.position.x > 0.4f)
			{
				irvingDialogue.transform.position = (Vector2)irvingDialogue.transform.position + Vector2.left * Time.deltaTime * 2;
				yield return new WaitForEndOfFrame();
			}
			irvingAnim.SetBool("movingforward", false);
			irvingAnim.GetComponentInChildren<RecursiveSortingOrder>().SetSortingLayer("Character");
			yield return new WaitForSeconds(2);
			DialogueHandler.instance.RunEventById("FlashbackSorceressEnding1", new List<DialogueSpeaker> { sorceressDialogue, spacemarineDialogue, irvingDialogue });
			// The dialogue event is treated as over once interactionOccurring reads false.
			yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
			AudioController.Instance.PlaySound("glitch");
			spacemarineDialogue.gameObject.SetActive(false);
			glitchingSpacemarine.SetActive(true);
			effects.GlitchScreen(0.3f);
			DialogueSpeaker glitchDialogue = glitchingSpacemarine.GetComponentInChildren<DialogueSpeaker>();
			glitchDialogue.SpeakMessage(@"I-[w:0.4] Chandrelle, I regret this[-]");
			yield return new WaitUntil(() => !glitchDialogue.isSpeaking);
			glitchingSpacemarine.SetActive(false);
			AudioController.Instance.PlaySound("glitch");
			effects.GlitchScreen(0.15f);
			yield return new WaitForSeconds(2);
			DialogueHandler.instance.RunEventById("FlashbackSorceressEnding2", new List<DialogueSpeaker> { sorceressDialogue, irvingDialogue });
			yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
			vallamirObj.SetActive(true);
			vallamirObj.GetComponentInChildren<Animator>().SetTrigger("emerge");
			yield return new WaitForSeconds(3);
			DialogueSpeaker vallamirDialogue = vallamirObj.GetComponentInChildren<DialogueSpeaker>();
			DialogueHandler.instance.RunEventById("FlashbackSorceressEnding3", new List<DialogueSpeaker> { sorceressDialogue, irvingDialogue, vallamirDialogue });
			yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
			vallamirObj.GetComponentInChildren<Animator>().SetTrigger("possess");
			yield return new WaitUntil(() => sorceressPossessed);
			effects.FadeIn(Color.white, 0.5f, true);
			CharacterFace face = sorceressDialogue.GetComponentInChildren<CharacterFace>();
			face.SetEmotion(CharacterFace.Emotion.Possessed);
			// The eyes are disabled and stop blinking during the possession, and blinking is
			// turned back on 0.75 s later.
			face.eyes.enabled = false;
			face.eyes.SetBlinking(false);
			sorceressDialogue.GetComponentInChildren<Animator>().SetTrigger("possess");
			// Points the camera at a spot one unit above the sorceress's animator.
			cameraMove.intendedPos = (Vector2)sorceressDialogue.GetComponentInChildren<Animator>().transform.position + Vector2.up;
			yield return new WaitForSeconds(0.75f);
			face.eyes.SetBlinking(true);
			yield return new WaitUntil(() => sorceressHitGround);
			// The 0.001 duration makes this fade effectively instant.
			effects.FadeOut(Color.white, 0.001f);
			yield return new WaitForSeconds(4);
			door.Stop();
			door.Play();
			irvingAnim.transform.parent.localScale = Vector2.one;
			irvingAnim.SetBool("movingforward", true);
			irvingAnim.GetComponentInChildren<RecursiveSortingOrder>().SetSortingLayer("EnvironmentBack");
			// Irving walks back right at the same speed until x reaches 2.4, with his sorting
			// layer set to EnvironmentBack for the exit.
			while (irvingDialogue.transform.position.x < 2.4f)
			{
				irvingDialogue.transform.position = (Vector2)irvingDialogue.transform.position + Vector2.right * Time.deltaTime * 2;
				yield return new WaitForEndOfFrame();
			}
			irvingAnim.SetBool("movingforward", false);
			yield return new WaitForSeconds(4);
			// Setting returningFromFlashback before completing the load means the flag is already
			// in place when scene1 takes over.
			FlashbackManager.returningFromFlashback = true;
			SceneLoader.CompleteAsyncLoad();
		}
	}
}
