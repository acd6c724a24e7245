/*
 * Shows dialogue events as radio transmissions in corner panels instead of the base handler's
 * speakers. A main event runs through the base DialogueHandler, with GetActor and SpeakLine
 * overridden to send each actor to a panel taken from the event's TransmissionPositions.
 * Concurrent events run beside it as coroutines, one per position, speaking straight onto their
 * panel, and they can loop their repeat lines. Interrupt and StopAllConcurrentEvents close the
 * panels and end any speech.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SpacemarineDialogueHandler : DialogueHandler
    {
        [Header("Radio Transmission")]
        public bool transmissionsStayOpen = false;
        [SerializeField]
        private List<RadioTransmission> transmissions;

        private TransmissionPositions eventTransmissionPositions;
        private RadioTransmission currentTransmission;
        /// <summary>
        /// Id of the actor who last spoke in the main event; a different id makes GetActor pick a
        /// panel.
        /// </summary>
        private string currentActor;

        private bool eventUsingTransmissions;
        /// <summary>
        /// One running coroutine per position; a position already in use is not started again.
        /// </summary>
        private Dictionary<TransmissionPositions, Coroutine> concurrentEvents = new Dictionary<TransmissionPositions, Coroutine>();
        /// <summary>
        /// Speakers talking in concurrent events right now, so StopAllConcurrentEvents can end
        /// them.
        /// </summary>
        private List<DialogueSpeaker> concurrentSpeakers = new List<DialogueSpeaker>();


        public static SpacemarineDialogueHandler Instance { get { return instance as SpacemarineDialogueHandler; } }

        public bool UsingTransmissions { get { return eventUsingTransmissions; } }

        /// <summary>
        /// Empty ids are ignored; an unknown id still closes every panel but starts nothing.
        /// </summary>
        public void RunEventById(string id, TransmissionPositions positions)
        {
            if (!string.IsNullOrEmpty(id))
            {
                Cursor.instance.SetInteractionDuringDialogueAllowed(true);
                eventTransmissionPositions = positions;
                interactionOccurring = false;
                DialogueEvent de = EventManager.GetEventById(id);
                foreach (RadioTransmission rt in transmissions)
                {
                    // Every panel is closed immediately before the new event, so no earlier
                    // transmission stays on screen.
                    rt.Close(true, true);
                }

                if (de != null)
                {
                    StartEvent(de, new List<DialogueSpeaker>());
                }
            }
        }

        public void SetTransmissionOpen(string id, TransmissionPositions position, bool open)
        {
            // Only the first panel for the position is used, so Top opens only the top left panel.
            RadioTransmission rt = GetAvailableTransmissions(position)[0];

            if (open)
            {
                rt.SetSpeakerFromId(id);
                rt.SetOpen();
            }
            else
            {
                rt.Close(true, false);
            }
        }

        public void RunConcurrentEvent(string id, TransmissionPositions positions, bool loop = false)
        {
            if (!concurrentEvents.ContainsKey(positions))
            {
                DialogueEvent e = EventManager.GetEventById(id);
                if (e != null)
                {
                    if (!interactionOccurring)
                    {
                        eventUsingTransmissions = true;
                    }
                    Coroutine co = StartCoroutine(ConcurrentEvent(e, positions, loop));
                    concurrentEvents.Add(positions, co);
                }
            }
        }

        public void StopConcurrentEvent(TransmissionPositions positions)
        {
            if (concurrentEvents.ContainsKey(positions))
            {
                StopCoroutine(concurrentEvents[positions]);
                concurrentEvents.Remove(positions);
                // Uses the same first panel for the position that the coroutine spoke on.
                RadioTransmission transmission = GetAvailableTransmissions(positions)[0];

                if (transmission != null && transmission.CurrentSpeaker != null)
                {
                    transmission.CurrentSpeaker.Interrupt(true);
                    transmission.CurrentSpeaker.EndDialogue();
                    // The panel is deactivated directly rather than closed through Close.
                    transmission.gameObject.SetActive(false);
                }
            }
        }

        IEnumerator ConcurrentEvent(DialogueEvent e, TransmissionPositions positions, bool loop)
        {
            DialogueSpeaker currentActor = null;
            RadioTransmission transmission = GetAvailableTransmissions(positions)[0];
            transmission.ClearSpeaker();

            foreach (DialogueEvent.Line line in e.mainLines)
            {
                currentActor = transmission.SetSpeakerFromId(line.actorId);
                concurrentSpeakers.Add(currentActor);
                transmission.TransmitMessage(line.line, false);
                // Waits for the speaker to finish, then leaves a 0.35 s gap before the next line.
                yield return new WaitUntil(delegate { return !currentActor.isSpeaking; });
                yield return new WaitForSeconds(0.35f);
                concurrentSpeakers.Remove(currentActor);
            }
            e.repeatCount++;

            while (loop)
            {
                foreach (DialogueEvent.Line line in e.GetRepeatLines())
                {
                    currentActor = transmission.SetSpeakerFromId(line.actorId);
                    concurrentSpeakers.Add(currentActor);
                    transmission.TransmitMessage(line.line, false);
                    yield return new WaitUntil(delegate { return !currentActor.isSpeaking; });
                    yield return new WaitForSeconds(0.35f);
                    concurrentSpeakers.Remove(currentActor);
                }
                e.repeatCount++;
                // Yields at least once per pass, so an empty repeat list cannot spin the loop
                // within one frame.
                yield return new WaitForEndOfFrame();
            }

            currentActor.EndDialogue();
            concurrentEvents.Remove(positions);

            yield break;
        }

        public void StopAllConcurrentEvents()
        {
            StopAllCoroutines();
            // Setting both flags makes the Interrupt call below take the transmission path and run
            // its closing steps.
            eventUsingTransmissions = true;
            interactionOccurring = true;
            Interrupt();

            foreach (RadioTransmission rt in transmissions)
            {
                rt.Close(true, true);
            }

            // Runs after StopAllCoroutines, so speakers a coroutine left mid-line are still ended.
            foreach (DialogueSpeaker ds in concurrentSpeakers)
            {
                ds.Interrupt(false);
                ds.EndDialogue();
            }

            concurrentEvents.Clear();
            concurrentSpeakers.Clear();
        }

        public override void Interrupt()
        {
            if (eventUsingTransmissions)
            {
                // With no interaction in progress, Interrupt does nothing for transmission events.
                if (interactionOccurring)
                {
                    if (currentTransmission != null && currentTransmission.CurrentSpeaker != null)
                    {
                        currentTransmission.CurrentSpeaker.Interrupt(true);
                    }
                    interactionOccurring = false;
                    eventInterrupted = true;
                    CloseTransmissions(true);
                    StopAllCoroutines();
                }
            }
            else
            {
                base.Interrupt();
            }
        }

        protected override void StartEvent(DialogueEvent e, List<DialogueSpeaker> speakers)
        {
            eventUsingTransmissions = UseTransmissions(e);
            if (eventUsingTransmissions)
            {
                // Clearing the last actor makes the first GetActor call of the event pick a panel.
                currentActor = string.Empty;
            }
            base.StartEvent(e, speakers);
        }

        protected override DialogueSpeaker GetActor(string actorId)
        {
            if (eventUsingTransmissions)
            {
                // A new actor gets a panel from SwitchTransmission; the same actor keeps speaking
                // on the current one.
                if (actorId != currentActor)
                {
                    SwitchTransmission(actorId);
                }
                currentActor = actorId;
                return currentTransmission.SetSpeakerFromId(actorId);
            }
            return base.GetActor(actorId);
        }

        protected override void SpeakLine(string line)
        {
            if (eventUsingTransmissions)
            {
                // Compares the first two queued entries. The same actor, as in [A, A], keeps the
                // panel open. Different actors, or fewer than two entries, close it after this
                // line unless transmissionsStayOpen is set.
                bool doClose = (messageQueue.Count < 2 || messageQueue[0].actorId != messageQueue[1].actorId);
                currentTransmission.TransmitMessage(line, doClose && !transmissionsStayOpen);
            }
            else
            {
                base.SpeakLine(line);
            }
        }

        protected override void OnEventEnding()
        {
            // Replaces the base behaviour entirely; the panels close with their normal animation.
            CloseTransmissions();
        }

        private bool UseTransmissions(DialogueEvent dialogueEvent)
        {
            var result = true;
            if (SpacemarineRPGManager.instance != null && SpacemarineRPGManager.IsPixelMode)
            {
                // In pixel mode every event except this id falls back to the base speakers.
                if(dialogueEvent.id != "FlashbackWorshippers3")
                {
                    result = false;
                }
            }
            return result;
        }

        private List<RadioTransmission> GetAvailableTransmissions(TransmissionPositions positions)
        {
            List<RadioTransmission> rtList = new List<RadioTransmission>();
            // Index map: 0 bottom left, 1 bottom right, 2 top right, 3 top left; any other value
            // returns an empty list.
            switch (positions)
            {
                case TransmissionPositions.SingleBottomLeft:
                    rtList.Add(transmissions[0]);
                    break;
                case TransmissionPositions.SingleBottomRight:
                    rtList.Add(transmissions[1]);
                    break;
                case TransmissionPositions.SingleTopLeft:
                    rtList.Add(transmissions[3]);
                    break;
                case TransmissionPositions.SingleTopRight:
                    rtList.Add(transmissions[2]);
                    break;
                case TransmissionPositions.Bottom:
                    rtList.Add(transmissions[0]);
                    rtList.Add(transmissions[1]);
                    break;
                case TransmissionPositions.Top:
                    rtList.Add(transmissions[3]);
                    rtList.Add(transmissions[2]);
                    break;
                case TransmissionPositions.FourCorners:
                    rtList.AddRange(transmissions);
                    break;
            }
            return rtList;
        }

        private void CloseTransmissions(bool immediate = false, bool skipAnimations = false)
        {
            foreach (RadioTransmission rt in transmissions)
            {
                if(rt.Open)
                {
                    rt.Close(immediate, skipAnimations);
                }
                // Speakers are cleared even from panels that were already closed, so the next
                // event starts with no speaker assigned.
                rt.ClearSpeaker();
            }
        }

        private void SwitchTransmission(string actorId)
        {
            RadioTransmission lastTransmission = currentTransmission;
            currentTransmission = null;
            var availableTransmissions = GetAvailableTransmissions(eventTransmissionPositions);
            foreach (RadioTransmission rt in availableTransmissions)
            {
                // Takes the first panel, in position order, that is free or already shows this
                // actor.
                if (rt.CurrentSpeaker == null || rt.CurrentSpeaker.GetActorId() == actorId)
                {
                    currentTransmission = rt;
                    return;
                }
            }
            if(currentTransmission == null)
            {
                // When every panel is busy, the panel after the last one is used, wrapping around.
                // Example: last was index 1 of the Bottom pair, so idx becomes 2 and wraps to 0.
                // With no last panel, or one outside this list (IndexOf gives -1), idx ends at 0.
                int idx = 0;
                if(lastTransmission != null)
                {
                    idx = availableTransmissions.IndexOf(lastTransmission);
                    idx++;
                    if(idx > availableTransmissions.Count - 1)
                    {
                        idx = 0;
                    }
                }
                currentTransmission = availableTransmissions[idx];
            }
        }
    }
}
