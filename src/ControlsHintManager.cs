using UnityEngine;

/// <summary>
/// Holds the scene's shared button hints, such as the one for entering a door.
/// </summary>
public class ControlsHintManager : MonoBehaviour
{
	public static ControlsHintManager instance;

	[SerializeField]
	private ControlsHint enterDoorHint;

	private void Awake()
	{
		instance = this;
	}

	public void ShowEnterDoor(bool show)
	{
		if (show)
		{
			enterDoorHint.Show();
		}
		else
		{
			enterDoorHint.Hide();
		}
	}

	/// <summary>Greys the enter-door hint out while entering is not possible.</summary>
	public void ShowEnterDoorEnabled(bool enabled)
	{
		enterDoorHint.ShowEnabled(enabled);
	}
}
