/*
 * Scripts the shotgun and closet-massacre beats of this flashback scene as public coroutines that
 * run on top of the base sequencer. Start finds the ally named "MojiSon", and every coroutine then
 * works through that cached ally. ShotgunEvent has the ally carry the shotgun to a drop point and
 * throw it, then starts a watcher that switches the music once the player equips it.
 * ClosetMassacre plays timed dialogue until every cowering enemy is dead or destroyed. It then
 * records the "CompoundCleared" flag, saves, and enables the teleport trigger.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackSpacemarine
{
    public class Scene2Sequence : SpacemarineSequencer
    {
        
        [Header("Scene 2")]
        [SerializeField] Transform dropGunPosition;
        [SerializeField] Weapon shotgun;

        [SerializeField] EnemyAI fleeingTrooper;
        [SerializeField] Transform fleePosition;

        [SerializeField] Transform mojiKillPosition;
        [SerializeField] List<EnemyAI> coweringEnemies = new List<EnemyAI>();
        [SerializeField] GameObject teleportTrigger;

        /// <summary>
        /// Set in Start from the squad lookup and used by the coroutines without a null check, so
        /// Start must run first and the lookup must find the ally.
        /// </summary>
        AllyAI moji;

        protected override void Start()
        {
            base.Start();
            moji = GetSquadmember("MojiSon");

            // Resumes the shotgun loop only when saved progress lies between these two sequences:
            // the shotgun has been handed over but the massacre is not done.
            if (SequenceIsCompleted("GiveShotgun") && !SequenceIsCompleted("ClosetMassacre"))
            {
                AudioController.Instance.CrossFadeLoopIfNotPlaying("spacemarine shotgun_1", 1f, 0.5f, 1f);
            }
        }

        public IEnumerator ShotgunEvent()
        {
            yield return new WaitForEndOfFrame();
            
            // The ally holsters its own gun and takes the shotgun, so it walks to the drop point
            // carrying the shotgun; after the throw, UnHolsterWeapon gives it back its gun.
            moji.Humanoid.HolsterWeapon();
            moji.Humanoid.PickupWeapon(shotgun);
            yield return StartCoroutine(MoveSquadmemberTo(moji, dropGunPosition.position));
            moji.ForceLookTarget(Vector2.left * 100f);
            yield return new WaitForSeconds(.5f);
            // The shotgun object is activated only just before the throw.
            shotgun.gameObject.SetActive(true);
            moji.Humanoid.ThrowWeapon();
            moji.Humanoid.UnHolsterWeapon();
            shotgun.SetPickupHintShown(true);

            // Not yielded, so ShotgunEvent ends right after the throw while the watcher keeps
            // polling on its own.
            StartCoroutine(WaitForShotgunPickup());
        }

        IEnumerator WaitForShotgunPickup()
        {
            yield return new WaitUntil(() => {
                // Matches a case-insensitive substring of the weapon's object name, so a name such
                // as "Shotgun(Clone)" counts.
                return Player.instance != null 
                && Player.instance.Humanoid.EquippedWeapon != null 
                && Player.instance.Humanoid.EquippedWeapon.name.ToLower().Contains("shotgun");
            });
            AudioController.Instance.SetLoop("spacemarine shotgun_1");
        }

        public IEnumerator ShotgunDialogueEvent()
        {
            yield return new WaitForSeconds(1f);
            dialogueHandler.RunEventById("FlashbackMojiShotgun", TransmissionPositions.Bottom);
            // Every frame while the dialogue runs, the ally faces the player unless it has an
            // enemy target, so it turns back to the player once the target is gone.
            while(dialogueHandler.interactionOccurring)
            {
                if(moji.TargetEnemy == null)
                {
                    moji.ForceLookTarget(Player.instance.transform.position);
                }
                yield return new WaitForEndOfFrame();
            }
            moji.ClearLookTarget();
        }

        public IEnumerator TrooperFleeEvent()
        {
            if (fleeingTrooper != null && !fleeingTrooper.IsDead)
            {
                AudioController.Instance.PlaySound("danny_voice");
                fleeingTrooper.MoveToPoint(fleePosition.position, true);
            }
            yield break;
        }

        public IEnumerator ClosetMassacre()
        {
            yield return new WaitForSeconds(0.25f);
            yield return new WaitUntil(() => {
                return !dialogueHandler.interactionOccurring;
            });
            dialogueHandler.RunEventById("FlashbackClosetMassacre1", TransmissionPositions.Top);
            AudioController.Instance.FadeOutLoop(0.4f);
            yield return new WaitForSeconds(1f);
            // These locals hold the beat schedule: timer drives the two later dialogues,
            // eventIndex lets each beat fire once and in order, and endEvent stops the loop.
            float timer = 0f;
            int eventIndex = 0;
            bool endEvent = false;
            while(!endEvent)
            {
                // The timer grows only on loop frames; time spent inside the beat blocks' waits is
                // not added. So the second beat comes about 7 loop seconds after the first (from
                // just over 8 to just over 15).
                timer += Time.deltaTime;
                if(timer > 8f && eventIndex == 0)
                {
                    yield return new WaitUntil(() => {
                        return !dialogueHandler.interactionOccurring;
                    });
                    yield return new WaitForSeconds(.75f);
                    dialogueHandler.RunEventById("FlashbackClosetMassacre2", TransmissionPositions.Bottom);
                    ++eventIndex;
                }

                if(timer > 15f && eventIndex == 1)
                {
                    // The ally starts moving to its kill position before the dialogue wait, so it
                    // walks while any earlier line finishes.
                    moji.MoveToPoint(mojiKillPosition.position, false);
                    yield return new WaitUntil(() => {
                        return !dialogueHandler.interactionOccurring;
                    });
                    dialogueHandler.RunEventById("FlashbackClosetMassacre3", TransmissionPositions.Bottom);
                    ++eventIndex;
                }

                // Null entries count as gone. With an empty list, the loop ends on its first frame
                // and both timed beats are skipped.
                EnemyAI survivingEnemy = coweringEnemies.Find(x => 
                    x != null && !x.IsDead
                );

                if(survivingEnemy == null)
                {
                    endEvent = true;
                }

                yield return new WaitForEndOfFrame();
            }

            // The flag and save happen as soon as the last enemy falls, before the closing
            // dialogue.
            GameData.SpacemarineData.AddFlag("CompoundCleared");
            Save();

            yield return new WaitUntil(() => {
                return !dialogueHandler.interactionOccurring;   
            });
            yield return new WaitForSeconds(1f);
            dialogueHandler.RunEventById("FlashbackClosetMassacreFinal", TransmissionPositions.Top);
            yield return new WaitForSeconds(1f);
            moji.MoveToPoint(dropGunPosition.position, false);
            // The teleport trigger is enabled only after the final dialogue has started and the
            // ally has been sent back.
            teleportTrigger.SetActive(true);
        }

        /// <summary>
        /// Only sends the ally back to the drop point and finishes at once.
        /// </summary>
        public IEnumerator EndScene()
        {
            moji.MoveToPoint(dropGunPosition.position, false);
            yield break;
        }
    }
}
