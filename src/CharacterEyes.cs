using UnityEngine;

/// <summary>
/// Blinks a character's eyes by swapping the open and closed sprites on a timer. Disabling it
/// freezes the eyes as they are, so SetBlinking(true) on a disabled one keeps them shut.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class CharacterEyes : MonoBehaviour
{
	[HideInInspector]
	public Sprite eyesOpen;
	[HideInInspector]
	public Sprite eyesClosed;

	[SerializeField]
	private float minBlinkInterval = 2f;
	[SerializeField]
	private float maxBlinkInterval = 6f;
	[SerializeField]
	private float blinkDuration = 0.15f;

	/// <summary>
	/// True while the eyes are shut.
	/// </summary>
	private bool blinking;
	private float timer;

	private void Start()
	{
		PrepareBlink();
	}

	private void Update()
	{
		timer -= Time.deltaTime;
		if (timer <= 0f)
		{
			SetBlinking(!blinking);
		}
	}

	/// <summary>
	/// Shuts (true) or opens (false) the eyes; the timer then counts the blink or the next one.
	/// </summary>
	public void SetBlinking(bool blinking)
	{
		this.blinking = blinking;
		PrepareBlink();
	}

	/// <summary>
	/// Shows the sprite of the current state and times the next change: a blink lasts
	/// blinkDuration, open eyes wait a random interval.
	/// </summary>
	private void PrepareBlink()
	{
		GetComponent<SpriteRenderer>().sprite = blinking ? eyesClosed : eyesOpen;
		timer = blinking ? blinkDuration : Random.Range(minBlinkInterval, maxBlinkInterval);
	}
}
