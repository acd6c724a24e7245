/*
 * On each timer tick inherited from TimedBehaviour, sets a uniform random scale between sizeMin
 * and sizeMax. It also moves the object to a random local position inside the rectangle from
 * boundsMin to boundsMax.
 */
using UnityEngine;

public class SquareGlitchEffect : TimedBehaviour {
    [Header("Square Glitch")]
    public float sizeMin;
    public float sizeMax;
    public Vector2 boundsMin;
    public Vector2 boundsMax;

    protected override void OnTimerReached() {
        // Assigning a Vector2 sets the z scale, and below the z position, to zero.
        transform.localScale = Vector2.one*CustomRandom.RandomBetween(sizeMin, sizeMax);
        transform.localPosition = new Vector2(
            CustomRandom.RandomBetween(boundsMin.x, boundsMax.x),
            CustomRandom.RandomBetween(boundsMin.y, boundsMax.y)
        );
    }
}
