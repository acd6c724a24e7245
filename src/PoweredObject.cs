/*
 * Tracks a power state, tints an optional indicator sprite to match and raises PowerChanged on
 * each set. Powering on is delayed by default: after one second the indicator blinks on and off
 * for 0.2 s each, then power turns on, about 1.4 s in total.
 */
using System;
using UnityEngine;
using System.Collections;

public class PoweredObject : MonoBehaviour
{
    public event Action<bool> PowerChanged;

    [SerializeField]
    private SpriteRenderer powerLight;
    [SerializeField]
    private Color poweredOnColor;
    [SerializeField]
    private Color poweredOffColor;

    private bool poweredOn;
    public bool PoweredOn => poweredOn;

    public void OnPoweredOn()
    {
        OnPoweredOn(false);
    }

    public void OnPoweredOn(bool immediate)
    {
        // Passing true skips the delay.
        if (immediate)
            SetPoweredOn(true);
        else
            StartCoroutine(WaitThenPowerOn());
    }

    public void OnPoweredOff()
    {
        // Cancels a pending delayed power-on so it cannot switch power back on after this.
        StopAllCoroutines();
        SetPoweredOn(false);
    }

    private IEnumerator WaitThenPowerOn()
    {
        yield return new WaitForSeconds(1);

        SetPowerColors(true);
        yield return new WaitForSeconds(0.2f);

        SetPowerColors(false);
        yield return new WaitForSeconds(0.2f);

        SetPoweredOn(true);
    }

    protected virtual void SetPoweredOn(bool powerOn)
    {
        SetPowerColors(powerOn);

        poweredOn = powerOn;
        // Fires even when the new state equals the old one.
        PowerChanged?.Invoke(powerOn);
    }

    protected virtual void SetPowerColors(bool powerOn)
    {
        if (powerLight != null)
            powerLight.color = powerOn ? poweredOnColor : poweredOffColor;
    }
}
