/*
 * A stationary enemy that fires along one straight line in the direction it faces: each turn it
 * attacks the first friendly unit on that line, or waits a second and ends its turn. Its facing
 * comes from serialized data or its stats and selects front or back sprites plus a horizontal
 * flip. Its idle animation alternates with the music beat.
 */
using FlashbackSurvivor.TurnCommands;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
	public class GunbotEnemy : EnemyUnit
	{
		[Header("Gunbot")]
		[SerializeField]
		Facing startFacing;
		[SerializeField]
		Animation hatAnim = null;
		[Header("Sprites")]
		public SpriteRenderer bodySR;
		public SpriteRenderer armSR;
		public SpriteRenderer gunSR;
		public Sprite body;
		public Sprite arm;
		public Sprite gun;
		public Sprite backBody;
		public Sprite backArm;
		public Sprite backGun;
		Facing facing;
		bool spritesFacingBack = false;
		bool attacked = false;
		bool upbeat = true;
		/// <summary>
		/// A static toggle shared by all gunbots, so gunbots that start one after another begin on
		/// opposite beats.
		/// </summary>
		static bool startingBeat = false;

		protected override void Start()
		{
			// Example: the first gunbot to start gets upbeat true, the second false, the third
			// true again.
			startingBeat = !startingBeat;
			upbeat = startingBeat;

			base.Start();

			// A nonzero customUse overrides the serialized facing, and the result is written back
			// so the stats hold the facing in use.
			if (stats.customUse != 0)
				startFacing = (Facing)stats.customUse;
			stats.customUse = (int)startFacing;

			ShowFacing(startFacing);
		}

		public void OnMusicBeat()
		{
			upbeat = !upbeat;
			anim.GetComponent<Animator>().SetBool("idle_upbeat", upbeat);
		}

		public override bool CanBePushed()
		{
			return false;
		}

		public override bool TakeInitiative()
		{
			return UnitInSights();
		}

		public void DoSwitchAnimation()
		{
			anim.GetComponent<Animator>().SetTrigger("switch");
		}

		public void ShowHat()
		{
			if (hatAnim != null)
			{
				hatAnim.GetComponent<SpriteRenderer>().enabled = true;
				hatAnim.Play("gunbot_hat_on");
			}
		}

		private void HideHat()
		{
			if (hatAnim != null && hatAnim.GetComponent<SpriteRenderer>().enabled)
			{
				hatAnim.Play("gunbot_hat_off");
			}
		}

		public override void Die(bool doAnimation = true)
		{
			HideHat();
			base.Die(doAnimation);
		}

		protected override void InitiateMoveOrder()
		{
			attacked = false;
			InitiateAttackOrder(true);
		}

		public override void InitiateAttackOrder(bool activateRegionIfEmpty = true)
		{
			List<GridSpace> attackRegion = GridManager.instance.GetSpacesInLine(currentSpace, GetFacing(facing)[0], GetFacing(facing)[1], stats.AttackRange);
			// Takes the first entry in the line list that holds a friendly unit.
			GridSpace target = attackRegion.Find(x => x.occupyingUnit != null && x.occupyingUnit.IsFriendly);
			if (target != null)
			{
				Attack(target);
				attacked = true;
			}
			else
			{
				// Nothing is in line, so attacked is still false and the override below delays the
				// end of the turn by one second.
				CompleteOrders();
			}
		}

		public bool UnitInSights()
		{
			return GetGunBotAttackRange().Exists(x => x.occupyingUnit != null && x.occupyingUnit.IsFriendly);
		}

		private List<GridSpace> GetGunBotAttackRange()
		{
			var region = GridManager.instance.GetSpacesInLine(currentSpace, GetFacing(facing)[0], GetFacing(facing)[1], stats.AttackRange);
			region.Add(currentSpace); // Mark their own space as well.
			return region;
		}

		public override void CompleteOrders()
		{
			if (!attacked)
			{
				CustomCoroutine.WaitThenExecute(1f, base.CompleteOrders);
			}
			else
			{
				base.CompleteOrders();
			}
		}

		public override Vector2 GetCameraFocusPoint()
		{
			if (UnitInSights())
				return base.GetCameraFocusPoint();
			// With no friendly unit in sights, the camera gets Vector2.zero instead of this unit's
			// position.
			return Vector2.zero;
		}

		protected override void ShowAttackRange()
		{
			var thisUnitRange = GetGunBotAttackRange();
			GridManager.instance.ActivateRegion(thisUnitRange, GridSpace.Mode.ShowEnemyRange, this);

			// The lines of other living gunbots are shown in a second mode; tiles already in this
			// unit's range are removed so they keep the first mode.
			List<GridSpace> allGunbotTiles = new List<GridSpace>();
			foreach(var bot in UnitManager.instance.enemyTeam)
			{
				if(bot != null && !bot.IsDead)
				{
					var gunbot = bot.GetComponent<GunbotEnemy>();
					if(gunbot != null && gunbot.currentSpace != null && gunbot != this)
					{
						allGunbotTiles.AddRange(gunbot.GetGunBotAttackRange());
					}
				}
			}
			allGunbotTiles.RemoveAll(x => thisUnitRange.Contains(x));
			GridManager.instance.ActivateRegion(allGunbotTiles, GridSpace.Mode.ShowAllEnemyRange, this);
		}

		private int[] GetFacing(Facing f)
		{
			int x = 0;
			int y = 0;
			switch (f)
			{
				case Facing.Left:
					x = -1;
					break;
				case Facing.Right:
					x = 1;
					break;
				case Facing.Up:
					y = 1;
					break;
				case Facing.Down:
					y = -1;
					break;
			}

			// A unit step on the grid, e.g. Left gives {-1, 0} and Up gives {0, 1}; any other
			// value gives {0, 0}.
			return new int[2] { x, y };
		}

		private void ShowFacing(Facing newFacing)
		{
			if (newFacing != facing)
			{
				facing = newFacing;
				// Up and Right use the back sprites; the gun's sorting order shifts by 4 only when
				// this state flips, so repeated calls do not make it drift.
				bool facingBack = facing == Facing.Up || facing == Facing.Right;

				if(facingBack != spritesFacingBack)
				{
					spritesFacingBack = facingBack;

					bodySR.sprite = facingBack ? backBody : body;
					armSR.sprite = facingBack ? backArm : arm;
					gunSR.sprite = facingBack ? backGun : gun;
					gunSR.sortingOrder += facingBack ? -4 : 4;
				}
				
				// Left and Up mirror the sprites horizontally, e.g. Up shows the back sprites
				// flipped, while Right shows them unflipped.
				anim.transform.localScale = new Vector2(facing == Facing.Left || facing == Facing.Up ? -1 : 1, 1);
			}
		}
	}
}
