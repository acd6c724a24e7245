/*
 * Drives the sniper scene, in which the player must unlock door locks and the ally named "Janitor"
 * hacks a generator. Start caches the ally and a snapshot of every DoorLock in the scene.
 * LateUpdate then hides the tutorial trigger once no lock remains locked, and starts the
 * background music after the first enemy dies. SniperTutorial repeats its tutorial dialogue at
 * growing intervals until any lock is unlocked. GeneratorSequence has the ally throw its device
 * and waits for the generator's hack. It then sets the "GeneratorDown" flag, saves, and enables
 * the teleport trigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class Scene3Sequence : SpacemarineSequencer
    {
        [Header("Scene 3")]
        [SerializeField] Weapon hackDevice;
        [SerializeField] GameObject tutorialTrigger;
        [SerializeField] GameObject teleportTrigger;
        [SerializeField] EnemyAI firstEnemyKill;

        /// <summary>
        /// Once set, the music is not cross-faded again; nothing resets it.
        /// </summary>
        private bool bgmStarted;

        /// <summary>
        /// Taken once in Start, so locks created later are not tracked.
        /// </summary>
        List<DoorLock> doorLocks;

        AllyAI janitor;
        protected override void Start()
        {
            base.Start();
            janitor = GetSquadmember("Janitor");
            doorLocks = new List<DoorLock>(FindObjectsOfType<DoorLock>());
            CheckToStartBGM();
        }

        void CheckToStartBGM()
        {
            // After "GeneratorReached" is completed, the sniper music never starts in this scene.
            if(SequenceIsCompleted("GeneratorReached"))
            {
                return;
            }

            if(!bgmStarted)
            {
                // A null reference counts as killed, so the music also starts when the enemy
                // object no longer exists.
                if(firstEnemyKill == null || firstEnemyKill.IsDead)
                {
                    AudioController.Instance.CrossFadeLoopIfNotPlaying("spacemarine sniper_1", 1f, float.MaxValue, 1f);
                    bgmStarted = true;
                }
            }
        }

        void LateUpdate()
        {
            if(InGameOptions.Paused)
            {
                return;
            }

            // Checked only while the trigger is active. With an empty lock list, Find returns null
            // and the trigger is hidden on the first unpaused frame.
            if(tutorialTrigger.activeInHierarchy)
            {
                if(doorLocks.Find(x => x.Locked) == null)
                {
                    tutorialTrigger.SetActive(false);
                }
            }

            // Runs on every unpaused frame, so the music starts on the first frame the enemy is
            // seen dead.
            CheckToStartBGM();
        }

        /// <summary>
        /// True while every tracked lock is still locked, and also true for an empty list.
        /// </summary>
        bool NoLocksUnlocked()
        {
            return doorLocks.Find(x => !x.Locked) == null;
        }

        public IEnumerator DoorLocked()
        {
            // The locked-door line plays only if the player has not yet unlocked any lock.
            if(NoLocksUnlocked())
            {
                SpacemarineDialogueHandler.Instance.RunEventById("FlashbackSniper2", TransmissionPositions.Bottom);
                yield return new WaitUntil(() => {
                    return !SpacemarineDialogueHandler.Instance.interactionOccurring;
                });
            }
        }

        public IEnumerator SniperTutorial()
        {
            yield return new WaitUntil(() => {
                // Polls until the player holds a SniperRifleWeapon; Player.instance must exist
                // while this runs.
                return Player.instance.Humanoid.EquippedWeapon != null 
                && Player.instance.Humanoid.EquippedWeapon is SniperRifleWeapon;
            });

            if(NoLocksUnlocked())
            {
                yield return new WaitForSeconds(1f);
                SpacemarineDialogueHandler.Instance.RunEventById("FlashbackSniperTutorial", TransmissionPositions.Top);
                // Repeat schedule: the hint replays when dialogue is idle and the timer passes 10
                // s, then 13 s, then 16 s. Each interval is measured from the previous replay and
                // includes time spent in dialogue.
                float hintTime = 10f;
                float hintTimeAdd = 3f;

                float tutTimer = 0f;

                // The tutorial stops as soon as any single lock is unlocked.
                while(NoLocksUnlocked())
                {
                    tutTimer += Time.deltaTime;
                    if(!SpacemarineDialogueHandler.Instance.interactionOccurring && tutTimer > hintTime)
                    {
                        tutTimer = 0f;
                        hintTime += hintTimeAdd;
                        SpacemarineDialogueHandler.Instance.RunEventById("FlashbackSniperTutorial", TransmissionPositions.Top);
                    }

                    yield return new WaitForEndOfFrame();
                }
            }
        }

        public IEnumerator GeneratorSequence()
        {   
            SpacemarineDialogueHandler.Instance.RunEventById("FlashbackSniperGenerator1", TransmissionPositions.Bottom);
            yield return new WaitForSeconds(.5f);
            yield return new WaitUntil(() => {
                // DestinationReached is not set by this coroutine, so the wait depends on the ally
                // already having a move target.
                return janitor.DestinationReached;
            });  

            yield return new WaitUntil(() => {
                return !SpacemarineDialogueHandler.Instance.interactionOccurring;
            });

            yield return new WaitForSeconds(0.5f);
            
            // Takes the first Generator found; one must exist, or the next line dereferences null.
            Generator generator = FindObjectOfType<Generator>();
            janitor.ForceLookTarget(generator.transform.position);
            SpacemarineDialogueHandler.Instance.RunEventById("FlashbackSniperGenerator2", TransmissionPositions.Bottom);

            yield return new WaitUntil(() => {
                return !SpacemarineDialogueHandler.Instance.interactionOccurring;
            });
            janitor.Humanoid.ThrowWeapon();
            janitor.Humanoid.UnHolsterWeapon();

            // The optional device object is hidden right after the ally's throw.
            if(hackDevice != null)
            {
                hackDevice.gameObject.SetActive(false);
            }

            // The flag and save wait until the generator's own hack coroutine has finished.
            yield return StartCoroutine(generator.HackSequence());

            AudioController.Instance.SetLoop("Cellar_Ambience");

            GameData.SpacemarineData.AddFlag("GeneratorDown");
            Save();
            yield return new WaitForSeconds(1.5f);

            janitor.ClearLookTarget();

            yield return new WaitForSeconds(1f);

            // The teleport trigger appears together with the last generator line.
            teleportTrigger.SetActive(true);
            SpacemarineDialogueHandler.Instance.RunEventById("FlashbackSniperGenerator3", TransmissionPositions.Bottom);
        }


    }
}
