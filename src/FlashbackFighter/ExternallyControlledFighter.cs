/*
 * Lets outside calls, such as Unity Events, drive the player object through AIFighterController's
 * move and strike code instead of key input. Per-direction locks filter move requests. The
 * SetDefenseState override does nothing, so defense changes only through ExternalSetBlocking.
 * Being hit shows a damage number, and a KO is sent upward as an OnFighterKO message.
 */
using UnityEngine;

namespace FlashbackFighter
{
	/// <summary>
	/// An 'empty' AI controller to add to the player object that allows for the player to be
	/// controlled externally (like from Unity Events) instead of relying strictly on key
	/// inputs.
	/// </summary>
	public class ExternallyControlledFighter : AIFighterController
	{
		private bool leftMoveLocked;
		private bool rightMoveLocked;

		protected override void Start()
		{
			base.Start();
			camController = FlashbackFPP.FPPGameCameraController.instance;
		}

		private void OnEnable()
		{
		}

		public void ExternalMove(bool moveLeft, bool moveRight)
		{
			// A locked direction is dropped. For example, ExternalMove(true, false) with the left
			// side locked becomes Move(false, false, true).
			Move(moveLeft && !leftMoveLocked, moveRight && !rightMoveLocked, true);
		}

		public void ExternalStrike(StrikeType strike)
		{
			// Saves and restores the defense state so that striking doesn't end a block set by
			// ExternalSetBlocking.
			var curDefenseState = defenseState;
			Strike(strike);
			defenseState = curDefenseState;
		}

		public void ExternalSetBlocking(bool blocking)
		{
			if (blocking) defenseState = DefenseState.Blocking;
			else defenseState = DefenseState.None;

			CustomAnimator.SafeSetBool(anim, "blockingmid", blocking);
		}

		public void SetMovementLocked(bool leftLocked, bool rightLocked)
		{
			leftMoveLocked = leftLocked;
			rightMoveLocked = rightLocked;
		}

		protected override void OnHit(StrikeType type, float knockBack = 0f)
		{
			base.OnHit(type, knockBack);
			// The number shown is the opponent's base attack damage, rounded. For example, 7.6
			// becomes 8.
			var dmg = Mathf.RoundToInt(opponent.damageStats.BaseAttackDamage);

			var pos = (Vector2)transform.position + Vector2.up * 1.5f;
			var splash = DamageSplash.CreateSplash(SplashType.DamageBuff, dmg.ToString(), pos, null, true, false);
			var tmp = splash.GetComponentInChildren<TMPro.TextMeshPro>();
			tmp.sortingLayerID = SortingLayer.NameToID("UI");
			tmp.sortingOrder = 25;
		}

		protected override void OnKO()
		{
			SendMessageUpwards("OnFighterKO");
		}

		protected override void SetDefenseState(DefenseState newState, bool endState = false)
		{

		}
	}
}
