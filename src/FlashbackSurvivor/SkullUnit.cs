/*
 * A player-team unit with three stages: it sits at the spawner, follows the cursor while being
 * placed, then snaps to the nearest grid space and acts as a normal unit. Before that last stage
 * it shows the default cursor, reports priority -10 and ignores hover and select, so the spawner
 * handles interaction. When its attack completes, both it and the target die without animation and
 * the skull is marked as used.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
	public class SkullUnit : Unit
	{
		[Header("SkullUnit")]
		[SerializeField]
		LerpScale scaler;
		[SerializeField]
		Animator animator;

		SkullState skullState = SkullState.Start;

		public bool IsPlacing { get { return skullState == SkullState.Placing; } }
		public bool IsUnit { get { return skullState == SkullState.Unit; } }

		protected override void Start()
		{
			// Does not call base.Start; only the sorting layer is set here.
			GetComponent<RecursiveSortingOrder>().SetSortingLayer("EnvironmentFront");
		}

		protected override void Update()
		{
			if (InGameOptions.Paused)
				return;

			switch (skullState)
			{
				case SkullState.Start:
					GetComponent<LerpPosition>().enabled = false;
					scaler.Scale = Vector2.one;
					break;
				case SkullState.Placing:
					GetComponent<LerpPosition>().enabled = true;
					// The LerpPosition target is refreshed every frame, so the skull trails the
					// cursor at 0.8 scale.
					GetComponent<LerpPosition>().intendedPos = Cursor.instance.transform.position;
					scaler.Scale = new Vector2(0.8f, 0.8f);
					break;
				case SkullState.Unit:
					GetComponent<LerpPosition>().enabled = false;
					base.Update();
					break;
			}
		}

		public void Place()
		{
			GetComponent<RecursiveSortingOrder>().SetSortingLayer("Character");
			// Snaps to the closest space and refreshes the team before the state changes to Unit,
			// which turns on base Update and cursor handling.
			PlaceOnClosestSpace();
			UnitManager.instance.RefreshPlayerTeam();
			skullState = SkullState.Unit;
		}

		public void Activate()
		{
			skullState = SkullState.Placing;

			animator.SetTrigger("clicked");

		}

		private void OnSkullAttackComplete()
		{
			SurvivorCameraController.instance.GetComponent<Animation>().Play("distortiontransition_2");
			AudioController.Instance.PlaySound("tvglitch");
			currentAttackTarget.Die(false);
			Die(false);
			TurnTracker.instance.SetSkullUsed();
			SurvivorCameraController.instance.ClearTarget();
		}

		public override CursorType GetInteractionType()
		{
			if (skullState != SkullState.Unit)
				return CursorType.Default;
			return base.GetInteractionType();
		}

		public override int GetPriority()
		{
			if (skullState != SkullState.Unit)
				return -10;
			return base.GetPriority();
		}

		public override void OnCursorEnter()
		{
			if (skullState == SkullState.Unit)
				base.OnCursorEnter();
		}

		public override void OnCursorExit(bool wasDragOff)
		{
			if (skullState == SkullState.Unit)
				base.OnCursorExit(wasDragOff);
		}

		public override void OnCursorSelectStart()
		{
			if (skullState == SkullState.Unit)
				base.OnCursorSelectStart();
		}

		private enum SkullState { Start, Placing, Unit };
	}
}
