/*
 * Drives a two-state breaker switch whose state is saved under the GameObject's name. Awake loads
 * or seeds that saved entry, and Start applies it again; neither plays the flip sound. Clicks then
 * toggle the switch through SetSwitchState, which updates the sprite, the linked objects, an
 * optional door lock and the light colours. When playSound is set, switching on starts a coroutine
 * that plays a sound, blocks clicks until the sound ends and then switches itself back off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Interactable to toggle a circuit breaker switch
/// </summary>
public class BreakerSwitchInteractable : EnvironmentInteractable
{
	#region Main Switch
	/// <summary>
	/// Switch sprite; when null, SetSwitchState skips every sprite change.
	/// </summary>
	[UnityEngine.SerializeField] private SpriteRenderer button;
    /// <summary>
    /// True swaps between buttonDefault and buttonDown; false keeps one sprite and mirrors it with
    /// flipX while Off.
    /// </summary>
    [UnityEngine.SerializeField] private bool changeSprite;
    [ConditionalHide("changeSprite")]
    [UnityEngine.SerializeField] private Sprite buttonDefault;
    [ConditionalHide("changeSprite")]
    [UnityEngine.SerializeField] private Sprite buttonDown;

    /// <summary>
    /// Played on switching on when sound is enabled, muffled or plain depending on
    /// muffleOnPressSound; an empty string plays nothing.
    /// </summary>
    [UnityEngine.SerializeField] private string onPressSound;
    [UnityEngine.SerializeField] private bool muffleOnPressSound;

    /// <summary>
    /// When true, switching on starts PlaySound, which plays soundId, shows soundWavesObj and turns
    /// the switch back off when the sound ends.
    /// </summary>
    [UnityEngine.SerializeField] private bool playSound;
    [ConditionalHide("playSound")]
    [UnityEngine.SerializeField] private string soundId;
    [ConditionalHide("playSound")]
    [UnityEngine.SerializeField] private GameObject soundWavesObj;

    [ConditionalHide("hasColoredLight")]
    [UnityEngine.SerializeField] private SpriteRenderer coloredLight;
    [ConditionalHide("hasColoredLight")]
    [UnityEngine.SerializeField] private Color powerOnColor;
    [ConditionalHide("hasColoredLight")]
    [UnityEngine.SerializeField] private Color powerOffColor;

    /// <summary>
    /// When true, door is locked while Off and unlocked while On, and doorLight takes the matching
    /// colour; both references must then be set.
    /// </summary>
    [UnityEngine.SerializeField] private bool unlockDoor;
    [ConditionalHide("unlockDoor")]
    [UnityEngine.SerializeField] private DoorVolume door;
    [ConditionalHide("unlockDoor")]
    [UnityEngine.SerializeField] private SpriteRenderer doorLight;
    [ConditionalHide("unlockDoor")]
    [UnityEngine.SerializeField] private Color doorOnColor;
    [ConditionalHide("unlockDoor")]
    [UnityEngine.SerializeField] private Color doorOffColor;

    /// <summary>
    /// Each object here is active exactly while the switch is On.
    /// </summary>
    [UnityEngine.SerializeField] private List<GameObject> setActive = new List<GameObject>();

    /// <summary>
    /// Current state; its inspector value only seeds the saved entry the first time this object's
    /// name has no saved state.
    /// </summary>
    public State state;

    public enum State
    {
        Off,
        On
    }

    private void Awake()
    {
        // This local shadows the field, so this.state below still reads the inspector default.
        SaveLoad.EnvironmentState state = GameData.GetEnvironmentState(gameObject.name);
        if (state == null)
        {
            state = GameData.CreateEnvironmentState(gameObject.name);
            state.boolVal = this.state == State.On;
        }
        SetSwitchState(state.boolVal ? State.On : State.Off, false);
    }

    // Have to set the initial state in start so all the doors are intialized
    void Start()
    {
        // this.state already holds the value Awake loaded, so this repeats the same visual and
        // door updates.
        SetSwitchState(this.state, false);
    }

	public override void OnCursorSelectEnd()
	{
		if(this.state == State.Off)
		{
			SetSwitchState(State.On);
		}
		else
		{
			SetSwitchState(State.Off);
		}
	}

    public void SetSwitchState(State state, bool flipSound = true)
    {
        if (AudioController.Instance != null && flipSound)
        {
            AudioController.Instance.PlayRandomSound("Breaker_Flip");
        }

        this.state = state;

        // Relies on the saved entry existing, which Awake ensures by creating it before its own
        // call.
        GameData.GetEnvironmentState(gameObject.name).boolVal = state == State.On;

        if (button != null)
        {
            if (changeSprite)
            {
                button.sprite = state == State.On ? buttonDown : buttonDefault;
            }
            else
            {
                button.flipX = state == State.Off;
            }
        }

        foreach (GameObject g in setActive)
        {
            g.SetActive(state == State.On);
        }
        if (unlockDoor)
        {
            door.locked = state == State.Off;
            doorLight.color = state == State.Off ? doorOffColor : doorOnColor;
        }

        switch (state)
        {
            case State.Off:
                // Stops a running PlaySound, so a switch forced Off early is not switched Off a
                // second time when the sound ends.
                StopAllCoroutines();
                if (coloredLight != null)
                {
                    coloredLight.color = powerOffColor;
                }
                break;
            case State.On:
                StopAllCoroutines();
                // Skipped on the silent calls from Awake and Start, so restoring a saved On state
                // makes no press sound.
                if (!string.IsNullOrEmpty(onPressSound) && flipSound)
                {
                    if (muffleOnPressSound)
                    {
                        AudioController.Instance.PlaySoundMuffled(onPressSound, 500f);
                    }
                    else
                    {
                        AudioController.Instance.PlaySound(onPressSound);
                    }
                }
                // Unlike the press sound, this is not gated by flipSound, so it also starts when a
                // saved On state is restored.
                if (playSound)
                {
                    StartCoroutine(PlaySound());
                }
                if (coloredLight != null)
                {
                    coloredLight.color = powerOnColor;
                }
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// Disables this object's Collider2D while the sound plays so it cannot be clicked. WaitUntil
    /// also ends if the AudioSource is destroyed. Finishing calls SetSwitchState(Off) with the flip
    /// sound.
    /// </summary>
    private IEnumerator PlaySound()
    {
        GetComponent<Collider2D>().enabled = false;
        soundWavesObj.SetActive(true);
        AudioSource sound = AudioController.Instance.PlaySound(soundId);
        yield return new WaitUntil(() => sound == null || !sound.isPlaying);
        soundWavesObj.SetActive(false);
        GetComponent<Collider2D>().enabled = true;
        SetSwitchState(State.Off);
    }
	#endregion
}
