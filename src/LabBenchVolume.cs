/*
 * Runs the lab bench scenes around the sorceress's flashback. Once the cauldron is completed,
 * Update enables the bench and starts StartFlashbackSequence when the selected character presses
 * EnterDoor inside it; that sequence lays her down, runs the machine effects and starts the
 * flashback. After the flashback, touching the bench as the sorceress lays her down at once and
 * runs ReturnFromFlashbackSequence. That sequence plays the lightning, reveals Vallamir, restores
 * her and sets VallamirReleased, which blocks both sequences from then on. Start shows Vallamir
 * directly if that flag was already set.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

public class LabBenchVolume : CharacterCollisionVolume{
	[SerializeField]
	private LabCauldron cauldron;
	[SerializeField]
	private SpriteRenderer helmet;
	[SerializeField]
	private Transform marker;

	[SerializeField]
	private Animator fanJoint;
	[SerializeField]
	private Animator pipes;
	[SerializeField]
	private GameObject darkMask;
	[SerializeField]
	private ParticleSystem sparks;
	[SerializeField]
	private List<ParticleSystem> smokeParticles;
	[SerializeField]
	private Animation lightningAnim;
	[SerializeField]
	private SpriteRenderer l1;
	[SerializeField]
	private SpriteRenderer l2;
	[SerializeField]
	private GameObject vallamir;
	[SerializeField]
	private List<LabLightInteractable> lightSwitches;
	
	/// <summary>
	/// Set when the first sequence starts, so Update cannot start it a second time before the
	/// progress flag changes.
	/// </summary>
	private bool startedFlashbackSequence;

	/// <summary>
	/// Holds the spark loop from the return sequence so it can be stopped before the lightning; the
	/// loop from the first sequence is not stored.
	/// </summary>
	private Coroutine flickerRoutine;

	private void Start(){
		if (GameData.ProgressFlagMet(GameData.MainProgressFlag.VallamirReleased)){
			vallamir.SetActive(true);
			CustomCoroutine.WaitThenExecute(float.MinValue, SetVallamirFace);
		}
	}

	private void SetVallamirFace(){
		vallamir.GetComponentInChildren<CharacterFace>().SetEmotion(CharacterFace.Emotion.Quiet);
	}

	protected override void OnCharacterCollision(Character character){
		// Acts only for the sorceress before Vallamir is released. After her flashback has
		// started, contact begins the return sequence; before that, it only shows the enter hint,
		// and Update handles the key press.
		if (!GameData.ProgressFlagMet(GameData.MainProgressFlag.VallamirReleased)
		    && CharacterSelector.instance.currentCharacter.type == Character.Type.Sorceress){

			if (GameData.ProgressFlagMet(GameData.MainProgressFlag.SorceressFlashbackStarted)){
				PlaceSorceressOnBench();
				StartCoroutine(ReturnFromFlashbackSequence());
			}
			
			else{
				ControlsHintManager.instance.ShowEnterDoor(true);
			}
		}
	}

	protected override void OnCharacterExit(Character character){
		ControlsHintManager.instance.ShowEnterDoor(false);
	}
	
	/// <summary>
	/// Applies at once the lying-down steps that StartFlashbackSequence spreads over several
	/// seconds; the laying bool is cleared again near the end of ReturnFromFlashbackSequence.
	/// </summary>
	private void PlaceSorceressOnBench(){
		Character sorceress = CharacterSelector.instance.currentCharacter;
		
		sorceress.animationController.GetComponent<Animator>().SetBool("laying", true);
		SetLayingDown(sorceress);
		
		sorceress.Dialogue.face.eyes.enabled = false;
		sorceress.Dialogue.face.eyes.SetBlinking(true);
		SetHelmetSortingOrder("Character", 500);
		SetHeadlampOn(sorceress, false);
	}
	
	#region Flashback Sequence
	private void SetLayingDown(Character character){
		// Moves the character to the marker's x at grounded height and faces it right. The head is
		// aimed at a far upper-right point and then disabled, so it holds that pose.
		character.Movement.PushToPosition(new Vector2(marker.position.x, WorldManager.instance.GetCharacterGroundedHeight(character)), 3.5f, true);
		character.animationController.SetFacing(Facing.Right);
		character.animationController.Head.TrackPoint(new Vector2(float.MaxValue, float.MaxValue));
		character.animationController.Head.enabled = false;
	}

	private void SetHeadlampOn(Character character, bool on){
		// Characters without a head object, or whose head object has no GrabbableLanternLight, are
		// left alone. Disabling the light also stops its Update, which would otherwise switch the
		// light back on every frame while it is worn.
		GrabbableObject grabbable = character.headObject;
		if (grabbable != null){
			GrabbableLanternLight light = grabbable.GetComponent<GrabbableLanternLight>();
			if (light != null){
				light.enabled = on;
				light.SetOn(on);
			}
		}
	}

	/// <summary>
	/// Needs a child named "cap" under the helmet. The cap shares the helmet's layer and is drawn
	/// 10 orders above it.
	/// </summary>
	private void SetHelmetSortingOrder(string layer, int order){
		helmet.sortingLayerID = SortingLayer.NameToID(layer);
		helmet.sortingOrder = order;
		SpriteRenderer cap = helmet.transform.Find("cap").GetComponent<SpriteRenderer>();
		cap.sortingLayerID = helmet.sortingLayerID;
		cap.sortingOrder = helmet.sortingOrder + 10;
	}

	private IEnumerator StartFlashbackSequence(){
		
		foreach (LabLightInteractable l in lightSwitches) {
			l.SetOn(true,false);
		}

		Character character = CharacterSelector.instance.currentCharacter;
		character.Movement.SetMovementBlocked(true);
		
		DialogueHandler.instance.RunEventForCurrentCharacter("SorceressLabBench");

		// Waits for the bench dialogue to finish, then sets interactionOccurring itself for the
		// rest of the sequence.
		yield return new WaitUntil(() => {
			return !DialogueHandler.instance.interactionOccurring;
		});
		
		DialogueHandler.instance.interactionOccurring = true;
		character.animationController.GetComponent<Animator>().SetTrigger("labbench");
		
		SetLayingDown(character); 
		
		// Timeline after the dialogue: helmet layer at 1 s, headlamp off at 2 s, eyes closed at 4
		// s, fan and sparks at 5.5 s, pipes and smoke from 7.5 s.
		yield return new WaitForSeconds(1);
		SetHelmetSortingOrder("Character", 500);
		
		yield return new WaitForSeconds(1);
		SetHeadlampOn(character, false);
		
		yield return new WaitForSeconds(2);
		character.Dialogue.face.eyes.enabled = false;
		character.Dialogue.face.eyes.SetBlinking(true);

		yield return new WaitForSeconds(1.5f);
		fanJoint.SetBool("on", true);
		StartCoroutine(FlickerSparks());
		GetComponent<AudioSource>().Play();
		
		yield return new WaitForSeconds(2);
		pipes.SetTrigger("phase1");
		AudioController.Instance.PlaySound("Shuttle_Open");
		foreach (ParticleSystem p in smokeParticles){
			// Index 3 is held back for the lightning stage of the return sequence, so the list
			// needs at least four entries. Each of the other systems starts half a second after
			// the one before it.
			if (p != smokeParticles[3]){
				p.Play();
				yield return new WaitForSeconds(0.5f);
			}
		}
		
		// The flashback starts 4 seconds after the last smoke system.
		yield return new WaitForSeconds(4);
		AudioController.Instance.PlaySound("Big_Spark");
		FlashbackManager.instance.StartFlashback(Character.Type.Sorceress, false);
	}

	private IEnumerator ReturnFromFlashbackSequence(){
		// Stays true through all the effects and is cleared just before the closing dialogue
		// starts.
		DialogueHandler.instance.interactionOccurring = true;
		GetComponent<AudioSource>().Play();
		fanJoint.SetBool("on", true);
		
		flickerRoutine = StartCoroutine(FlickerSparks());
		GetComponent<AudioSource>().Play();
		// Here every smoke system except index 3 starts at once, not staggered as in the first
		// sequence.
		foreach (ParticleSystem p in smokeParticles){
			if (p != smokeParticles[3]){
				p.Play();
			}
		}
		pipes.SetTrigger("phase1");

		// After 5 seconds, the held-back smoke starts, smoke 0 stops, the spark loop ends and the
		// lightning runs for 3.5 seconds.
		yield return new WaitForSeconds(5);
		smokeParticles[3].Play();
		smokeParticles[0].Stop();
		pipes.SetTrigger("phase2");
		StopCoroutine(flickerRoutine);
		darkMask.SetActive(false);
		lightningAnim.Play();
		float timer = 3.5f;
		while (timer > 0){
			timer -= Time.deltaTime;
			// The dark mask shows only on frames where both lightning sprites are hidden, so each
			// flash lights the room.
			darkMask.SetActive(!l1.enabled && !l2.enabled);
			yield return new WaitForEndOfFrame();
		}
		AudioController.Instance.PlaySound("Big_Spark");
		// The white fade, Vallamir's appearance and the shutdown of every effect all happen on the
		// same frame.
		TavernCameraController.instance.Effects.FadeIn(Color.white, 0.2f, true);
		vallamir.SetActive(true);
		lightningAnim.Stop();
		l1.enabled = false;
		l2.enabled = false;
		GetComponent<AudioSource>().Stop();
		fanJoint.SetBool("on", false);
		darkMask.SetActive(true);
		pipes.SetTrigger("off");
		foreach (ParticleSystem p in smokeParticles){
			p.Stop();
		}
		
		// Two seconds after the flash the sorceress wakes; the headlamp relights 0.5 s later and
		// the closing dialogue starts 1.5 s after that.
		yield return new WaitForSeconds(2);
		Character character = CharacterSelector.instance.currentCharacter;
		character.Dialogue.face.eyes.enabled = true;
		character.Dialogue.face.eyes.SetBlinking(false);
		character.animationController.GetComponent<Animator>().SetBool("laying", false);
		yield return new WaitForSeconds(0.5f);
		SetHeadlampOn(character, true);
		
		yield return new WaitForSeconds(1.5f);
		DialogueHandler.instance.interactionOccurring = false;
		DialogueHandler.instance.RunEventById("PostSorceressLab", new List<DialogueSpeaker>{character.Dialogue, vallamir.GetComponentInChildren<DialogueSpeaker>()});

		yield return new WaitUntil(() => {
			return !DialogueHandler.instance.interactionOccurring;
		});
		
		// Head tracking, helmet layer and movement are restored only after the dialogue ends. The
		// flag is set last, which also stops OnCharacterCollision from restarting this sequence.
		character.animationController.Head.TrackCursor();
		character.animationController.Head.enabled = true;
		SetHelmetSortingOrder("EnvironmentBack", 10);
		character.Movement.leftMovementBlocked = character.Movement.rightMovementBlocked = false;
		GameData.SetFlagValue(GameData.MainProgressFlag.VallamirReleased, true);
	}
	
	/// <summary>
	/// Loops until stopped. Each pass bursts sparks, lifts the dark mask for 0.2 s and plays a
	/// spark sound pitched 0.05 higher than the last (0.6, 0.65, 0.7, and so on), then waits 0.5 to
	/// 1.5 s with the mask back on.
	/// </summary>
	private IEnumerator FlickerSparks(){
		float pitch = 0.6f;
		while (true){
			sparks.Stop();
			sparks.Play();
			darkMask.SetActive(false);
			AudioController.Instance.PlaySoundWithPitch("Spark", pitch, 0.5f);
			pitch += 0.05f;
			yield return new WaitForSeconds(0.2f);
			darkMask.SetActive(true);
			yield return new WaitForSeconds(0.5f + UnityEngine.Random.value * 1f);
		}
	}
	#endregion

	private void Update(){
        if(InGameOptions.Paused) {  return;  }
       
       
		// Runs only until the first sequence starts. The bench's Collider2D stays disabled until
		// the cauldron is completed.
		if (!startedFlashbackSequence && !GameData.ProgressFlagMet(GameData.MainProgressFlag.SorceressFlashbackStarted)){
			GetComponent<Collider2D>().enabled = cauldron.completed;
			if (SelectedCharacterInVolume()){
				ControlsHintManager.instance.ShowEnterDoorEnabled(cauldron.completed);
				// The latch is set and the hint hidden before the coroutine starts, so the press
				// takes effect once.
				if (cauldron.completed && Input.GetButtonDown("EnterDoor")){
					ControlsHintManager.instance.ShowEnterDoor(false);
					startedFlashbackSequence = true;
					StartCoroutine(StartFlashbackSequence());
				}
			}
		}
	}
}
