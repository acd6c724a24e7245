/*
 * Applies a material and a colour to every SpriteRenderer under this object. A child whose name is
 * in the current exclusion list is skipped along with its whole subtree. Start stores the material
 * of the first non-excluded sprite as the original, and UsingOriginalMaterialType compares its
 * shader with the current one.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialSwapper : MonoBehaviour {

	[SerializeField]
	private List<string> baseExclude = new List<string>();

	private Material originalMat;
	private Material currentMat;
	private Color currentColor;
	private List<string> currentExclude;

	public Material OriginalMaterial { get { return originalMat; } }
	public Material CurrentMaterial { get { return currentMat; } }

	public bool UsingOriginalMaterialType {
		get {
			return OriginalMaterial.shader == CurrentMaterial.shader;
		}
	}

	private void Start () {
		FindOriginalMaterial();
		currentMat = originalMat;
	}

	private void FindOriginalMaterial () {
		currentExclude = baseExclude;
		// GetComponentsInChildren also returns this object's own renderer, so the root can supply
		// the original material.
		foreach(SpriteRenderer s in transform.GetComponentsInChildren<SpriteRenderer>()) {
			if(!IsExcluded(s.transform)) {
				originalMat = s.material;
				break;
			}
		}
	}

	public void SwapMaterial (Material m, Color c, List<string> exclude) {
		currentMat = m;
		currentColor = c;
		currentExclude = exclude;
		// The base names are appended to the caller's own list object, not to a copy.
		currentExclude.AddRange(baseExclude);
		Traverse(transform);
	}

	public void SwapColor (Color c, List<string> exclude, bool useBaseExclude = false) {
		currentColor = c;
		currentExclude = exclude;
		if(currentExclude == null) {
			currentExclude = new List<string>();
		}
		if(useBaseExclude) {
			currentExclude.AddRange(baseExclude);
		}
		Traverse(transform);
	}

	private void Traverse (Transform t) {
		foreach(Transform child in t) {
			if(!IsExcluded(child)) {
				if(child.GetComponent<SpriteRenderer>()) {
					// If no material has been set, only the colour is changed.
					if(currentMat) {
						child.GetComponent<Renderer>().material = currentMat;
					}
					child.GetComponent<SpriteRenderer>().color = currentColor;
				}
				// Recursion happens only inside the check, so an excluded child's descendants are
				// never visited.
				Traverse(child);
			}
		}
	}

	private bool IsExcluded (Transform child) {
		return currentExclude.Contains(child.name);
	}
}
