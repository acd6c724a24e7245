/*
 * Loads numbered materials from Resources in rotation, using a shared static index. Index 0 loads
 * suffix 1.
 */
using UnityEngine;

public class NoOverlapAlphaEffect {

	public static int materialIndex = 0;

	private const int MAX_MATERIALS = 10;
	private const string MATERIALS_PATH = "Art/Materials/OverlapAlpha/sprite_nooverlapalpha";

	public static Material AssignMaterial (bool incrementIndex=true, int maxIndex=MAX_MATERIALS) {
		Material m = Resources.Load<Material>(MATERIALS_PATH + (materialIndex+1));
		// With maxIndex 10, calls load suffixes 1 through 10, and the call at index 9 resets the
		// index to 0.
		if(materialIndex < maxIndex-1) {
			if(incrementIndex) {
				materialIndex++;
			}
		} else {
			materialIndex = 0;
		}
		return m;
	}
}
