/*
 * A powered keypad lock. While it is powered its button colliders are enabled, each press appends
 * the digit to the display, and the fourth character triggers a check against the stored code. A
 * wrong code clears the display and flashes the screen while input is blocked. The right code
 * slides the lock bars to x 0 and then unlocks the linked door. Powering on also sets a main
 * progress flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class ElectronicLock : PoweredObject {
	[SerializeField]
	private SpriteRenderer screen;

	[SerializeField]
	private Color screenOff;

	[SerializeField]
	private Color screenOn;

	[SerializeField]
	private Color screenIncorrect;

	[SerializeField]
	private List<BoxCollider2D> buttons;

	[SerializeField]
	private TextMeshPro text;

	[SerializeField]
	private DoorVolume doorToUnlock;

	[SerializeField]
	private Transform lockBars;

	private bool locked = true;
	private bool tryingCode;
	private const string CORRECT_CODE = "2634";

	public void PressButton(int buttonIndex) {
		if (locked && !tryingCode) {
			// The int is appended as its decimal text, so an index of 12 would add two characters.
			text.text += buttonIndex;
			if (text.text.Length > 3) {
				TryCode ();
			}
		}
	}

	private void SetLocked(bool locked) {
		this.locked = locked;
		doorToUnlock.locked = locked;
		if (!locked) {
			// Snaps the bars to exactly x 0, because the slide can overshoot slightly.
			lockBars.transform.localPosition = new Vector2(0, lockBars.transform.localPosition.y);
		}
	}

	private void TryCode() {
		if (text.text == CORRECT_CODE) {
			StartCoroutine (DoCorrectCode ());
		} else {
			StartCoroutine (DoIncorrectCode ());
		}
	}

	/// <summary>
	/// Input stays blocked for about two seconds: the display clears after 0.5 s, and then the
	/// screen flashes the incorrect colour twice.
	/// </summary>
	private IEnumerator DoIncorrectCode() {
		tryingCode = true;
		yield return new WaitForSeconds (0.5f);
		text.text = string.Empty;
		screen.color = screenIncorrect;
		yield return new WaitForSeconds (0.5f);
		screen.color = screenOn;
		yield return new WaitForSeconds (0.5f);
		screen.color = screenIncorrect;
		yield return new WaitForSeconds (0.5f);
		screen.color = screenOn;
		tryingCode = false;
	}

	private IEnumerator DoCorrectCode() {
		while (lockBars.transform.localPosition.x < 0) {
			// Moves one unit per second, so bars starting at x -0.5 arrive in about half a second.
			lockBars.transform.localPosition += new Vector3 (Time.deltaTime, 0);
			yield return new WaitForEndOfFrame ();
		}
		SetLocked (false);
	}

	protected override void SetPoweredOn(bool powerOn) {
		base.SetPoweredOn (powerOn);
		if (powerOn) {
			GameData.SetFlagValue (GameData.MainProgressFlag.GuestRoom4Unlocked, true);
		}
		foreach (BoxCollider2D collider in buttons) {
			collider.enabled = powerOn;
		}
	}

	protected override void SetPowerColors(bool powerOn) {
		base.SetPowerColors (powerOn);
		screen.color = powerOn ? screenOn : screenOff;
	}
}
