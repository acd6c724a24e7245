/*
 * A shot drops this character's blocker and makes it no longer shootable or audible. If the
 * SurvivorRange upgrade is owned, the shot does not kill: OnShoot returns false and a coroutine
 * runs two dialogue events. Between them the glasses move from the survivor to the character, the
 * glasses upgrade is removed and the ShrewdGlasses side quest is set to 5; an achievement unlocks
 * at the end. Without that upgrade the character dies, the survivor turns bloody and possessed,
 * and the music loop changes. An animation event later calls OnDeathKeyframe to hide the
 * character.
 */
using FlashbackPlatformer;
using System.Collections;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class MrSquarrelShootable : SWKModShootable
    {
        [SerializeField] private DialogueSpeaker speaker;
        [SerializeField] private Animator anim;
        [SerializeField] private GameObject injuryPrefab;
        [SerializeField] private GameObject face;
        [SerializeField] private GameObject blocker;
        [SerializeField] private GameObject survivorGlasses;
        [SerializeField] private GameObject squarrelGlasses;
        // Dialogue stuff
        [SerializeField] private DialogueSpeaker survivorSpeaker;
        [SerializeField] private CharacterFace survivorFace;
        [SerializeField] private GameObject survivorBloodSplatter;
        [SerializeField] private UpgradeData glassesUpgrade;

        private void Start()
        {
            // The face is set to Possessed a hundredth of a second after Start through
            // CustomCoroutine, not inside Start itself.
            CustomCoroutine.WaitThenExecute(0.01f, delegate { speaker.GetComponentInChildren<CharacterFace>().SetEmotion(CharacterFace.Emotion.Possessed); });
        }

        public override bool OnShoot()
        {
            // These three steps run on both branches, so the character can't be shot a second time
            // and the blocker is gone whether it dies or not.
            GetComponent<Collider2D>().enabled = false;
            GetComponentInChildren<AudioSource>().enabled = false;
            blocker.SetActive(false);
            if (GameData.SurvivorData.HasUpgradeOfType(UpgradeType.SurvivorRange)) // The shotgun upgrade negates this
            {
                AudioController.Instance.PlaySound("Gun_Click");
                anim.SetTrigger("wakeup");
                StartCoroutine(DialogueSequence());
                // False tells SWKModReticle.FireWeaponAt that no shot went off, so the player does
                // not turn, recoil or show muzzle flares.
                return false;
            }
            else
            {
                Die();
            }
            return true;
        }

        IEnumerator DialogueSequence()
        {
            // Player movement stays locked until the second dialogue event has ended.
            PlatformerController.instance.movementLocked = true;
            PlatformerController.instance.SetFacing(Facing.Right);
            AudioController.Instance.SetLoopVolume(0.4f, false);
            DialogueHandler.instance.RunEventById("FlashbackSWKModSquarrel", new DialogueSpeaker[] { survivorSpeaker, speaker }); // Monologue
            // Each WaitUntil holds the coroutine until the dialogue event started just above has
            // finished.
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
            yield return new WaitForSeconds(0.5f);
            survivorGlasses.SetActive(false);
            squarrelGlasses.SetActive(true);
            AudioController.Instance.PlaySound("Wallhit_Mirror 2");
            // This removes glassesUpgrade, which is a different upgrade from the SurvivorRange one
            // checked in OnShoot.
            GameData.SurvivorData.LoseUpgrade(glassesUpgrade);
            GameData.GetSideQuestState("ShrewdGlasses").intVal = 5;
            yield return new WaitForSeconds(1);
            DialogueHandler.instance.RunEventById("FlashbackSWKModSquarrel2", new DialogueSpeaker[] { survivorSpeaker, speaker }); // Squarrel returns the equipment
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
            anim.SetTrigger("hide");
            // Restores the loop volume that was lowered to 0.4 at the start.
            AudioController.Instance.SetLoopVolume(1, false);
            PlatformerController.instance.movementLocked = false;
            AchievementManager.Unlock(Achievement.ACH_SIDEQUEST_SQUARREL);
        }

        private void Die()
        {
            anim.SetTrigger("die");
            SpawnInjury();
            survivorBloodSplatter.SetActive(true);
            survivorFace.SetEmotion(CharacterFace.Emotion.Possessed);
            AudioController.Instance.SetLoop("broken_hum");
        }

        private void SpawnInjury()
        {
            GameObject injury = Instantiate(injuryPrefab);
            injury.transform.position = Cursor.instance.transform.position;
            // The position is set before parenting, so the mark keeps its world spot. A mark above
            // the face's y is parented to the face, and any other mark to the body, so it moves
            // with the part it landed on.
            if (injury.transform.position.y > face.transform.position.y)
                injury.transform.SetParent(face.transform);
            else
                injury.transform.SetParent(transform);
        }

        // Called from Anim Events
        public void OnDeathKeyframe()
        {
            // Hides the character and switches the loop to wasteland, replacing the broken_hum
            // loop set in Die.
            gameObject.SetActive(false);
            AudioController.Instance.SetLoop("wasteland");
        }
    }
}
