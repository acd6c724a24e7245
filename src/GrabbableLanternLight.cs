/*
 * Pulses a lantern's mask, glow and orb scales with the inherited flicker value. The light shows
 * only while the lantern is the selected character's head object or its parent's name contains
 * "wardrobe". Start records the starting x scales that ApplyFlicker offsets from. The mask is
 * optional; the glow and orb must be set.
 */
using System;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;

public class GrabbableLanternLight : FlickeringLight{
	[SerializeField]
	private Transform mask;
	[SerializeField]
	private Transform glow;
	[SerializeField]
	private Transform glowOrb;
    
	private float initialMaskSize;
	private float initialGlowSize;
	private float initialOrbSize;

	private const float ORB_SIZE_CHANGE = 0.25f;
	private const float MASK_SIZE_CHANGE = 0.05f;

	private GrabbableObject grabbable;

	private void Start(){
		if (mask != null){
			initialMaskSize = mask.localScale.x;
		}
		initialGlowSize = glow.localScale.x;
		initialOrbSize = glowOrb.localScale.x;
		grabbable = GetComponent<GrabbableObject>();
	}
	
	protected override void Update () {
        if(InGameOptions.Paused) {  return;  }
       
       
		base.Update();
		if (CharacterSelector.instance != null){
			// Checked on every unpaused frame, so the light goes out as soon as neither condition
			// holds.
			SetOn(CharacterSelector.instance.currentCharacter.headObject == grabbable || PlacedInWardrobe());
		}
		
	}

	private bool PlacedInWardrobe(){
		return grabbable != null &&
		       grabbable.transform.parent != null &&
		       grabbable.transform.parent.name.ToLower().Contains("wardrobe");
	}
	
	public void SetOn(bool on){
		if (mask != null){
			mask.gameObject.SetActive(on);
		}
		glow.gameObject.SetActive(on);
		glowOrb.gameObject.SetActive(on);
	}

	protected override void ApplyFlicker(float flickerValue) {
		if (mask != null){
			// With a starting scale of 1, a flicker of 1 gives 1.05 and a flicker of -1 gives
			// 0.95.
			float newMaskSize = initialMaskSize + flickerValue * MASK_SIZE_CHANGE;
			mask.localScale = new Vector2( newMaskSize, newMaskSize);	
		}
		
		// The glow uses the same 0.05 step as the mask, while the orb swings by 0.25.
		float newGlowSize = initialGlowSize + flickerValue * MASK_SIZE_CHANGE;
		glow.localScale = new Vector2(newGlowSize, newGlowSize);

		float newOrbSize = initialOrbSize + flickerValue * ORB_SIZE_CHANGE;
		glowOrb.localScale = new Vector2(newOrbSize, newOrbSize);	
    }
}
