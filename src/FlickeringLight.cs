/*
 * Produces a flicker value that wanders smoothly between -1 and 1 and passes it to ApplyFlicker on
 * every unpaused frame; subclasses override ApplyFlicker to scale their lights.
 */
using System;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;

public class FlickeringLight : MonoBehaviour{
	
	private float currentFlickerValue;
	private float intendedFlickerValue;
	private const float FLICKER_SPEED = 5f;
	private float flickerTimer;
	private const float FLICKER_FREQUENCY = 0.05f;
	private readonly RangeAttribute FLICKER_RANGE = new RangeAttribute(-1f, 1f);
    
	protected virtual void Update (){
        if(InGameOptions.Paused) {  return;  }
       
       
		flickerTimer += Time.deltaTime;
		// A new random target is picked every 0.05 seconds of game time. Each frame the value
		// closes deltaTime times 5 of the gap, about 8% at 60 frames per second.
		if (flickerTimer > FLICKER_FREQUENCY){
			SetNewIntendedValue();
			flickerTimer = 0;
		}
        
		currentFlickerValue = Mathf.Lerp(currentFlickerValue, intendedFlickerValue, Time.deltaTime * FLICKER_SPEED);
        
		ApplyFlicker(currentFlickerValue);
	}
	
	private void SetNewIntendedValue(){
		// Uniform pick across the range: the minimum -1 plus a 0 to 1 fraction of the width 2.
		intendedFlickerValue = FLICKER_RANGE.min + UnityEngine.Random.value * Mathf.Abs(FLICKER_RANGE.max - FLICKER_RANGE.min);
	}
    
	protected virtual void ApplyFlicker(float flickerValue) {
        
    }
}
