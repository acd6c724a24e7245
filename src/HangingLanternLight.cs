/*
 * Varies a hanging lantern's 2D light range, and optionally a 3D light range and an orb scale,
 * around their starting values using the inherited flicker value. light2D must be set; the other
 * two are skipped when unset.
 */
using System;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;

public class HangingLanternLight : FlickeringLight{
	[SerializeField]
	private Light2D light2D;
	[SerializeField]
	private Light light3D;
	[SerializeField]
	private Transform glowOrb;

	[SerializeField]
	private float flickerModifier;

	private float initial2DLightRange;
	private float initial3DLightRange;
	private float initialOrbSize;

	private const float ORB_SIZE_CHANGE = 0.25f;

	private void Start(){
		initial2DLightRange = light2D.Range;
		if (light3D != null){
			initial3DLightRange = light3D.range;
		}

		if (glowOrb != null){
			initialOrbSize = glowOrb.localScale.x;
		}
	}

	protected override void ApplyFlicker(float flickerValue) {
		// flickerModifier sets the swing: with a modifier of 2 and a starting range of 5, flicker
		// values from -1 to 1 give ranges from 3 to 7.
		light2D.Range = initial2DLightRange + flickerValue * flickerModifier;

		if (light3D != null){
			light3D.range = initial3DLightRange + flickerValue * flickerModifier;
		}

		if (glowOrb != null){
			float newOrbSize = initialOrbSize + flickerValue * ORB_SIZE_CHANGE;
			glowOrb.localScale = new Vector2(newOrbSize, newOrbSize);
		}
		
	}
}
