/*
 * A clickable switch whose on/off state is saved under the object's name. Each toggle stores the
 * state, swaps the sprite, writes node.Powered and lights the switch's own connectors.
 */
using UnityEngine;
using System.Collections.Generic;

public class CabinSwitchInteractable : EnvironmentInteractable {
	[Header("Cabin Puzzle")]
	[SerializeField]
	private CabinPoweredNode node;

	[Header("Sprites")]
	[SerializeField]
	private SpriteRenderer switchSprite;

	[SerializeField]
	private List<CabinPoweredConnector> connectors = new List<CabinPoweredConnector>();

	[SerializeField]
	private Sprite onSwitch;

	[SerializeField]
	private Sprite offSwitch;

	private bool on;

	private void Awake() {
		SaveLoad.EnvironmentState state = GameData.GetEnvironmentState (gameObject.name);
		// A fresh save state starts from the field's value, which is off because nothing sets it
		// before this point.
		if (state == null) {
			state = GameData.CreateEnvironmentState (gameObject.name);
			state.boolVal = on;
		}
		SetOn (state.boolVal);
	}

	public override void OnCursorSelectEnd() {
		SetOn (!on);
	}

	private void SetOn(bool on) {
		this.on = on;
		// Relies on Awake having created the save state for this name.
		GameData.GetEnvironmentState (gameObject.name).boolVal = on;
		switchSprite.sprite = on ? onSwitch : offSwitch;

		// Skips the sound while the level is under a second old, so restoring the state in Awake
		// stays silent.
		if (Time.timeSinceLevelLoad > 1f) {
			AudioController.Instance.PlaySoundAtLimitedFrequency (on ? "Laboratory_Light" : "Breaker_Flip 2", 0.4f, 1f, 1f, string.Empty);
		}

		node.Powered = on;
		foreach (CabinPoweredConnector c in connectors) {
			c.SetPowered (on);
		}
	}
}
