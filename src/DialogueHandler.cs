/*
 * Runs one scripted conversation at a time and is reachable through the static instance.
 * RunEventById or CheckForInteraction look up an event whose conditions the speakers meet.
 * StartEvent then fills messageQueue, or resumes it, and points the camera. The DoInteraction
 * coroutine speaks the front line of the queue, waits until that speaker stops, and removes the
 * line. At the end it restores the camera, music volume and character selection, and applies the
 * event's results once. lastSpeaker, lastEvent and eventInterrupted carry state between runs, and
 * this state is what lets a conversation cut off at the screen edge pick up where it stopped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//put this class on your character or trigger object!
public class DialogueHandler : MonoBehaviour {

	//these control the behavior of the camera while an interaction plays out.
	//the rest are set in the inspector.
	[HideInInspector]
	public bool interactionOccurring = false;
	/// <summary>
	/// When set before a conversation ends, the end-of-event zoom out, camera follow and selector
	/// re-enable are skipped for that one ending; DoInteraction then clears it.
	/// </summary>
	[HideInInspector]
	public bool doNotZoomOut = false;
	/// <summary>
	/// When set during a line, DoInteraction skips the pause after that line, then clears the flag.
	/// </summary>
	[HideInInspector]
	public bool messageInterrupted = false;

	[SerializeField]
	private Vector2 cameraOffset = new Vector2();

	public bool zoomDuringDialogue = true;
	public bool moveDuringDialogue = true;
	public bool lowerVolumeDuringDialogue = false;
	public float loweredVolumeLevel = 0.5f;

	/// <summary>
	/// Set in Initialize, so the last handler to run Awake is the one other code reaches.
	/// </summary>
	public static DialogueHandler instance;

	private const float AUDIO_FADE_SPEED = 2.0f;
	/// <summary>
	/// Being negative, this lets the first actor go one unit past either camera edge before the
	/// conversation is cut off.
	/// </summary>
	private const float EDGE_DISTANCE_THRESHOLD = -1.0f;
	[SerializeField]
	private float timeBetweenLines = 0.5f;

	/// <summary>
	/// The front entry is always the line being spoken; it is removed only after it finishes
	/// uninterrupted, so an interrupted line stays first for resuming.
	/// </summary>
	protected List<DialogueEvent.Line> messageQueue = new List<DialogueEvent.Line>();
	private List<DialogueSpeaker> currentActors = new List<DialogueSpeaker> ();

	/// <summary>
	/// Set only when the first actor leaves the camera bounds mid-line; StartEvent reads it to
	/// decide whether to resume rather than restart.
	/// </summary>
	protected bool eventInterrupted = false;
	/// <summary>
	/// The speaker standing in for the "Any" actor id; it is null when the event has no wildcard.
	/// </summary>
	private DialogueSpeaker currentWildcardActor = null;

	void Awake(){
		Initialize();
	}

	public void Initialize(){
		instance = this;
	}

	void Start(){
		// The tracker component is added to this same object only when the define flag is on.
		if(ScriptDefines.PATIENCE_TRACKER_ENABLED){
			this.gameObject.AddComponent<PatienceTracker>();
		}
	}

	public void RunEventForCurrentCharacter(string id){
		RunEventById(id, new List<DialogueSpeaker> {(DialogueSpeaker)CharacterSelector.instance.currentCharacter.Dialogue});
	}
		
	//this is the entry point for triggering a dialogue interaction.
	//speakers is the list of all people involved in this event.
	//for instace, if a line says "[c:F]You good, spur?" then the speakers
	//list should include both the Fighter and their spur-droid character.
	//fields that don't apply [like: actor and someoneElse if there's only one actor]
	//should be left at default.
	public void RunEventById(string id, List<DialogueSpeaker> speakers){
		// Cleared first so nothing reads an interaction as running while the lookup happens;
		// DoInteraction sets it true again if an event starts.
		interactionOccurring = false;

		DialogueEvent triggeredEvent = EventManager.GetEventById(id);

        if (triggeredEvent != null && triggeredEvent.ConditionsAreMet(speakers, EventManager.SpeakersHavePrivacy(speakers)))
        {
			StartEvent(triggeredEvent, speakers);
		}
	}

	public void RunEventById(string id, params DialogueSpeaker[] speakers){
		RunEventById(id, new List<DialogueSpeaker> (speakers));
	}

	public void CheckForInteraction(List<DialogueSpeaker> speakers){
		interactionOccurring = false;

        // Unlike RunEventById, this picks whichever event matches these speakers rather than a
        // named one.
        DialogueEvent matchingEvent = EventManager.GetDialogueEventWithConditions(speakers, EventManager.SpeakersHavePrivacy(speakers));

        if (matchingEvent != null) {
			StartEvent(matchingEvent, speakers);
		}
	}

	public virtual void Interrupt() {
		if (interactionOccurring) {
			// Passes true so the bubble is destroyed immediately. Stopping the coroutines skips
			// DoInteraction's cleanup, so the camera, volume, results and actor EndDialogue calls
			// are not handled here.
			lastSpeaker.Interrupt(true);
			interactionOccurring = false;
			StopAllCoroutines();
		}
	}

	protected virtual void OnEventEnding() {
		//stub
	}

	protected virtual DialogueSpeaker GetActor(string actorId){
		if(actorId == Character.Type.Any.ToString()){
			return currentWildcardActor;
		}
		return currentActors.Find(x => x.GetActorId() == actorId);
	}

	protected virtual void SpeakLine(string line){
		lastSpeaker.SpeakMessage(line);	
	}

	private DialogueSpeaker lastSpeaker;
	private DialogueEvent lastEvent;

	protected virtual void StartEvent(DialogueEvent e, List<DialogueSpeaker> speakers){

		// Resuming needs the same event as last time and a distance cut-off, and happens only in
		// scenes with the tavern camera; in every other case the queue is rebuilt from scratch.
		bool continuingEvent = (e == lastEvent && eventInterrupted && TavernCameraController.instance != null);

		//override this part-- to render the lines useful to the player.
		if(!continuingEvent){
			foreach(DialogueSpeaker speaker in speakers){
				speaker.lastEvent = e;
			}
			messageQueue.Clear();
			// The first speaker in the list counts as the initiator; this decides which prefix
			// line set is used.
			FillMessageQueue(e, speakers.Count > 0 ? speakers[0] : null);
			currentActors.Clear();
			currentActors.AddRange(speakers);

			SetWildCardActor(e, speakers);

		} else {
			string lastSpeakerId = lastSpeaker.GetActorId();
			// On resume the interrupted line is still first, so a "where was I" line is placed
			// before it. The IsResumeLine check stops repeated interruptions from stacking several
			// resume lines.
			if(messageQueue.Count > 0 && !messageQueue[0].IsResumeLine){
				DialogueEvent.Line resumeLine = new DialogueEvent.Line(lastSpeakerId, GetResumeLineForCharacter(lastSpeakerId));
				resumeLine.IsResumeLine = true;
				messageQueue.Insert(0, resumeLine);
			}
		}

		//override this part-- to change where the camera goes!
		if(speakers.Count == 2 && moveDuringDialogue){
			// The camera is only moved for exactly two speakers.
			SetCameraFocus(speakers[0], speakers[1]);
		}

		// Stored after the queue logic so the resume test above compares against the previous
		// event.
		lastEvent = e;

		StartCoroutine( DoInteraction() );
	}

	private void SetWildCardActor(DialogueEvent e, List<DialogueSpeaker> speakers){
		currentWildcardActor = null;
		if(e.conditions.actorIds.Contains(Character.Type.Any.ToString())){
			//find out what the other name is.
			string nonWildcardId = e.conditions.actorIds.Find(x => x != Character.Type.Any.ToString());
			// The wildcard is the first speaker whose id differs from the named actor. For
			// example, ids ["Fighter","Any"] with speakers [Fighter, Barkeep] give Barkeep.
			currentWildcardActor = speakers.Find(x => x.GetActorId() != nonWildcardId);
		}
	}

	private void FillMessageQueue(DialogueEvent e, DialogueSpeaker initiator){
		// Once an event has completed at least once and has repeat lines, only those are played.
		// Otherwise every prefix set whose first line belongs to the initiator is queued, followed
		// by the main lines.
		if(e.repeatCount > 0 && e.repeatLines.Count > 0){
			messageQueue.AddRange(e.GetRepeatLines());
		} else {
			foreach(DialogueEvent.LineSet set in e.firstSpeakerPrefixLines){
				if(set.lines.Count > 0 && set.lines[0].actorId == initiator.GetActorId()){
					messageQueue.AddRange(set.lines);
				}
			}
			messageQueue.AddRange(e.mainLines);
		}
	}

	private void SetCameraFocus(DialogueSpeaker a1, DialogueSpeaker a2){
		//override this method too-- to set the camera position.
		CameraController camera = GameObject.FindObjectOfType<CameraController>();

		// Focuses on the x midpoint at the first actor's height, plus the offset. Actors at x 2
		// and x 6 with y 1 and no offset give (4, 1).
		float halfwayX = (a1.transform.position.x + a2.transform.position.x)/2.0f;
        camera.SetFocusPoint(new Vector2(halfwayX, a1.transform.position.y) + cameraOffset, 5.0f);
	}

	//and this is where a dialogue scene actually plays out
	//(occurs over a period of time)
	private IEnumerator DoInteraction(){
		interactionOccurring = true;
		CameraController camera = GameObject.FindObjectOfType<CameraController>();



		// Fades the looping music down here; it is faded back to 1.0 at the end of the coroutine.
		if (lowerVolumeDuringDialogue) {
			AudioController.Instance.SetLoopVolume(loweredVolumeLevel, AUDIO_FADE_SPEED);
		}

		// Each actor gets a fresh list holding every other participant, so removing itself does
		// not change currentActors.
		foreach (DialogueSpeaker actor in currentActors)
		{
			var otherActors = new List<DialogueSpeaker>(currentActors);

			otherActors.Remove(actor);
			actor.StartDialogueWithActors(otherActors);
		}

		//true as default, overrideable in the inspector
		if(zoomDuringDialogue){
			// Zooms to 4.5 for the talk; the end of the coroutine sets it back to 5.0.
			camera.SetZoom(4.5f, 5.0f);
		}

        if (CharacterSelector.instance) {
            CharacterSelector.instance.Disable();
        }

		// Reset before the loop so a cut-off from an earlier run does not end this one at once.
		eventInterrupted = false;
		while(messageQueue.Count > 0 && !eventInterrupted){
			// A line that is only a wait code, such as "[w:1.5]", is not spoken; the coroutine
			// waits its "w" value in seconds instead.
			if(IsPauseMessage(messageQueue[0].line)){
				float waitTime = DialogueParser.GetFloatValue(messageQueue[0].line, "w");
				yield return new WaitForSeconds(waitTime);
			} else {
				lastSpeaker = GetActor(messageQueue[0].actorId);

				// The speaker comes from the queued line's actor id, while the text may be swapped
				// for the wildcard actor's variant.
				SpeakLine(GetPossibleWildcardLine(messageQueue[0]).line);

				// Checks once per frame until the speaker finishes. If the first actor crosses the
				// camera edge, the bubble is closed and the loop ends with the line still queued.
				while(lastSpeaker.isSpeaking) {
					yield return new WaitForEndOfFrame();

					if (DistanceThresholdReached()) {
						//boundary reached, end the conversation.
						eventInterrupted = true;
						lastSpeaker.Interrupt();
						break;
					}
				}
			}
			// After an interrupted line none of this runs, so the line is not removed and the
			// outer loop exits.
			if(!eventInterrupted){
				if(!S6Debug.SkipKeyHeld() && !messageInterrupted){
					yield return new WaitForSeconds(timeBetweenLines);
				}
				messageInterrupted = false;

				if(messageQueue != null && messageQueue.Count > 0) {
					messageQueue.RemoveAt(0);
				}
			}
		}

		foreach(DialogueSpeaker a in currentActors){
			a.EndDialogue();
		}

		//a second layer to preventing endless zooming out
		//(since events can trigger other events)
		//this is used for the flag-setting events.
		if(!doNotZoomOut){
			if(zoomDuringDialogue){
                camera.SetZoom(5.0f, 5.0f);
			}

            if (TavernCameraController.instance) {
                TavernCameraController.instance.FollowSelectedCharacter();
            }

            if (CharacterSelector.instance) {
                CharacterSelector.instance.Enable();
            }
        }

		doNotZoomOut = false;

		//final little step: actually assign some values.
		if(!eventInterrupted){
			// Results are applied only when the event finishes for the first time. repeatCount
			// grows only on uninterrupted runs, which also makes later runs use repeat lines.
			if(lastEvent.repeatCount == 0){
				ApplyEventResults(lastEvent.results);
			}

			lastEvent.repeatCount++;

			if (CharacterSelector.instance) {
				lastEvent.IncrementCharacterRepeats(CharacterSelector.instance.currentCharacter.type);
			}
		}

		if (lowerVolumeDuringDialogue) {
			AudioController.Instance.SetLoopVolume(1.0f, AUDIO_FADE_SPEED);
		}

		OnEventEnding();
		interactionOccurring = false;
	}

	private void ApplyEventResults(DialogueEvent.Results results){
		// Progression entries with a value of zero or below are ignored.
		foreach(DialogueEvent.ActorAttribute attr in results.actorArcProgressionUnlock){
			if(attr.GetAttributeAsInt() > 0){
				GameData.SetCharacterProgression( attr.GetIdAsType(), attr.GetAttributeAsInt() );
			}
		}
		foreach(DialogueEvent.ActorAttribute attr in results.actorLostItems){
			if(!string.IsNullOrEmpty(attr.attribute)){
				ItemManager.instance.CharacterLoseItem( attr.GetIdAsType(), attr.attribute );
			}
		}
		foreach(DialogueEvent.ActorAttribute attr in results.actorGainedItems){
			if(!string.IsNullOrEmpty(attr.attribute)){
				ItemManager.instance.CharacterGainItem( attr.GetIdAsType(), attr.attribute );
			}
		}
		// Other means no switch. Switching selects the new character, moves tokens over and saves
		// at once.
		if(results.switchCharacter != Character.Type.Other){
			CharacterSelector.instance.SelectCharacter(
				CharacterSelector.instance.GetCharacter(results.switchCharacter), true);
			CharacterSelector.instance.TransferTokens();

			//this is a bit of a pragmatic approach
			//should be more clever with autosave if possible
			SaveLoad.SaveManager.Save();
		}
		if(!string.IsNullOrEmpty(results.mainProgressionUnlock)){
			// The string is resolved to a flag value, cast to MainProgressFlag, and that flag is
			// set true.
			GameData.SetFlagValue((GameData.MainProgressFlag)GameData.GetFlagValue(results.mainProgressionUnlock), true);
		}
		if(!string.IsNullOrEmpty(results.advanceSidequest)){
			SaveLoad.SaveState state = GameData.GetSideQuestState(results.advanceSidequest);
			// Only moves a side quest from 0 to 1; states already past 0 are left as they are.
			if(state.intVal == 0){
				state.intVal = 1;
			}
		}
	}

	private bool IsPauseMessage(string message){
		string code = DialogueParser.GetDialogueCode(message, 0);
		// True only when the first code is the whole message and starts with "[w". So "[w:0.5]" is
		// a pause, but "[w:0.5]Hi" is spoken.
		if(!string.IsNullOrEmpty(code) && message.Length == code.Length && code.StartsWith("[w")){
			return true;
		}
		return false;
	}

	private bool DistanceThresholdReached(){

		if(TavernCameraController.instance != null && currentActors.Count > 1){
			Vector2 pos = currentActors[0].transform.position;
			// Only the first current actor is measured, and only when the tavern camera exists and
			// there are at least two actors.
			if(pos.x < TavernCameraController.instance.GetCameraEdgePosition(true) + EDGE_DISTANCE_THRESHOLD ||
			   pos.x > TavernCameraController.instance.GetCameraEdgePosition(false) - EDGE_DISTANCE_THRESHOLD ){
				return true;
			}
		}
		return false;
	}

	private DialogueEvent.Line GetPossibleWildcardLine(DialogueEvent.Line line){
		if(currentWildcardActor != null && line.variableActorLines != null 
			&& line.variableActorLines.lines != null && line.variableActorLines.lines.Count > 0){
			// Looks for a variant keyed by the wildcard actor's id, then for one keyed "Default".
			// If neither exists, or there is no wildcard, the queued line is used unchanged.
			DialogueEvent.VariableActorLine matchingLine = line.variableActorLines.lines.Find(x => x.actorId == currentWildcardActor.GetActorId());
			if(matchingLine != null){
				return new DialogueEvent.Line(matchingLine.actorId, matchingLine.line);
			} else {
				DialogueEvent.VariableActorLine defaultLine = line.variableActorLines.lines.Find(x => x.actorId == "Default");
				if(defaultLine != null){
					return new DialogueEvent.Line(defaultLine.actorId, defaultLine.line);
				}
			}
		}
		return line;
	}



	private string GetResumeLineForCharacter(string actorId){
		// Each known actor id has its own pools of opening and follow-up fragments, which are
		// passed to CustomString.ConstructRandomizedString; any other id gets the fixed fallback.
		switch(actorId){
		case "Platformer":
			return CustomString.ConstructRandomizedString(false,  
				new List<string> {"[e:Quiet]...", "[e:Quiet]Mm.[w:0.4] "},
				new List<string> {"As I was saying...[w:0.3]", "I was saying...[w:0.3]"});
		case "Fighter":
			return CustomString.ConstructRandomizedString(false,  
				new List<string> {"[e:Quiet]...", "[e:Quiet]Hm.[w:0.4] "},
				new List<string> {"As I was saying...[w:0.3]", "I was saying...[w:0.3]"});
		case "Sorceress":
			return CustomString.ConstructRandomizedString(false,  
				new List<string> {"[e:Quiet]...", "[e:Quiet]Hm.[w:0.4] "},
				new List<string> {"As I was saying...[w:0.3]", "I was saying...[w:0.3]"});
		case "Survivor":
			return CustomString.ConstructRandomizedString(false, 
				new List<string> {"Er.[w:0.3] ", "Erm...[w:0.2] ", "...[w:0.3]"},
				new List<string> {"I was sayin'...[w:0.3]", "I was try'n'a say..."});
		case "Spacemarine":
			return CustomString.ConstructRandomizedString(false,
				new List<string> {"[e:Quiet]...", "[e:Quiet]Um.[w:0.4] ", "[e:Quiet]Uh.[w:0.4] "},
				new List<string> {"As I was saying...[w:0.3]", "I'll continue..."});
		case "FirstPersonProtagonist":
			return CustomString.ConstructRandomizedString(false, 
				new List<string> {"[c:F][t:0.3]...", "[c:F]...", "[c:F].[w:0.3].."});
		case "Barkeep":
			return CustomString.ConstructRandomizedString(false,  
				new List<string> {"[e:Quiet]...", "[e:Quiet]Hm.[w:0.4] ", "[e:Angry]"},
				new List<string> {"Try [w:0.3][p]listening[w:0.2] this time.[w:0.3]", "I'll[w:0.4] continue.[w:0.3]"});
		default:
			return "As I was saying...";
		}
	}
}
