/*
 * Leaves gas on each space it has just left: every step spawns gas on the previous space, never on
 * the one it now stands on.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
	public class SkunkEnemy : EnemyUnit
	{
		GridSpace lastSpace;

		protected override void OnStepOnSpace(GridSpace space)
		{
			base.OnStepOnSpace(space);
			if (lastSpace != null)
				lastSpace.SpawnGas(GridManager.instance.GasPrefab, false);
			lastSpace = space;
		}

		protected override void InitiateMoveOrder()
		{
			AudioController.Instance.PlaySound("Rats_Sniffing");
			base.InitiateMoveOrder();
		}
	}
}
