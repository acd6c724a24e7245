/*
 * A player unit that plays its shield animation when one is assigned and, in hardcore mode,
 * reveals blood splatter as it attacks.
 */
using System.Collections.Generic;
using UnityEngine;
using FlashbackSurvivor.TurnCommands;

namespace FlashbackSurvivor
{
	public class RustUnit : Unit
	{
		[Header("Rust")]
		[SerializeField]
        List<SpriteRenderer> bloodSplatter;
		[SerializeField]
		Animation shieldAnimation;

		int splatterIndex = 0;

		protected override void OnAttacked(Unit target)
		{
            // Each attack enables the next splatter renderer until the list runs out, e.g. three
            // renderers cover the first three attacks.
            if (GameData.SurvivorData.progressFlags.Contains("HardcoreModeStarted") && bloodSplatter.Count > splatterIndex)
            {
                bloodSplatter[splatterIndex].enabled = true;
                splatterIndex++;
            }
		}

		protected override void PlayShieldAnimation()
		{
			if (shieldAnimation != null)
			{
				shieldAnimation.Play();
			}
		}
	}
}
