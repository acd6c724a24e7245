/*
 * Base for scene objects that show an action cursor and rank at environment priority while
 * enabled.
 */
using SaveLoad;
using UnityEngine;

public class EnvironmentInteractable : InteractableObject
{
	protected EnvironmentState SaveState => GameData.GetEnvironmentState(SaveId);

	/// <summary>
	/// The key combines the object's name with saveLoadID, so objects sharing a name need distinct
	/// IDs.
	/// </summary>
	protected string SaveId => base.gameObject.name + saveLoadID;

	public override int GetPriority()
	{
		if (base.enabled)
		{
			return 2;
		}
		// A disabled component ranks below every other priority, so the cursor effectively skips
		// it.
		return int.MinValue;
	}

	public override CursorType GetInteractionType()
	{
		return CursorType.Action;
	}
}
