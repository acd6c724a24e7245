using UnityEngine;


/// <summary>
/// Handle the character's dialogue.
/// </summary>
[RequireComponent(typeof(Character))]
public class CharacterDialogue : HumanDialogue {

	/// <summary>
	/// Returns character's name as it appears in the DialogueData events list.
	/// </summary>
	/// <returns>The actor identifier.</returns>
	public override string GetActorId()
	{
		// Relies on each Character.Type name matching an actor id in the dialogue data.
		return GetComponent<Character>().type.ToString();
	}

	/// <summary>
	/// Flags are set after every ended conversation, so repeats just set the same flag to true
	/// again. Types without a case set nothing.
	/// </summary>
	public override void EndDialogue() {
		base.EndDialogue();
		// If the player has spoken to this character, flag that they have
		Character character = GetComponent<Character>();
		if (character != null) {
			switch (character.type) {
			case Character.Type.Fighter:
				GameData.SetFlagValue(GameData.MainProgressFlag.P1TalkedToFighter, true);
				break;
			case Character.Type.Sorceress:
				GameData.SetFlagValue(GameData.MainProgressFlag.P1TalkedToSorceress, true);
				break;
			case Character.Type.Survivor:
				GameData.SetFlagValue(GameData.MainProgressFlag.P1TalkedToSurvivor, true);
				break;
			case Character.Type.FirstPersonProtagonist:
				GameData.SetFlagValue(GameData.MainProgressFlag.P1TalkedToFirstPersonProtagonist, true);
				break;
			case Character.Type.Spacemarine:
				GameData.SetFlagValue(GameData.MainProgressFlag.P1TalkedToSpacemarine, true);
				break;
			default:
				break;
			}
		}
	}
}
