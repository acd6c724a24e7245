/*
 * Small random helpers built on UnityEngine.Random. The integer Range(0,2) returns only 0 or 1, so
 * Bool is true about half the time.
 */
using System;
using UnityEngine;

public class CustomRandom
{
    /// <summary>
    /// A value that ranges between -.5f and .5f
    /// </summary>
    public static float ZeroCenteredValue { get { return UnityEngine.Random.value - .5f; } }

    public static float RandomBetween(float min, float max)
    {
        return min + (max - min) * (float)UnityEngine.Random.value;
    }

	public static bool Bool()
	{
		return UnityEngine.Random.Range(0,2) == 0;
	}
}
