/*
 * Turns the code block held in a battle slot into a battle move. GetMoveData reads the block's
 * first instruction and, by its verb, fills a private BattleMoveData with name, description,
 * targeting, animation prefab, cost and effect amounts. The copy is made once in Start, so
 * GetMoveData needs Start to have run. Each call overwrites and returns that same object. A slot
 * with no block or an incomplete block yields null, which FPPUnitPanel hands straight to its move
 * buttons.
 */
using UnityEngine;
using FlashbackSorceress;

namespace FlashbackFPP
{
	public class BattleCodeSlot : CodeSlot
	{
		[Header("RPG Battle")]
		[SerializeField] FPPBattleMoveReferences moveReferences;
		[SerializeField] BattleMoveData moveDataObject;
		/// <summary>
		/// Clone made in Start, so every field write below lands here and not on the serialized
		/// moveDataObject.
		/// </summary>
		BattleMoveData moveData;

		void Start()
		{
			moveData = Instantiate(moveDataObject);
		}

		public BattleMoveData GetMoveData()
		{
			if (Block != null && Block.Completed)
			{
				// Only the first instruction is read: its intPrimative sets the move's amount and
				// its entity id picks the target side.
				CodeInstruction i = Block.Instructions[0];
				// Any entity id other than "Friendly" sends the heal and mana verbs at an enemy.
				bool isFriendlyTargeted = i.entity.id == "Friendly";

				switch (i.verb)
				{
					case Verb.Fireball:
						moveData.displayedName = Localization.LocalizeText("Fire Missile");
						moveData.LocalizedDescription = Localization.LocalizeText("Deal [damage] damage to a single enemy.");
						moveData.type = MoveType.SingleTarget;
						moveData.targets = MoveTargets.Enemy;
						moveData.castAnimation = CastAnimation.FastCast;
						moveData.animationPrefab = moveReferences.fireMissileAnim;
						moveData.BaseDamage = i.intPrimative;
						// Integer division runs before the clamp. intPrimative 40 gives (40-20)/2
						// = 10 and 50 gives 15. 30 gives 5, which rises to 10, and 60 gives 20,
						// which caps at 15.
						moveData.manaCost = Mathf.Clamp((i.intPrimative - 20) / 2, 10, 15);
						moveData.BaseHealing = 0;
						moveData.BaseManaGain = 0;
						moveData.critBuff = 00f;
						break;
					case Verb.Firestorm:
						moveData.displayedName = Localization.LocalizeText("Fire Storm");
						moveData.LocalizedDescription = Localization.LocalizeText("Deal [damage] damage to ALL enemies.");
						moveData.type = MoveType.AOE;
						moveData.targets = MoveTargets.Enemy;
						moveData.castAnimation = CastAnimation.Cast;
						moveData.animationPrefab = moveReferences.fireStormAnim;
						moveData.BaseDamage = i.intPrimative;
						// No offset here: intPrimative 24 costs 12, anything under 20 costs 10,
						// and anything from 30 up costs 15.
						moveData.manaCost = Mathf.Clamp(i.intPrimative / 2, 10, 15);
						moveData.BaseHealing = 0;
						moveData.BaseManaGain = 0;
						moveData.critBuff = 00f;
						break;
					case Verb.Heal:
						moveData.displayedName = Localization.LocalizeText("Healing Wave");
						moveData.LocalizedDescription = string.Format(Localization.LocalizeText("Restore [healing] damage to {0}."), isFriendlyTargeted ? Localization.LocalizeText("a friendly target") : Localization.LocalizeText("an enemy"));
						moveData.type = MoveType.SingleTarget;
						moveData.targets = isFriendlyTargeted ? MoveTargets.Friendly : MoveTargets.Enemy;
						moveData.castAnimation = CastAnimation.Cast;
						moveData.animationPrefab = moveReferences.healthGainAnim;
						moveData.BaseDamage = 0;
						moveData.manaCost = 10;
						moveData.BaseHealing = i.intPrimative;
						moveData.BaseManaGain = 0;
						moveData.critBuff = 00f;
						break;
					case Verb.Managain:
						moveData.displayedName = Localization.LocalizeText("Mana Wave");
						moveData.LocalizedDescription = string.Format(Localization.LocalizeText("Restore [managain] mana to {0}."), isFriendlyTargeted ? Localization.LocalizeText("a friendly target") : Localization.LocalizeText("an enemy"));
						moveData.type = MoveType.SingleTarget;
						moveData.targets = isFriendlyTargeted ? MoveTargets.Friendly : MoveTargets.Enemy;
						moveData.castAnimation = CastAnimation.Cast;
						moveData.animationPrefab = moveReferences.manaGainAnim;
						moveData.BaseDamage = 0;
						moveData.manaCost = 0;
						moveData.BaseHealing = 0;
						moveData.BaseManaGain = i.intPrimative;
						moveData.critBuff = 00f;
						break;
					case Verb.CritBoost:
						moveData.displayedName = Localization.LocalizeText("Supercharge");
						moveData.LocalizedDescription = string.Format(Localization.LocalizeText("Blast a friendly target with energy magic to increase their crit chance by {0}!"), TextColorUtil.ColorString(i.intPrimative+"%", TextColorUtil.PURPLE_COLOR));
						moveData.type = MoveType.SingleTarget;
						moveData.targets = MoveTargets.Friendly;
						moveData.castAnimation = CastAnimation.Cast;
						moveData.animationPrefab = moveReferences.critBoostAnim;
						moveData.BaseDamage = 0;
						moveData.manaCost = 0;
						moveData.BaseHealing = 0;
						moveData.BaseManaGain = 0;
						// Base 0.15 plus 0.01 per point, so intPrimative 10 yields 0.25.
						moveData.critBuff = 0.15f + (i.intPrimative*0.01f);
						break;
				}
				return moveData;
			}
			return null;
		}
	}
}
