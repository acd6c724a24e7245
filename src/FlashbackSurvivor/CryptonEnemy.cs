using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
	public class CryptonEnemy : EnemyUnit
	{
		bool mindControlling;
		Action mindControlCallback;
		/// <summary>
		/// Only arms mind control; the callback runs on this unit's next move order instead of a
		/// normal move.
		/// </summary>
		public void TriggerMindControl(Action callback)
		{
			mindControlling = true;
			mindControlCallback = callback;
		}

		private void MindControlAnim()
		{
			anim.GetComponent<Animator>().SetTrigger("calldrone");
		}

		protected override void ShowAttackRange()
		{
			// Get all the spaces they can move to.
			List<GridSpace> region = GridManager.instance.GetSpacesInRadius(currentSpace, stats.MoveRange);

			// Now get all the spaces they could attack from any one of those.
			List<GridSpace> attackRegion = new List<GridSpace>();
			foreach (var space in region)
			{
				foreach (var attackSpace in GridManager.instance.GetSpacesInCross(space, stats.AttackRange))
				{
					if (!attackRegion.Contains(attackSpace))
						attackRegion.Add(attackSpace);
				}
			}

			// Add that second batch. Activate them all.
			List<GridSpace> allRegion = region;
			allRegion.AddRange(attackRegion);
			GridManager.instance.ActivateRegion(allRegion, GridSpace.Mode.ShowEnemyRange, this);
		}

		protected override void InitiateMoveOrder()
		{
			if (!mindControlling)
			{
				base.InitiateMoveOrder();
				return;
			}

			// The callback fires at once, while the animation trigger waits half a second.
			state = State.WaitingOnMoveOrder;
			mindControlling = false;
			CustomCoroutine.WaitThenExecute(0.5f, MindControlAnim);
			mindControlCallback();
		}
	}
}
