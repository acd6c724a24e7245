/*
 * Runs the opening standoff and the first gas room of scene 4. On Start, the squad UI is hidden
 * for a fresh run, or the alarms, music and UI are restored if "Showdown" is already completed.
 * IntroShowdown makes allies and the initial enemies hold fire while a dialogue plays. It releases
 * them when the player presses Confirm, the dialogue ends, or the player walks above a height
 * limit. It then waits for all initial enemies to die before turning on the alarms and the squad
 * UI. FirstGas turns every ally toward a gas target and then upward.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class Scene4Sequence : SpacemarineSequencer
    {
        [Header("Scene 4")]
        [SerializeField] List<EnemyAI> initialEnemies;
        [SerializeField] Transform gasLookTarget;

        /// <summary>
        /// Compared with the player's y; y = -80 is above -83, which counts as walking too close.
        /// </summary>
        const float SHOWDOWN_TOO_CLOSE_THRESHOLD = -83f;

        protected override void Start()
        {
            base.Start();
            ConfigureScene();
        }

        void ConfigureScene()
        {
            // Find returns null when no completed sequence has the id "Showdown", meaning the
            // scene starts fresh.
            if(GetCompletedSequences().Find(x => x.id == "Showdown") == null)
            {
                // Starting the scene from the beginning
                SquadmemberUI.instance.gameObject.SetActive(false);
            }
            else
            {
                SquadmemberUI.instance.gameObject.SetActive(true);
                Level4Environment.instance.SetAlarmsOn(true);
                AudioController.Instance.FadeLoopIfNotPlaying("spacemarine_alarm", 1f);
            }
        }

        public IEnumerator IntroShowdown()
        {
            SetAlliesHoldingFire(true);
            SetEnemiesHoldingFire(true);

            // The player's weapon stays idle for the first 2.5 seconds of the standoff (1.5 s + 1
            // s).
            Player.instance.Humanoid.weaponIdle = true;

            yield return new WaitForSeconds(1.5f);
            SpacemarineDialogueHandler.Instance.RunEventById("FlashbackScene4Showdown", TransmissionPositions.Bottom);
            
            yield return new WaitForSeconds(1f);

            Player.instance.Humanoid.weaponIdle = false;
            
            // Exits on whichever comes first: Confirm held, dialogue finished, or the player above
            // the threshold.
            yield return new WaitUntil(() => Input.GetButton("Confirm") || !DialogueHandler.instance.interactionOccurring || Player.instance.transform.position.y > SHOWDOWN_TOO_CLOSE_THRESHOLD);
            
            // Cuts the dialogue short when the exit came from Confirm or from walking too close.
            if (DialogueHandler.instance.interactionOccurring) DialogueHandler.instance.Interrupt();
            
            // Too close: enemies are released 0.25 s before allies, so they fire first. Otherwise
            // allies are released first and enemies follow 0.25 s later.
            if (Player.instance.transform.position.y > SHOWDOWN_TOO_CLOSE_THRESHOLD)
            {
                SetEnemiesHoldingFire(false);
                yield return new WaitForSeconds(.25f);
            }
            SetAlliesHoldingFire(false);

            yield return new WaitForSeconds(0.25f);
            // Runs on both paths; on the too-close path, enemies are already released.
            SetEnemiesHoldingFire(false);
            yield return new WaitUntil(() => {
                return InitialEnemiesDead();
            });
            yield return new WaitForSeconds(1f);    
            AudioController.Instance.SetLoop("spacemarine_alarm");
            Level4Environment.instance.SetAlarmsOn(true);

            SquadmemberUI.instance.gameObject.SetActive(true);
            SquadmemberUI.instance.SetSimpleMode(false);
            
            yield return new WaitForSeconds(1f);
        }

        public IEnumerator FirstGas()
        {
            foreach (AllyAI ally in SquadManager.instance.Allies)
            {
                ally.ForceLookTarget(gasLookTarget.position);
            }

            yield return new WaitForSeconds(1f);            
            SpacemarineDialogueHandler.Instance.RunEventById("FlashbackGasRoom1", TransmissionPositions.Top);
            
            yield return new WaitForSeconds(0.5f);
            foreach (AllyAI ally in SquadManager.instance.Allies)
            {
                // Points each ally at a spot 1000 units straight above itself.
                ally.ForceLookTarget(ally.transform.position + Vector3.up * 1000f);
            }
        }

        /// <summary>
        /// Null entries count as dead, and an empty list returns true.
        /// </summary>
        bool InitialEnemiesDead()
        {
            bool dead = true;
            foreach(EnemyAI enemy in initialEnemies)
            {
                if(enemy != null && !enemy.IsDead)
                {
                    dead = false;
                }
            }

            return dead;
        }

        void SetAlliesHoldingFire(bool hold)
        {
            foreach(AllyAI ally in SquadManager.instance.Allies)
            {
                ally.HoldFire(hold);  
                if(hold)
                {
                    // Needs a non-null first enemy, since every ally is aimed at it while holding
                    // fire.
                    ally.ForceLookTarget(initialEnemies[0].transform.position);
                }
                else
                {
                    ally.ClearLookTarget();
                }
            }
        }

        void SetEnemiesHoldingFire(bool hold)
        {
            foreach(EnemyAI enemy in initialEnemies)
            {
                // Dead or destroyed enemies are skipped, so only live ones get the order.
                if(enemy != null && !enemy.IsDead)
                {
                    enemy.HoldFire(hold);
                }
            }
        }
    }
}
