/*
 * Runs the radio panel that shows one speaker at a time and plays their lines. SetSpeakerFromId
 * picks one of the DialogueSpeaker children, shows only that one, and points its portrait at the
 * matching squad member. TransmitMessage must come after it, because it uses the current speaker.
 * Each transmission opens the panel, waits for the speaker to finish, and then may close it. A
 * counter makes sure only the most recently started transmission closes the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class RadioTransmission : MonoBehaviour
    {
        /// <summary>
        /// Set by SetSpeakerFromId and set to null by ClearSpeaker. TransmitMessage passes this
        /// value to the coroutine, which dereferences it.
        /// </summary>
        private DialogueSpeaker currentSpeaker;

        private List<DialogueSpeaker> availableSpeakers;

        private bool isClosed = true;

        /// <summary>
        /// Raised by each DoTransmission so that an older, overlapping transmission can tell a
        /// newer one has started.
        /// </summary>
        private int transmissionCount;

        public DialogueSpeaker CurrentSpeaker => currentSpeaker;
        public bool Open => !isClosed;

        public DialogueSpeaker SetSpeakerFromId(string speakerId)
        {
            CheckSpeakersSet();

            // If no actor id matches, the first child speaker is used instead.
            currentSpeaker = availableSpeakers.Find(x => x.GetActorId() == speakerId);

            if (currentSpeaker == null)
            {
                currentSpeaker = availableSpeakers[0];
            }

            foreach (var avaialbe in availableSpeakers)
            {
                avaialbe.gameObject.SetActive(avaialbe == currentSpeaker);
            }
            // The squad lookup uses the requested id, not the fallback speaker's id, so it can
            // return null. SetHumanoidTarget then just clears the portrait's subscription.
            Humanoid humanoid = SquadManager.instance.Squad.Find(x => x.speakerId == speakerId);
            currentSpeaker.GetComponentInChildren<TransmissionPortrait>().SetHumanoidTarget(humanoid);
            return currentSpeaker;
        }

        public void TransmitMessage(string message, bool closeAfter)
        {
            // The object is activated first because coroutines only start on an active GameObject.
            gameObject.SetActive(true);
            StartCoroutine(DoTransmission(currentSpeaker, message, closeAfter));
        }

        public void SetOpen()
        {
            if (isClosed)
            {
                gameObject.SetActive(true);
                GetComponent<Animation>().Stop();
                GetComponent<Animation>().Play("transmission_open");
                isClosed = false;
            }
        }

        /// <summary>
        /// When immediate is true, running transmissions are stopped so they cannot close the panel
        /// later. When skipAnimation is true, the close clip jumps to its end. The GameObject
        /// itself stays active.
        /// </summary>
        public void Close(bool immediate = true, bool skipAnimation = false)
        {
            if (immediate)
            {
                StopAllCoroutines();
            }
                
            GetComponent<Animation>().Play("transmission_close");
            if (skipAnimation)
            {
                GetComponent<Animation>()["transmission_close"].normalizedTime = 1;
            }
            isClosed = true;
        }

        public void ClearSpeaker()
        {
            currentSpeaker = null;
        }

        IEnumerator DoTransmission(DialogueSpeaker speaker, string message, bool closeAfter)
        {
            // Example: message A gets id 1, and message B starts before A ends and gets id 2. When
            // A finishes, the count is 2, so A leaves the panel open for B.
            int transmissionId = ++transmissionCount;
            // Set before the 0.2 s opening delay, so the speaker already counts as speaking during
            // that delay and the later WaitUntil cannot pass early.
            speaker.isSpeaking = true;
            SetOpen();
            yield return new WaitForSeconds(0.2f);

            speaker.SpeakMessage(message);
            yield return new WaitUntil(() => !speaker.isSpeaking);
            yield return new WaitForSeconds(0.75f);
            if (!isClosed && closeAfter && transmissionId == transmissionCount)
            {
                // Clearing the portrait target removes its WeaponFired subscription before the
                // panel closes.
                GetComponentInChildren<TransmissionPortrait>().ClearTarget();
                Close();
            }
        }

        void CheckSpeakersSet()
        {
            // Filled once, on the first SetSpeakerFromId call. Passing true includes inactive
            // children, which matters because SetSpeakerFromId deactivates every speaker except
            // one.
            if(availableSpeakers == null)
            {
                availableSpeakers = new List<DialogueSpeaker>();
                foreach (var speaker in GetComponentsInChildren<DialogueSpeaker>(true))
                {
                    availableSpeakers.Add(speaker);
                }
            }
        }
    }
}
