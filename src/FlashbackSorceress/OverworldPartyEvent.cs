/*
 * Runs a scripted scene in which a spacemarine prefab appears at the player, steps out, holds a
 * dialogue event with the player and any extra speakers, then walks back and is destroyed. The
 * scene starts when the player enters this trigger or when TriggerEvent is called, for example by
 * OverworldNPCInteractable. For its length, DoEvent locks and dismounts the player and can pause
 * the music; PreDialogue and PostDialogue are hooks for subclasses. When it finishes, it
 * re-enables the player, marks an OverworldSavedObject disabled if one exists, restores the music
 * and sets the progress flag once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace FlashbackSorceress
{
    public class OverworldPartyEvent : MonoBehaviour
    {
        [SerializeField] bool triggeredByCollision = true;
        [SerializeField] bool pauseAudio;
        [SerializeField] string eventId;
        /// <summary>
        /// The direction the spacemarine walks away from the player before talking; it returns
        /// along the reverse direction afterwards.
        /// </summary>
        [SerializeField] Vector2 moveOutDirection;
        [SerializeField] Vector2 playerLookDir = Vector2.right;
        [SerializeField] bool indoors;
        [SerializeField] protected List<DialogueSpeaker> additionalSpeakers = new List<DialogueSpeaker>();

        [Header("Progress Flag On Complete")]
        [SerializeField] string progressFlag;

        /// <summary>
        /// Set for the whole run; TriggerEvent checks it so overlapping triggers can't start a
        /// second copy.
        /// </summary>
        [HideInInspector] public bool eventOccurring;

        void OnTriggerEnter2D(Collider2D other) 
        {
            if (triggeredByCollision &&
                other.GetComponent<OverworldPlayerController>())
            {
                TriggerEvent();
            }
        }

        public void TriggerEvent()
        {
            if (!eventOccurring)
            {
                StartCoroutine(DoEvent(eventId));
            }
        }

        protected virtual IEnumerator PreDialogue()
        {
            yield break;
        }

        protected virtual IEnumerator PostDialogue()
        {
            yield break;
        }

        IEnumerator DoEvent(string eventId)
        {
            eventOccurring = true;
            yield return new WaitForEndOfFrame();

            // lock player
            OverworldPlayerController.instance.movementEnabled = false;
            OverworldPlayerController.instance.GetComponent<OverworldMovement>().Dismount();

            // suspend music
            if (pauseAudio)
            {
                AudioController.Instance.SetLoopVolume(0f, 4f);
                yield return new WaitForSeconds(0.5f);
                AudioController.Instance.PauseLoop();
            }

            // The player's position is captured once; the spawn point, distance checks and return
            // trip all measure from this point.
            Vector2 playerPos = OverworldPlayerController.instance.transform.position;
            var oppositeDirection = new Vector2(moveOutDirection.x * -1f, moveOutDirection.y * -1f);

            OverworldPlayerController.instance.GetComponent<OverworldMovement>().Move(playerLookDir);

            var spacemarinePrefab = Resources.Load<GameObject>("Prefabs/FlashbackSorceress/Overworld/Spacemarine");
            GameObject spacemarine = Instantiate(spacemarinePrefab);

            // Spawns 0.25 units above the player, so the spacemarine starts on top of them.
            spacemarine.GetComponent<OverworldMovement>().SetPosition(playerPos + (Vector2.up * .25f));

            // Walks out until the spacemarine is 1.5 units (indoors) or 2 units from the captured
            // point.
            while(Vector2.Distance(spacemarine.transform.position, playerPos) < (indoors ? 1.5f : 2f))
            {
                spacemarine.GetComponent<OverworldMovement>().Move(moveOutDirection);
                yield return new WaitForEndOfFrame();
            }

            // Passes the reverse direction to the animator, then sets the velocity to zero, so the
            // spacemarine ends the walk-out stopped.
            spacemarine.GetComponent<OverworldMovement>().Move(oppositeDirection);
            spacemarine.GetComponent<OverworldMovement>().Move(Vector2.zero);

            yield return StartCoroutine(PreDialogue());

            yield return new WaitForSeconds(0.25f);
            var playerSpeaker = OverworldPlayerController.instance.GetComponentInChildren<OverworldDialogue>();
            var spacemarineSpeaker = spacemarine.GetComponentInChildren<OverworldDialogue>();

            spacemarineSpeaker.headOffset = new Vector2(indoors ? -0.25f : 0.75f, 1.5f);

            List<DialogueSpeaker> speakers = new List<DialogueSpeaker>() {playerSpeaker, spacemarineSpeaker};
            speakers.AddRange(additionalSpeakers);

            // Polls each frame until DialogueHandler reports that the event has finished.
            DialogueHandler.instance.RunEventById(eventId, speakers);
            while (DialogueHandler.instance.interactionOccurring)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForSeconds(0.25f);
            yield return StartCoroutine(PostDialogue());

            var startTime = Time.timeSinceLevelLoad;
            // Walks back until the spacemarine is within 0.5 units of the start point or one
            // second has passed. The time limit ensures it is destroyed even if blocked.
            while(Vector2.Distance(spacemarine.transform.position, playerPos) > 0.5f && Time.timeSinceLevelLoad - startTime < 1f)
            {
                spacemarine.GetComponent<OverworldMovement>().Move(oppositeDirection);
                yield return new WaitForEndOfFrame();
            }
            Destroy(spacemarine);

            OverworldPlayerController.instance.movementEnabled = true;

            if (GetComponent<OverworldSavedObject>())
            {
                GetComponent<OverworldSavedObject>().SaveDisabled();
            }

            eventOccurring = false;

            // Resumes the paused loop from volume 0, then raises the volume to 1.
            if (pauseAudio)
            {
                AudioController.Instance.ResumeLoop(float.MaxValue);
                AudioController.Instance.SetLoopVolume(0f, false);
                AudioController.Instance.SetLoopVolume(1, 4f);
            }

            // The flag is added only if it is not already present.
            if (!string.IsNullOrEmpty(progressFlag) && !GameData.SorceressData.HasFlag(progressFlag))
            {
                GameData.SorceressData.AddFlag(progressFlag);
            }
        }
    }
}
