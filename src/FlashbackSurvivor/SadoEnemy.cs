/*
 * A scripted enemy that takes no damage from hits: each hit is reported to the scene sequencer
 * and, until the ending scene, makes it teleport to a space in line with its target. Its target is
 * the second player unit when the team has more than one, otherwise the first.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
	public class SadoEnemy : EnemyUnit
	{
		protected override void Start()
		{
			base.Start();
			if(TurnTracker.instance.Reversing)
			{
				CustomCoroutine.WaitThenExecute(float.MinValue, Smile);
			}
		}

		private void Smile()
		{
			anim.GetComponentInChildren<CharacterFace>().SetEmotion(CharacterFace.Emotion.Happy);
		}

		public override void TakeHit(Unit attacker, int damage, int pushback)
        {
            Scene7Sequencer sequencer = SceneSequencer.instance as Scene7Sequencer;
            sequencer.OnSadoHit();

			if (!sequencer.EndingScene)
			{
				Teleport();

				// The camera briefly centres on the new position and releases it after one second.
				SurvivorCameraController.instance.SetFocusPoint(transform.position, 5);
				CustomCoroutine.WaitThenExecute(1f, SurvivorCameraController.instance.ClearTarget);
			}
		}

		protected override void InitiateMoveOrder()
		{
            Scene7Sequencer sequencer = SceneSequencer.instance as Scene7Sequencer;
            // In the ending scene it only waits and never moves.
            if (sequencer.EndingScene)
            {
                state = State.WaitingOnMoveOrder;
                return;
            }

            Unit threatenedUnit = UnitManager.instance.team[0];
			if (UnitManager.instance.team.Count > 1)
				threatenedUnit = UnitManager.instance.team[1];

			// It teleports first only when it is not already in a row or column with the target,
			// so the base move starts from a lined-up space.
			if (!threatenedUnit.currentSpace.IsColinearWith(currentSpace))
			{
				Teleport();
			}
			base.InitiateMoveOrder();
		}

		protected override GridSpace ChooseTarget()
		{
			if (UnitManager.instance.team.Count > 1)
				return UnitManager.instance.team[1].currentSpace;
			return UnitManager.instance.team[0].currentSpace;
		}

		private void Teleport()
		{
			// Choose a target.
			Unit target = UnitManager.instance.team[0];
			if (UnitManager.instance.team.Count > 1)
				target = UnitManager.instance.team[1];

			// Teleport to a space that is colinear with the target.
			GridSpace newSpace = ColinearSpaceTo(target);

			PlaceOnSpace(newSpace);
			anim.SetFacing(transform.position.x < target.transform.position.x ? Facing.Right : Facing.Left);

			// Whoosh!!
			SurvivorCameraController.instance.GetComponent<Animation>().Play("distortiontransition_2");
			AudioController.Instance.PlaySound("tvglitch");
		}

		private GridSpace ColinearSpaceTo(Unit unit)
		{
			// A coin flip decides whether to share the target's column or its row.
			bool shareColumn = CustomRandom.Bool();

			int newX = unit.currentSpace.x;
			int newY = unit.currentSpace.y;

			// Re-rolls the free coordinate until an empty space is found, e.g. for a target at (3,
			// 5) sharing its column, x stays 3 and y takes random values from 0 to height - 1.
			while (GridManager.instance.grid[newX, newY].occupyingUnit != null)
			{
				// Leaves one constant variable, then sets the other to random.
				newX = shareColumn ? unit.currentSpace.x : Random.Range(0, GridManager.instance.width);
				newY = shareColumn ? Random.Range(0, GridManager.instance.height) : unit.currentSpace.y;
			}
			return GridManager.instance.grid[newX, newY];
		}
	}
}
