/*
 * Base class of battle hooks whose defaults do nothing. The event methods are empty, GetUnitMoves
 * returns the unit's own moves, and both coroutines end on their first step. Subclasses override
 * only the hooks they need, and PlayerBattleUnit fetches one from the battle manager to choose its
 * moves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
    public class SpecialBattleSequencer : MonoBehaviour
    {
        public virtual void OnIntroDialogue() { }

        public virtual void OnTurnStart(BattleUnit unit) { }

        public virtual void OnMoveSelected(BattleUnit unit) { }

        public virtual void OnTargetSelected(BattleUnit unit) { }

        public virtual void OnUnitDead(BattleUnit unit) { }

        public virtual void OnLoseEncounter() { }

        public virtual void OnWinEncounter() { }

        public virtual List<BattleMoveData> GetUnitMoves(BattleUnit unit)
        {
            return unit.info.Moves;
        }

        public virtual IEnumerator PreTurnSequence(BattleUnit unit)
        {
            yield break;
        }

        public virtual IEnumerator EndBattleSequence()
        {
            yield break;
        }
    }
}
