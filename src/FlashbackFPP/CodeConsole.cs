/*
 * Writes console lines for slot assignment, removal and executed instructions to the
 * AutoScrollText on this object. English lines name the block and slot; other languages get a
 * fixed localized phrase.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace FlashbackFPP
{
	public class CodeConsole : MonoBehaviour
	{
		public static CodeConsole instance;

		void Awake()
		{
			instance = this;
		}

		public void OnSlotOccupied(CodeSlot slot)
		{
			if (Localization.CurrentLanguage == Language.English)
			{
				AddLine("script: "+slot.Block.name.ToLower() + " assigned to button input: "+ slot.name.ToLower());
			}
			else
			{
				AddLine(Localization.LocalizeText("script assigned to button input"));
			}

		}
		public void OnSlotCleared(CodeSlot slot)
		{
			// CodeSlot.Clear calls this before unlinking the block, so an empty slot logs nothing.
			if (slot.Block != null)
			{
				if (Localization.CurrentLanguage == Language.English)
				{
					AddLine("script: "+slot.Block.name.ToLower() + " unassigned");
				}
				else
				{
					AddLine(Localization.LocalizeText("script unassigned"));
				}
			}
		}

		public void OnInstructionExecuted(CodeInstruction instruction)
		{
			// The x tag is random from 100 to 9998, since the int Range excludes its maximum. The
			// entity id and lowercase verb both pass through localization.
			string verbWithPrepend = Localization.LocalizeText("exec.command")+" (x"+UnityEngine.Random.Range(100, 9999)+"): "+Localization.LocalizeText(instruction.entity.id)+Localization.LocalizeText("." + instruction.verb.ToString().ToLower())+"()";
			AddLine(verbWithPrepend);
		}

		void AddLine(string line)
		{
			AutoScrollText console = GetComponent<AutoScrollText>();
			console.AddLine(line);
		}
	}
}
