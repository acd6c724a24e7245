/*
 * An Irving enemy unit that never dies and makes no turn-based move while in fight mode. Whenever
 * doManaGlitch is set, it casts the stored third move, aimed at player unit 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackSorceress
{
    public class IrvingBattleUnit : EnemyBattleUnit
    {
        [SerializeField] private GameObject glitchPrefab;
        [HideInInspector] public bool doManaGlitch;
        private BattleMoveData manaGlitch;

        protected override void Start()
        {
            base.Start();
            // Moves must hold at least three entries.
            manaGlitch = info.Moves[2];
        }

        public override bool CanDie()
        {
            return false;
        }

        protected override IEnumerator WaitForMove()
        {
            // In fight mode no move is chosen, and moveHasHit is set as if a move had landed.
            if (GetComponent<BattleUnitFighter>().FightingMode)
            {
                moveHasHit = true;
                yield break;
            }

            yield return StartCoroutine(base.WaitForMove());
        }

        protected override void HitEffect(int damage, bool crit)
        {
            base.HitEffect(damage, crit);

            AIBattleIrving ai = GetComponent<AIBattleIrving>();
            if (ai != null)
            {
                ai.InterruptPhase3Striking();
            }
        }

        protected override BattleMoveData ChooseMove()
        {
            if (doManaGlitch)
            {
                return manaGlitch;
            }
            else
                return info.Moves[Random.Range(0, info.Moves.Count-1)];
        }

        protected override BattleUnit ChooseSingleTarget()
        {
            if (currentMove == manaGlitch)
                return BattleManager.instance.PlayerUnits[0];

            return base.ChooseSingleTarget();
        }

        private void OnManaGlitchKeyframe()
        {
            AudioController.Instance.PlaySound("glitch");
            // Shows the glitch effect at the first target for half a second, then locks that
            // target's mana through a zero-damage hit and marks the move as landed.
            GameObject glitch = Instantiate(glitchPrefab);
            glitch.transform.position = currentTargets[0].transform.position;
            Destroy(glitch, 0.5f);
            DisableTargetMana(currentTargets[0]);
            
            moveHasHit = true;
        }
        private void DisableTargetMana(BattleUnit target)
        {
            target.info.manaDisabled = true;
            target.TakeHit(0, false);
        }
    }
}
