/*
 * Links a battle unit to a fighter controller for real-time fights. Enabling fighting mode pairs
 * this unit with the first opposing unit that has this component and enables that one as well.
 * Each frame, a drop in the controller's normalized health becomes damage on the battle unit, and
 * layer 1 of an optional animator fades toward weight 1 while fighting and toward 0 otherwise.
 */
using FlashbackFighter;
using System;
using UnityEngine;

namespace FlashbackSorceress
{
    [RequireComponent(typeof(BattleUnit))]
    public class BattleUnitFighter : MonoBehaviour
    {
        [Header("References")]
        public FighterController fighterController;

        [Header("Stats")]
        public int damageTaken = 10;

        [SerializeField]
        private Animator layeredAnimator;

        bool fightingMode;

        public bool FightingMode { get { return fightingMode; } }

        float oldFighterHealth;

        float layerWeight;
        float lastSwitchTime;

        public void SetFightingModeEnabled(bool modeEnabled)
        {
            // Set controller
            fighterController.enabled = modeEnabled;
            fighterController.GetComponent<LerpPosition>().enabled = modeEnabled;
            GetComponent<BattleUnit>().noDamageSplash = modeEnabled;

            if (!fightingMode && modeEnabled)
            {
                lastSwitchTime = Time.timeSinceLevelLoad;
                // The flag is set before the opponent is enabled, so when the opponent's call
                // turns back to this unit the guard above is false and the mutual calls end after
                // one round.
                fightingMode = true;

                // Make sure the position is right
                fighterController.ResetPosition();

                // Look for an opponent to lock into a fight with
                BattleUnitFighter opponent = FindOpponent();
                fighterController.SetOpponent(opponent.fighterController);

                // Make the opponent fight too
                opponent.SetFightingModeEnabled(true);
            }
            else if (fightingMode && !modeEnabled)
            {
                lastSwitchTime = Time.timeSinceLevelLoad;
                fightingMode = false;
            }
        }

        private BattleUnitFighter FindOpponent()
        {
            BattleUnit opponent;

            if (GetComponent<BattleUnit>().IsFriendly)
            {
                // We want the first enemy that can fight
                opponent = BattleManager.instance.EnemyUnits.Find(x => x.GetComponent<BattleUnitFighter>() != null);
            }
            else
            {
                // We want the first player that can fight
                opponent = BattleManager.instance.PlayerUnits.Find(x => x.GetComponent<BattleUnitFighter>() != null);
            }

            return opponent.GetComponent<BattleUnitFighter>();
        }

        void OnHitTaken()
        {
            if (!fighterController.isPlayer)
            {
                AudioController.Instance.PlaySoundAtLimitedFrequency("hit", 0.1f);
            }

            int comboBonus = !fighterController.isPlayer ? ComboTextUI.instance.combo : 0;
            // Integer Random.Range excludes its upper bound. With damageTaken 10 and a combo of 3
            // on a non-player fighter, the damage is 11 to 15.
            int damage = UnityEngine.Random.Range(damageTaken - 2, damageTaken + 3) + comboBonus;
            BattleUnit unit = GetComponent<BattleUnit>();
            // A friendly unit that would drop to zero or less skips TakeHit and goes to the revive
            // sequence instead, e.g. 9 health against 10 damage.
            if (unit.IsFriendly && (unit.info.currentHealth - damage) <= 0)
            {
                OnPlayerDie();
            }
            else
            {
                // Take the hit without playing the hit animation
                unit.DoNotPlayHitAnimation = true;
                unit.TakeHit(damage, false);
                unit.DoNotPlayHitAnimation = false;
            }
        }

        void OnPlayerDie()
        {
            // The revive coroutine runs on this component, so deactivating this object would stop
            // it.
            BattleCameraController.instance.ShakeCamera(0.075f, 0.025f, float.MaxValue, 0.15f);
            BattleCameraController.instance.Effects.TimeSlow(0.3f, 0.5f);

            // Shut off the fighter
            fighterController.enabled = false;

            // Do special sequence
            StartCoroutine(BattleManager.instance.GetComponent<IrvingBattleSequencer>().ReviveSequence());
        }

        /// <summary>
        /// Returns early while paused, which freezes both hit detection and the fade. The lerp
        /// fraction is the seconds since the last switch, clamped by Mathf.Lerp to 1, so the weight
        /// closes in faster each frame and equals the target from one second after a switch.
        /// </summary>
        void Update()
        {
            // Check paused
            if (InGameOptions.Paused)
                return;

            if (fightingMode)
            {
                float health = fighterController.NormalizedHealth;
                // Hits are detected only as a drop since the previous frame, so several hits in
                // one frame count as one.
                if (health < oldFighterHealth)
                {
                    OnHitTaken();
                }
                oldFighterHealth = health;
            }

            // Check if we need to tell the layered animator
            if (layeredAnimator != null)
            {
                // fighting = 1 weight, not fighting = 0 weight
                float targetWeight = fightingMode ? 1f : 0f;

                // Interpolate to the weight
                layerWeight = Mathf.Lerp(layerWeight, targetWeight, Time.timeSinceLevelLoad - lastSwitchTime);

                // Set the layer weight
                layeredAnimator.SetLayerWeight(1, layerWeight);
            }
        }
    }
}
