/*
 * Reports a strike as blocked when the cursor rests on a MoveInteractable, or on an
 * EnemyBattleUnit while the current player unit is still choosing targets; otherwise strikes are
 * allowed.
 */
using FlashbackFighter;
using UnityEngine;

namespace FlashbackSorceress
{
    public class BattlePlayerFighterController : PlayerFighterController
    {
        protected override bool InteractableBlockingStrike()
        {
            if (Cursor.instance.CurrentInteractable != null)
            {
                if (Cursor.instance.CurrentInteractable.GetComponent<MoveInteractable>())
                    return true;

                if (BattleManager.instance.CurrentPlayerUnit != null && BattleManager.instance.CurrentPlayerUnit.ChoosingTargets)
                {
                    if (Cursor.instance.CurrentInteractable.GetComponent<EnemyBattleUnit>())
                        return true;
                }
            }

            return false;
        }
    }
}
