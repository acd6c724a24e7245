using UnityEngine;

/// <summary>
/// A character's hand sprite, swapped between an open gripping pose and a closed fist. Held
/// items are parented to it and drawn just below it.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class CharacterHand : MonoBehaviour
{
	public enum State
	{
		Fist,
		Gripping
	}

	[SerializeField]
	private Sprite fistSprite;
	[SerializeField]
	private Sprite grippingSprite;

	/// <summary>
	/// Shows the sprite of the given pose.
	/// </summary>
	public void SetHandState(State state)
	{
		GetComponent<SpriteRenderer>().sprite = state == State.Gripping ? grippingSprite : fistSprite;
	}
}
