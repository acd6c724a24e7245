/*
 * A connector's indicator light: SetPowered swaps the renderer between the lit and unlit sprite,
 * and the class keeps no other state.
 */
using UnityEngine;

public class CabinPoweredConnector : MonoBehaviour {
	[SerializeField]
	private SpriteRenderer powerLight;

	[SerializeField]
	private Sprite litSprite;

	[SerializeField]
	private Sprite unlitSprite;

	public void SetPowered(bool powered) {
		powerLight.sprite = powered ? litSprite : unlitSprite;
	}
}
