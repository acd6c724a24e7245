using UnityEngine;

/// <summary>
/// An on-screen button hint: shown or hidden, and greyed out while its action is unavailable.
/// </summary>
public class ControlsHint : MonoBehaviour
{
	private static readonly Color DISABLED_COLOR = new Color(0.5f, 0.5f, 0.5f, 0.5f);

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	/// <summary>Draws the hint in full colour, or greyed out when enabled is false.</summary>
	public void ShowEnabled(bool enabled = true)
	{
		foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>(true))
		{
			sprite.color = enabled ? Color.white : DISABLED_COLOR;
		}
	}
}
