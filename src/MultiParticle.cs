/*
 * Collects every ParticleSystem on this object and its children at Awake so PlayAll starts them
 * together.
 */
using UnityEngine;

public class MultiParticle : MonoBehaviour {
	ParticleSystem[] allSystems;

	// Use this for initialization
	void Awake () {
		allSystems = GetComponentsInChildren<ParticleSystem>();
	}

	public void PlayAll() {
		for (var i = 0; i < allSystems.Length; i++) {
			allSystems[i].Play();
		}
	}
}
