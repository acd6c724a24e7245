/*
 * Crankable generator whose powered state is saved under the GameObject's name and sent to a list
 * of objects as OnPoweredOn or OnPoweredOff messages. Cranking by click or by dragging off it
 * always plays the crank. It powers on only when requiredFlag is None or already met; otherwise it
 * sparks. TryPowerOn never turns power off.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class PowerGeneratorInteractable : EnvironmentInteractable
{
	public bool poweredOn;
	[SerializeField] private List<GameObject> poweredObjects = new List<GameObject>();
	[SerializeField] private GameData.MainProgressFlag requiredFlag;
	[SerializeField] private SpriteRenderer powerLight;
	[SerializeField] private Animation primingAnimation;
	[SerializeField] private Color poweredOnColor;
	[SerializeField] private Color poweredOffColor;
	[SerializeField] private Animation anim;
	[SerializeField] private ParticleSystem sparkParticles;

	private void Awake()
	{
		SaveLoad.EnvironmentState state = GameData.GetEnvironmentState(gameObject.name);
        if (state == null)
        {
            state = GameData.CreateEnvironmentState(gameObject.name);
            state.boolVal = poweredOn;
        }
        // OnEnable follows Awake on an active object, so this state is applied again there with
        // the same value.
        SetPoweredOn(state.boolVal);
	}


	/// <summary>
	/// A generator that starts unpowered begins sparking as the scene loads.
	/// </summary>
	private void Start ()
	{		
		if (sparkParticles != null)
		{
			if (!poweredOn)
				PlaySparks();
		}
		
	}

	private void OnEnable()
	{
		SetPoweredOn(poweredOn);
	}

	public override void OnCursorSelectEnd()
	{
		TryPowerOn();
	}

	public override void OnCursorExit(bool wasDragOff)
	{
		if (wasDragOff)
		{
			TryPowerOn();
		}
	}

	public void PlaySparks()
	{
		if (sparkParticles == null)
			return;
		sparkParticles.Stop();
		sparkParticles.Play();
	}

	public void SetPoweredOn(bool isOn)
	{
		poweredOn = isOn;
		// Relies on the saved entry that Awake creates.
		GameData.GetEnvironmentState(gameObject.name).boolVal = poweredOn;
		if (isOn)
		{
			powerLight.color = poweredOnColor;
			foreach (GameObject g in poweredObjects)
			{
				g.SendMessage("OnPoweredOn");
			}
			if (anim != null)
			{
				anim.Stop();
				anim.Play();
			}
			if (sparkParticles != null)
			{
				var main = sparkParticles.main;
				// Turning looping off lets the current spark burst finish and stop on its own.
				main.loop = false;
			}
		}
		else
		{
			powerLight.color = poweredOffColor;
			foreach (GameObject g in poweredObjects)
			{
				g.SendMessage("OnPoweredOff");
			}
			if (anim != null)
			{
				anim.Stop();
			}
		}

		// An attached RoomAudioSource is silenced while the generator is off.
		if (GetComponent<RoomAudioSource>())
		{
			GetComponent<RoomAudioSource>().Silenced = !isOn;
		}
	}

	private void TryPowerOn()
	{
		// Cranking this one named generator sets the ElevatorGeneratorCranked flag whether or not
		// it powers on.
		if (gameObject.name == "_ElevatorGenerator")
		{
			GameData.SetFlagValue(GameData.MainProgressFlag.ElevatorGeneratorCranked, true);
		}
		AudioController.Instance.PlaySound("Generator_Crank");
		primingAnimation.Stop();
		primingAnimation.Play();
		if (requiredFlag == GameData.MainProgressFlag.None || GameData.ProgressFlagMet(requiredFlag))
		{
			if (!poweredOn)
			SetPoweredOn(true);
		}
		else 
		{
			// Three delayed spark sounds, at 0.1, 0.5 and 0.7 seconds, mark a failed crank.
			AudioController.Instance.PlaySoundDelayed("Spark", 0.1f);
			AudioController.Instance.PlaySoundDelayed("Spark", 0.5f);
			AudioController.Instance.PlaySoundDelayed("Spark", 0.7f);
		}
		// After a failed crank the generator is still off, so the spark particles restart; a
		// successful crank skips them.
		if (!poweredOn)
		{
			PlaySparks();
		}
		
	}
}
