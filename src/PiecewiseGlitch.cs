/*
 * On each timer tick inherited from TimedBehaviour, and once at Start, every glitch piece is moved
 * to a random local position. Each piece that is not excluded is then painted either the blackout
 * colour or the default colour at random.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PiecewiseGlitch : TimedBehaviour {

    [Header("Glitch Effect")]

	[SerializeField]
	private List<SpriteRenderer> glitchPieces;
	[SerializeField]
	private Color defaultPieceColor;
	[SerializeField]
	private float xMoveRange;
	[SerializeField]
	private float yMoveRange;
	[SerializeField, Range(0, 1)]
	private float blackOutChance;
	[SerializeField]
	private Color blackoutColor = Color.black;
	[SerializeField]
	private List<SpriteRenderer> blackOutExclude = new List<SpriteRenderer>();

	private void Start() {
		UpdateGlitch();
	}

    /// <summary>
    /// A factor of 2 doubles the blackout chance and halves the inherited volatility and
    /// originalFrequency values.
    /// </summary>
    public void IntensifyGlitch(float factor) {
        blackOutChance *= factor;
        volatility *= 1 / factor;
        originalFrequency *= 1 / factor;
    }

    protected override void OnTimerReached() {
		UpdateGlitch();
	}

	private void UpdateGlitch() {
		foreach(SpriteRenderer r in glitchPieces) {
			// A range of 2 gives a value from -1 to 1, centred on zero; a range of 0 or less keeps
			// the current coordinate.
			float newX = xMoveRange > 0 ? UnityEngine.Random.value*xMoveRange - xMoveRange/2f : r.transform.localPosition.x;
			float newY = yMoveRange > 0 ? UnityEngine.Random.value*yMoveRange - yMoveRange/2f : r.transform.localPosition.y;
			r.transform.localPosition = new Vector2(newX, newY);

			// Excluded pieces still move but keep their colour.
			if(!blackOutExclude.Contains(r)) {
				if(UnityEngine.Random.value < blackOutChance) {
					r.color = blackoutColor;
				} else {
					r.color = defaultPieceColor;
				}
			}
		}
	}
}
