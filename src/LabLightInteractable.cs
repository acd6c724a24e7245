/*
 * Laboratory light switch whose on/off state is saved under the GameObject's name. Turning off a
 * light that was on also switches every other lab light off, passing false so the chain stops
 * there. Switching on shows the light, runs a short flicker and may reveal an event object. A main
 * switch instead toggles lists of darkness masks and colliders and notifies the cauldron.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class LabLightInteractable : EnvironmentInteractable
{
	[Header("Scene References")]
    [SerializeField] private BoxCollider2D switchToEnable;
    [SerializeField] private GameObject light2D;
    [SerializeField] private SpriteRenderer darknessMask;
    [SerializeField] private SpriteRenderer switchSprite;
    [SerializeField] private GameObject revealedEvent;
    [SerializeField] private GameObject glimmer;

    [Header("Sprites")]
    [SerializeField] private Sprite onSwitch;
    [SerializeField] private Sprite offSwitch;
    [SerializeField] private Sprite onDarkMask;
    [SerializeField] private Sprite offDarkMask;

	[Header("Main Switch")]
    [SerializeField] private bool mainSwitch;
    [SerializeField] private DarknessMaskedColliders darkness;
    [SerializeField] private List<SpriteRenderer> darknessMasks;
    [SerializeField] private List<Collider2D> collidersEnabled;
    [SerializeField] private LabCauldron cauldron;

    private bool on;

    void Awake()
    {
    	SaveLoad.EnvironmentState state = GameData.GetEnvironmentState(gameObject.name);
        if (state == null)
        {
            state = GameData.CreateEnvironmentState(gameObject.name);
            state.boolVal = on;
        }
        // on is still false here, so the cascade in SetOn cannot fire during load.
        SetOn(state.boolVal, true);
    }

    public override void OnCursorSelectEnd()
    {
    	SetOn(!on);
    }

    public void SetOn(bool on, bool triggerOtherLights = true)
    {
    	if (on && glimmer != null)
    		glimmer.SetActive(false);

    	// Only a real on-to-off change on this light cascades, and the other lights get
    	// triggerOtherLights false, so they do not search again.
    	if (!on && this.on && triggerOtherLights) 
    	{
    		LabLightInteractable[] lights = FindObjectsOfType<LabLightInteractable>();
    		foreach (LabLightInteractable light in lights)
    		{
    			if (light != this) {
    				light.SetOn(false, false);
    			}
    		}
    	}

		GameData.GetEnvironmentState(gameObject.name).boolVal = on;
        this.on = on;
        // The linked switch collider is clickable only while this light is on.
        if (switchToEnable != null)
        {
            switchToEnable.enabled = on;
        }

        // No sound during the level's first second, so the Awake restore is silent.
        if (Time.timeSinceLevelLoad > 1f) 
        {
        	AudioController.Instance.PlaySoundAtLimitedFrequency(on ? "Laboratory_Light" : "Breaker_Flip 2", 0.4f);
        }

        switchSprite.sprite = on ? onSwitch : offSwitch;

        // Cancels a flicker still running from an earlier switch-on, so it cannot turn the light
        // back on after it is switched off.
        StopAllCoroutines();

        SetLightVisible(on);

        if (on)
        {
            StartCoroutine(Flicker());
        }

		// Switching off never deactivates the revealed event again.
		if (on && revealedEvent != null)
		{
			revealedEvent.SetActive(true);
		}
    }

    private void SetLightVisible(bool visible)
    {
    	if (mainSwitch)
    	{
    		foreach (SpriteRenderer sr in darknessMasks)
    		{
    			sr.enabled = !visible;
    		}
    		foreach (Collider2D c in collidersEnabled)
    		{
    			c.enabled = visible;
    		}
    		darkness.enabled = !visible;
    		if (visible) {
    			// Runs on every switch to visible, so one SetOn(true) reaches it three times: once
    			// directly and twice inside Flicker.
    			cauldron.OnPowerButton();
    		}
    	}
    	else
    	{
    		light2D.SetActive(visible);
    		darknessMask.sprite = visible ? onDarkMask : offDarkMask;
    	}
    }

    /// <summary>
    /// Timeline after switching on: off at 0.4 s, on at 0.5 s, off at 0.6 s, on at 0.7 s, so it
    /// ends visible.
    /// </summary>
    private IEnumerator Flicker()
    {
        yield return new WaitForSeconds(0.4f);
        SetLightVisible(false);
        yield return new WaitForSeconds(0.1f);
        SetLightVisible(true);
        yield return new WaitForSeconds(0.1f);
        SetLightVisible(false);
        yield return new WaitForSeconds(0.1f);
        SetLightVisible(true);
    }
}
