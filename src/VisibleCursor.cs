using UnityEngine;

/// <summary>
/// The cursor graphic: one sprite a cursor type, a pressed sprite while the button is held, and
/// shown or hidden (at once, or faded out).
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class VisibleCursor : MonoBehaviour
{
	/// <summary>Seconds a fading hide takes.</summary>
	private const float FADE_TIME = 0.25f;

	/// <summary>Sprites indexed by CursorType; a missing one leaves the sprite empty.</summary>
	[SerializeField]
	private Sprite[] typeSprites;

	/// <summary>Pressed sprites indexed by CursorType; a missing one keeps the normal sprite.</summary>
	[SerializeField]
	private Sprite[] mouseDownSprites;

	private SpriteRenderer spriteRenderer;

	private CursorType type;

	private bool mouseDown;

	private bool fading;

	private void Awake()
	{
		spriteRenderer = GetComponentInChildren<SpriteRenderer>();
	}

	private void Update()
	{
		if (fading)
		{
			Color color = spriteRenderer.color;
			color.a = Mathf.MoveTowards(color.a, 0f, Time.unscaledDeltaTime / FADE_TIME);
			spriteRenderer.color = color;
			if (color.a <= 0f)
			{
				fading = false;
				spriteRenderer.enabled = false;
			}
		}
	}

	public void SetType(CursorType type)
	{
		this.type = type;
		RefreshSprite();
	}

	public void SetMouseDown(bool mouseDown)
	{
		this.mouseDown = mouseDown;
		RefreshSprite();
	}

	public void Show()
	{
		fading = false;
		Color color = spriteRenderer.color;
		color.a = 1f;
		spriteRenderer.color = color;
		spriteRenderer.enabled = true;
	}

	/// <summary>Hides the graphic at once, or fades it out when immediately is false.</summary>
	public void Hide(bool immediately = true)
	{
		if (immediately)
		{
			fading = false;
			spriteRenderer.enabled = false;
		}
		else
		{
			fading = true;
		}
	}

	private void RefreshSprite()
	{
		int index = (int)type;
		Sprite sprite = index < typeSprites.Length ? typeSprites[index] : null;
		if (mouseDown && index < mouseDownSprites.Length && mouseDownSprites[index] != null)
		{
			sprite = mouseDownSprites[index];
		}
		spriteRenderer.sprite = sprite;
	}
}
