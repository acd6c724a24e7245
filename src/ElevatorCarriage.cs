/*
 * Moves a powered elevator carriage between floors and keeps its panel pointer, chains, stop
 * volumes, sounds and buttons in step with that motion. A button press calls ButtonPressed, which
 * picks a target floor and passes it to GoToFloor. GoToFloor sets the direction, target height and
 * currentFloor, disables the buttons and enables this component so Update runs. Update steps the
 * carriage toward the target each frame, swings the panel pointer by height and updates the
 * character's room. When the carriage passes the target, Update snaps it into place and calls
 * OnReachFloor, which disables the component and restores the buttons, stop volumes and sorting
 * layers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ElevatorCarriage : PoweredObject{
	/// <summary>
	/// Target height for the current trip, read from the chosen floor's marker; Start seeds it with
	/// the starting height.
	/// </summary>
	private float intendedYPosition;
	private bool movingUp;
	[SerializeField]
	private SpriteRenderer floorPanel;
	[SerializeField]
	private SpriteRenderer floorPanelPointer;
	[SerializeField]
	private Color panelPoweredOnColor;
	[SerializeField]
	private Color panelPoweredOffColor;
	[SerializeField]
	private ScrollUV chain1;
	[SerializeField]
	private ScrollUV chain2;
	[SerializeField]
	private List<StopMovementVolume> floorStopVolumes;
	[SerializeField]
	private StopMovementVolume carriageStopVolume;
	[SerializeField]
	private List<SpriteRenderer> floorSlices;
	[SerializeField]
	private Animation carriageAnim;
	[SerializeField]
	private List<Transform> floorMarkers = new List<Transform>();
	[SerializeField]
	private List<ChangeRoomVolume> floorChangeVolumes = new List<ChangeRoomVolume>();
	/// <summary>
	/// Floor numbers start at 1, so floor n sits at floorMarkers[n - 1].
	/// </summary>
	public int currentFloor = 2;
	public float moveSpeed = 0.03f;
	[SerializeField]
	private List<ElevatorButtonInteractable> buttons;
	private const float POINTER_MIN_ROTATION = -90f;
	private const float POINTER_MAX_ROTATION = 90f;

	/// <summary>
	/// True only when a character is selected and its BoxCollider2D bounds overlap this carriage's
	/// BoxCollider2D bounds, so both objects need that component.
	/// </summary>
	public bool Occupied{
		get{
			return
				CharacterSelector.instance != null &&
				CharacterSelector.instance.currentCharacter != null &&
				CharacterSelector.instance.currentCharacter.GetComponent<BoxCollider2D>().bounds.Intersects(
					GetComponent<BoxCollider2D>().bounds);
		}
	}

	private void Start(){
		intendedYPosition = transform.position.y;
		// Restores the powered state from saved progress, so an elevator powered earlier is
		// powered again on load.
		if (GameData.ProgressFlagMet(GameData.MainProgressFlag.ElevatorPowered)){
			SetPoweredOn(true);
		}
	}
	void Update(){
        if(InGameOptions.Paused) { return; }
       
       
		// Arrival is detected by overshoot: once the carriage passes the target in its direction
		// of travel, it is snapped back onto it, because a float step would rarely land exactly on
		// the target.
		if (transform.position.y > intendedYPosition && movingUp ||
		    transform.position.y < intendedYPosition && !movingUp){
			transform.position = new Vector2(transform.position.x, intendedYPosition);
			OnReachFloor();
		}
		else{
			// moveSpeed is in units per second: at 0.03 the carriage covers 0.03 units in one
			// second, whatever the frame rate.
			transform.position = (Vector2)transform.position + Vector2.up * moveSpeed * (movingUp ? 1 : -1) * Time.deltaTime;
		}

		// Signed fraction of the first-to-last marker span that the carriage sits above the first
		// marker; for example, markers at y 0 and y 10 with the carriage at y 5 give 0.5.
		float currentPointerPosition = (transform.position.y - floorMarkers[0].position.y) / Mathf.Abs(floorMarkers[0].position.y - floorMarkers[floorMarkers.Count - 1].position.y);
		// Maps the fraction inversely onto the pointer range: 0 gives 90 degrees, 0.5 gives 0 and
		// 1 gives -90.
		float newMarkerZRotation = ElevatorCarriage.POINTER_MIN_ROTATION + (1 - currentPointerPosition) * (ElevatorCarriage.POINTER_MAX_ROTATION - ElevatorCarriage.POINTER_MIN_ROTATION);
		floorPanelPointer.transform.localRotation = Quaternion.Euler(0f, 0f, newMarkerZRotation);

		//set current room if needed
		if (Time.timeSinceLevelLoad > 1 && floorChangeVolumes.Count == 3){
			ChangeRoomVolume newVolume = floorChangeVolumes[0];
			for (int i = 2; i >= 0; i--){
				if (CharacterSelector.instance.currentCharacter.transform.position.y > floorChangeVolumes[i].transform.position.y){
					newVolume = floorChangeVolumes[i];
				}
			}
			newVolume.ChangeRoom(CharacterSelector.instance.currentCharacter);
		}
	}

	public void ButtonPressed(bool up){
		// While the survivor flashback has started but the spacemarine one has not, any press
		// re-targets the current floor instead of travelling.
		if (GameData.ProgressFlagMet(GameData.MainProgressFlag.SurvivorFlashbackStarted) &&
		    !GameData.ProgressFlagMet(GameData.MainProgressFlag.SpacemarineFlashbackStarted)){
			GoToFloor(currentFloor);
			return;
		}

		if (up){
			// Clamps the target to the range 1 to floorMarkers.Count, so pressing up on the top
			// floor re-targets the same floor.
			GoToFloor(Mathf.Min(currentFloor + 1, floorMarkers.Count));
		}
		else{
			GoToFloor(Mathf.Max(currentFloor - 1, 1));
		}
	}

	/// <summary>
	/// Requires floor to be between 1 and floorMarkers.Count. With immediate set, the carriage
	/// jumps to the target and arrives within this call.
	/// </summary>
	public void GoToFloor(int floor, bool immediate = false){
		// A disabled component means the carriage is at rest, so the arrival animation and
		// door-close sound play before it leaves.
		if (!enabled){
			carriageAnim.Play("elevator_reachfloor");
			AudioController.Instance.PlaySound("MetalDoor_Close");
		}

		SetAudioPlaying(true);
		AudioController.Instance.PlaySound("Elevator_Start");
		AudioController.Instance.PlaySound("MetalDoor_Open");
		// For the same floor, movingUp keeps its previous value.
		if (floor > currentFloor){
			movingUp = true;
		}
		else if (floor < currentFloor){
			movingUp = false;
		}

		MoveChains(movingUp);
		SetStopVolumes(true, floor);
		intendedYPosition = floorMarkers[floor - 1].position.y;
		currentFloor = floor;

		// Floor slices use the Default sorting layer during a trip and go back to EnvironmentBack
		// on arrival.
		floorSlices.ForEach(slice => slice.sortingLayerName = "Default");

		for (int i = 0; i < buttons.Count; i++){
			buttons[i].enabled = false;
		}

		// Enabling the component starts Update, which performs the movement.
		enabled = true;
		if (immediate){
			transform.position = new Vector2(transform.position.x, intendedYPosition);
			OnReachFloor();
		}
	}

	private void OnReachFloor(){
		// Disabling the component stops Update until the next GoToFloor.
		enabled = false;
		StopChains();
		SetStopVolumes(false, currentFloor);
		carriageAnim.Play("elevator_reachfloor");
		SetAudioPlaying(false);
		// Skips the door sound for arrivals in the first half second of a level, such as an
		// immediate placement at load.
		if (Time.timeSinceLevelLoad > 0.5f){
			AudioController.Instance.PlaySound("MetalDoor_Close");
		}

		floorSlices.ForEach(slice => slice.sortingLayerName = "EnvironmentBack");
		foreach (ElevatorButtonInteractable button in buttons){
			button.ButtonUp();
			button.enabled = true;
		}


		//clean any potential character parenting
		ElevatorVolume elevatorVolume = GetComponent<ElevatorVolume>();
		// ElevatorVolume does not release a character while the carriage is enabled, so a
		// character who left during the trip is released here.
		if (!Occupied && elevatorVolume != null){
			elevatorVolume.ReleaseCharacter(CharacterSelector.instance.currentCharacter);
		}
	}
	
	private void SetAudioPlaying(bool playing){
		AudioSource audio = GetComponent<AudioSource>();
		if (audio != null){
			if (playing){
				audio.Play();
			}
			else{
				audio.Stop();
			}
		}
	}

	/// <summary>
	/// While moving, the carriage volume and every floor volume are enabled. At rest, the carriage
	/// volume is disabled and only the current floor's volume is disabled; for example, floor 2
	/// disables floorStopVolumes[1].
	/// </summary>
	private void SetStopVolumes(bool moving, int currentFloor){
		carriageStopVolume.enabled = moving;
		foreach (StopMovementVolume floorStopVolume in floorStopVolumes){
			if (!moving){
				floorStopVolume.enabled = currentFloor != floorStopVolumes.IndexOf(floorStopVolume) + 1;
			}
			else{
				floorStopVolume.enabled = true;
			}
		}
	}

	/// <summary>
	/// The two chains scroll in opposite directions, and both reverse when the direction of travel
	/// changes.
	/// </summary>
	private void MoveChains(bool movingUp){
		chain1.scrollVector = new Vector2(0,movingUp ? -1 : 1);
		chain2.scrollVector = new Vector2(0,movingUp ? 1 : -1);
		chain1.enabled = true;
		chain2.enabled = true;
	}

	private void StopChains(){
		chain1.enabled = false;
		chain2.enabled = false;
	}
	
	/// <summary>
	/// Powering on also stores the progress flag that Start reads; the buttons follow the power
	/// state.
	/// </summary>
	protected override void SetPoweredOn(bool powerOn){
		base.SetPoweredOn(powerOn);
		
		if (powerOn){
			GameData.SetFlagValue(GameData.MainProgressFlag.ElevatorPowered, true);
		}
		foreach (ElevatorButtonInteractable button in buttons){
			button.enabled = powerOn;
		}
	}
	
	protected override void SetPowerColors(bool powerOn){
		base.SetPowerColors(powerOn);
		floorPanel.color = powerOn ? panelPoweredOnColor : panelPoweredOffColor;
		floorPanelPointer.color = powerOn ? panelPoweredOnColor : panelPoweredOffColor;
	}
}
