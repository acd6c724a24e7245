/*
 * Scrolls the renderer's main texture offset, starting from startOffset, and stops moving while
 * the game is paused.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class ScrollUV : MonoBehaviour {

	[SerializeField]
	private Vector2 startOffset;

	public Vector2 scrollVector;
	public float scrollSpeed;

	private void Start () {
		GetComponent<Renderer>().material.mainTextureOffset = startOffset;
	}

	private void Update () {
		if(InGameOptions.Paused) {
			return;
		}
		// Moves by scrollVector times scrollSpeed units each second, whatever the frame rate.
		GetComponent<Renderer>().material.mainTextureOffset += scrollVector*scrollSpeed*Time.deltaTime;
	}
}
