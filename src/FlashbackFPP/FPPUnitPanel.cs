/*
 * Unit panel whose move buttons come from code slots instead of a move list: button i shows slot
 * i's move, or null.
 */
using UnityEngine;
using FlashbackSorceress;
using System.Collections.Generic;

namespace FlashbackFPP
{
	public class FPPUnitPanel : UnitPanel
	{
		[Header("Code Puzzle")]
		[SerializeField] List<BattleCodeSlot> codeSlots;
		
		protected override void Update()
		{
			if (InGameOptions.Paused)
				return;

			base.Update();

			// Rebuilt every frame while a player unit is current, so block changes show at once.
			if ( (BattleManager.instance.CurrentPlayerUnit != null))
			{
				AssignMoveData(null);
			}
			// Pausing during target choice drops the chosen move.
			if ( GamePanel.instance.Paused && (BattleManager.instance.PlayerTargetting))
			{
				ClearSelectedMove();
			}
		}

		protected override void AssignMoveData(System.Collections.Generic.List<FlashbackSorceress.BattleMoveData> moves)
		{
			for (int i = 0; i < moveButtons.Count; i++) 
			{
				if (i < codeSlots.Count)
				{
					moveButtons[i].SetData(codeSlots[i].GetMoveData());
				}
			}
		}
	}
}
