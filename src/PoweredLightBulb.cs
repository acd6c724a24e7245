/*
 * Adds lit and unlit objects to a powered object and swaps them whenever its power state is set;
 * the base runs first, so PowerChanged fires before the swap.
 */
using UnityEngine;

public class PoweredLightBulb : PoweredObject
{
    [Header("Lightbulb")]
    [SerializeField]
    private GameObject lightOn;
    [SerializeField]
    private GameObject lightOff;

    protected override void SetPoweredOn(bool powerOn)
    {
        base.SetPoweredOn(powerOn);
        lightOn.SetActive(powerOn);
        lightOff.SetActive(!powerOn);
    }
}
