/*
 * A cupboard that moves one way through Locked, UnlockedClosed and Open, saving the state as an
 * int and showing one matching object per state. Unlock is called from outside, and a cursor
 * select opens an unlocked cupboard. Opening plays the animation and disables the collider.
 */
using UnityEngine;

public class CupboardInteractable : EnvironmentInteractable {
	private enum State {
		Locked,
		UnlockedClosed,
		Open
	}

	[SerializeField]
	private State state;

	[SerializeField]
	private GameObject locked;

	[SerializeField]
	private GameObject unlocked;

	[SerializeField]
	private GameObject open;

	[SerializeField]
	private Animation openAnimation;

	[SerializeField]
	private string onOpenSoundId;

	[SerializeField]
	private string onUnlockSoundId;

	private void Awake() {
		SaveLoad.EnvironmentState state = SaveState;
		// Without saved data, the inspector's starting state seeds the save, keyed by name plus
		// saveLoadID.
		if (state == null) {
			state = GameData.CreateEnvironmentState (gameObject.name + saveLoadID);
			state.intVal = (int)this.state;
		}
		SetState ((State)state.intVal);
	}

	public override int GetPriority() {
		if (state == State.Open) {
			// An open cupboard returns the lowest possible priority value.
			return int.MinValue;
		}
		return base.GetPriority();
	}

	public override CursorType GetInteractionType() {
		if (state == State.UnlockedClosed) { 
			return CursorType.Action;
		}

		return CursorType.Default;
	}

	public override void OnCursorSelectEnd() {
		if (state == State.UnlockedClosed) {
			Open ();
		}
	}

	public void Unlock() {
		if (state == State.Locked) {
			AudioController.Instance.PlaySound (onUnlockSoundId);
			SetState (State.UnlockedClosed);
		}
	}

	private void Open() {
		if (state == State.UnlockedClosed) {
			openAnimation.Play ();
			AudioController.Instance.PlaySound (onOpenSoundId);
			SetState (State.Open);
		}
	}

	/// <summary>
	/// Restoring an Open state from the save also disables the collider, with no animation or
	/// sound, because those are played only in Open and Unlock.
	/// </summary>
	private void SetState(State newState) {
		state = newState;
		SaveState.intVal = (int)state;
		locked.SetActive (state == State.Locked);
		unlocked.SetActive (state == State.UnlockedClosed);
		open.SetActive (state == State.Open);

		if (state == State.Open) {
			this.GetComponent<Collider2D> ().enabled = false;
		}
	}
}
