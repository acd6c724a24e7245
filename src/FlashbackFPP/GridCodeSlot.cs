/*
 * Code slot that also drives a grid of squares under gridParent, collected at Start and refreshed
 * each frame to match the current block.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FlashbackFPP
{
	public class GridCodeSlot : CodeSlot
	{
		[Header("Grid Slot")]
		[SerializeField] Transform gridParent;
		List<SlotGridSquare> gridSquares;
		
		void Start()
		{
			gridSquares = new List<SlotGridSquare>(gridParent.GetComponentsInChildren<SlotGridSquare>());
		}

		void Update()
		{
			if (InGameOptions.Paused)
				return;

			UpdateGrid();
		}

		void UpdateGrid()
		{
			foreach (SlotGridSquare square in gridSquares)
			{
				square.MatchBlock(Block);
			}
		}
	}
}
