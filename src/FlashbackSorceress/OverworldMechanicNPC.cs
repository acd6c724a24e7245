/*
 * An NPC tied to the ShrewdGlasses side quest. At state 2 it speaks under an actor id with
 * "ShrewdGlasses" appended. Its first selection at that state advances the state to 3 and takes
 * the player's Glasses.
 */
using UnityEngine;

namespace FlashbackSorceress
{
	public class OverworldMechanicNPC : OverworldNPCInteractable
	{
		private void Start()
		{
			if (GameData.GetSideQuestState("ShrewdGlasses").intVal == 2)
			{
				OverworldDialogue d = npcSpeaker as OverworldDialogue;
				string id = d.GetActorId();
				d.SetActorId(id + "ShrewdGlasses");
			}
		}

		public override void OnCursorSelectEnd()
		{
			base.OnCursorSelectEnd();

			if (GameData.GetSideQuestState("ShrewdGlasses").intVal == 2)
			{
				// The state moves to 3 even when no Glasses are found, so the hand-over runs only
				// once.
				GameData.GetSideQuestState("ShrewdGlasses").intVal = 3;
				ItemData glasses = GameData.SorceressData.Inventory.Find(x => x != null && x.name == "Glasses");
				if (glasses != null)
				{
					GameData.SorceressData.RemoveItem(glasses);
					ItemUseManager.instance.UpdateItemsOverworld();
					// The message is held back until no dialogue interaction is in progress.
					CustomCoroutine.WaitOnConditionThenExecute(() => !DialogueHandler.instance.interactionOccurring, () =>
					{
						BattleTextDisplayer.instance.ShowMessage(Localization.LocalizeText("You gave away some Glasses."));
					});
				}
			}
		}
	}
}
