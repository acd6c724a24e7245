/*
 * Runs one computer-controlled battle turn. WaitForMove pauses, asks ChooseMove for a move, picks
 * targets by move type (ChooseSingleTarget for single-target moves, all player units for AOE),
 * starts the move animation and waits while it casts, then waits for the unit's speech and a short
 * delay. Both choice methods are virtual, so a subclass can replace the AI and keep this turn
 * flow. ChooseSingleTarget reads currentMove, so ChooseMove's result has to be stored before it is
 * called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackSorceress
{
    public class EnemyBattleUnit : BattleUnit
    {
        protected override IEnumerator WaitForMove()
        {
            yield return new WaitForSeconds(0.75f);

            // With no moves, or when ChooseMove returns null, no move animation runs, so
            // moveHasHit is set directly. OnManaGlitchKeyframe in IrvingBattleUnit sets the same
            // flag when its move lands.
            if (info.Moves.Count > 0)
            {

                currentMove = ChooseMove();
                if (currentMove != null)
                {
                    //Choosing targets
                    switch (currentMove.type)
                    {
                        // Any other move type leaves currentTargets as it was from the previous
                        // turn.
                        case MoveType.SingleTarget: currentTargets = new List<BattleUnit>() { ChooseSingleTarget() }; break;
                        case MoveType.AOE: currentTargets = BattleManager.instance.PlayerUnits; break;
                    }

                    //Play animation and wait for keyframe
                    BattleMoveAnimation moveAnim = UseMove(currentMove);
                    // A null animation skips the wait. Otherwise the loop polls once per frame
                    // until casting goes false.
                    while (moveAnim != null && moveAnim.casting)
                        yield return new WaitForEndOfFrame();
                }
                else
                {
                    moveHasHit = true;
                }
            }
            else
            {
                moveHasHit = true;
            }

            //Wait until we're not speaking anymore
            DialogueSpeaker speaker = GetComponent<DialogueSpeaker>();
            // If the unit has no DialogueSpeaker, there is no wait.
            while (speaker != null && speaker.isSpeaking)
                yield return new WaitForEndOfFrame();
            
            //Post Move Delay
            yield return new WaitForSeconds(0.25f);
        }

        //AI Move Selection
        protected virtual BattleMoveData ChooseMove()
        {
            // A single move is returned without checking its mana cost.
            if (info.Moves.Count == 1)
                return info.Moves[0];

            // Picks the costliest move that current mana can pay for. Because the test is >=, a
            // tie goes to the later move in the list. Example: moves costing 0, 5, 5 and 9 with 6
            // mana give the second 5-cost move. If no move is affordable, the result is null.
            BattleMoveData expensiveMove = null;
            foreach (BattleMoveData move in info.Moves)
            { 
                //Is it APPROPRIATE?
                if (move.manaCost <= info.currentMana)
                {
                    //Is it the most EXPENSIVE?
                    if (move.manaCost >= (expensiveMove == null ? 0 : expensiveMove.manaCost))
                    {
                        expensiveMove = move;
                    }
                }
            }

            return expensiveMove; ;
        }

        protected virtual BattleUnit ChooseSingleTarget()
        {
            // Only the first two units on a side are ever compared.
            switch (currentMove.targets)
            {
                case MoveTargets.Enemy:
                    if (BattleManager.instance.PlayerUnits.Count > 1)
                    {
                        //Usually target the healthier unit, sometimes the weaker one.
                        float health1 = BattleManager.instance.PlayerUnits[0].info.NormalizedHealth;
                        float health2 = BattleManager.instance.PlayerUnits[1].info.NormalizedHealth;
                        BattleUnit target = (health1 < health2 ? BattleManager.instance.PlayerUnits[0] : BattleManager.instance.PlayerUnits[1]);
                        BattleUnit backup = (health1 < health2 ? BattleManager.instance.PlayerUnits[1] : BattleManager.instance.PlayerUnits[0]);
                        // target is the less healthy unit and backup the healthier. Random.value
                        // below 0.75 returns backup, so the healthier unit is chosen about three
                        // times in four. Example: healths 0.3 and 0.9 pick unit 1 with 75% odds.
                        // On equal health, backup is unit 0.
                        return (Random.value < 0.75f ? backup : target);
                    }
                    else if (BattleManager.instance.PlayerUnits.Count > 0)
                        return BattleManager.instance.PlayerUnits[0];

                    return null;
                case MoveTargets.Friendly:
                    if (BattleManager.instance.EnemyUnits.Count > 1)
                    {
                        //Target the unit with the lowest health.
                        float health1 = BattleManager.instance.EnemyUnits[0].info.NormalizedHealth;
                        float health2 = BattleManager.instance.EnemyUnits[1].info.NormalizedHealth;
                        BattleUnit target = (health1 < health2 ? BattleManager.instance.EnemyUnits[0] : BattleManager.instance.EnemyUnits[1]);
                        return target;
                    }
                    else if (BattleManager.instance.EnemyUnits.Count > 0)
                        return BattleManager.instance.EnemyUnits[0];

                    return null;
                case MoveTargets.All:
                    // All-target moves return the unit itself.
                    return this;
            }
            return null;
        }

        private void FadeOut()
        {
            StartCoroutine(FadeOutColor());
        }

        private IEnumerator FadeOutColor()
        {
            GetComponentInChildren<AnimatedHit>().SetColor(TextColorUtil.RED_COLOR, true);

            //then change color
            Color col = TextColorUtil.RED_COLOR;
            while (col.a > 0)
            {
                // Alpha drops by 5 per second, so a fully opaque start fades in about 0.2 seconds.
                // The last colour applied has an alpha of zero or less.
                col.a -= (Time.deltaTime * 5);

                GetComponentInChildren<MaterialSwapper>().SwapColor(col, new List<string>(), false);
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
