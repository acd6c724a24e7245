/*
 * Watches a row of roller interactables every frame while the door object is active, and once each
 * roller's position matches the configured answer it turns itself off and runs a success sequence
 * that sets a completion flag, plays effects and saves the door as disabled. Separately, once the
 * "JackalSpokenTo" flag exists, entering the door's camera volume starts a scripted chat
 * coroutine, and leaving the volume stops it and closes the chat overlay. The field chatProgress
 * is shared by both paths: the chat coroutine moves it from 0 to 1, and the success sequence sets
 * it to 2, which releases the chat's final wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
    public class OverworldPuzzleDoor : MonoBehaviour
    {
        /// <summary>
        /// Compared by reference with the camera controller's current volume to decide whether the
        /// player is at the door.
        /// </summary>
        [SerializeField] private OverworldCameraVolume doorCameraVolume;
        [SerializeField] private OverworldSavedObject door;
        /// <summary>
        /// Paired with correctConfig by index, so correctConfig needs at least as many entries as
        /// this list; any extra entries are never read.
        /// </summary>
        [SerializeField] private List<PuzzleRollerInteractable> rollers;
        [SerializeField] private List<int> correctConfig;

        /// <summary>
        /// Handle kept so the exact running chat coroutine can be stopped when the player leaves
        /// the volume.
        /// </summary>
        private Coroutine chatRoutine;
        /// <summary>
        /// Guards against starting a second chat coroutine while one is already running.
        /// </summary>
        private bool chatPlaying = false;
        /// <summary>
        /// Not reset when the chat is stopped, so re-entering the volume skips any stage already
        /// completed.
        /// </summary>
        private int chatProgress = 0;

        private void Update()
        {
            // While paused, neither the solution check nor the chat start and stop logic runs.
            if (InGameOptions.Paused)
                return;
            
            // Once the door has been saved as disabled it is inactive, so this whole block stops
            // running.
            if (door.gameObject.activeSelf)
            {
                if (ConfigIsCorrect())
                {
                    // Disabling the component stops later Update calls, so the success sequence
                    // starts only once; the rest of this Update still runs in the current frame.
                    enabled = false;
                    StartCoroutine(CorrectConfigSequence());
                }

                if (GameData.SorceressData.HasFlag("JackalSpokenTo"))
                {
                    // The chat starts only while the camera is in the door's volume, and it is
                    // torn down as soon as the camera is anywhere else.
                    if (OverworldCameraController.instance.CurrentVolume == doorCameraVolume)
                    {
                        if (!chatPlaying)
                        {
                            chatPlaying = true;
                            chatRoutine = StartCoroutine(TwitchChatSequence());
                        }
                    }
                    else
                    {
                        if (chatPlaying)
                        {
                            chatPlaying = false;
                            // Stopping the coroutine partway leaves chatProgress at its current
                            // value, so the next run resumes from that stage.
                            StopCoroutine(chatRoutine);
                            TwitchChatDisplayer.instance.CloseChat();
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Compares each roller with the answer at the same index and returns at the first
        /// mismatch; with an empty roller list it returns true. Example: roller positions 3 and 5
        /// with an answer of 3 and 5 return true, while 3 and 4 return false at index 1.
        /// </summary>
        private bool ConfigIsCorrect()
        {
            for (int i = 0; i < rollers.Count; i++)
            {
                if (rollers[i].rollerPosition != correctConfig[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The chat runs in stages keyed on chatProgress: stage 0 plays once, stage 1 replays on
        /// every run that reaches it, and the tail waits for the puzzle to be solved before the
        /// closing messages.
        /// </summary>
        private IEnumerator TwitchChatSequence()
        {
            yield return new WaitForSeconds(0.5f);
            
            // rollCount is a static total across all rollers, so four spins in any combination
            // open the chat.
            yield return new WaitUntil(() => PuzzleRollerInteractable.rollCount > 3);
            
            TwitchChatDisplayer.instance.OpenChat();

            var username1 = Localization.LocalizeText("bandito7");
            var username2 = Localization.LocalizeText("MODERATOR_JOSH");
            var facePalm = TwitchChatDisplayer.instance.IconCode(ChatIcon.FACEPALM);
            // chatProgress becomes 1 only near the end of this block, so if the coroutine is
            // stopped before that line the whole stage replays on the next entry.
            if (chatProgress == 0)
            {
                yield return new WaitForSeconds(0.5f);
                TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("hold on I think I know the answer"), username1);
                
                yield return new WaitForSeconds(4f);

                // Five reaction icons, each after a random delay of 0 to 0.5 seconds.
                for (var i = 0; i < 5; i++)
                {
                    yield return new WaitForSeconds(UnityEngine.Random.value * 0.5f);
                    TwitchChatDisplayer.instance.AddMessage(facePalm, String.Empty);
                }
                
                yield return new WaitForSeconds(1f);
                TwitchChatDisplayer.instance.AddMessage("<b><color=red>" + Localization.LocalizeText("!! AS A REMINDER: this is a SPOILER FREE stream. Breaking this rule will RESULT IN A BAN !!") + "</color></b>", username2);
                chatProgress = 1;
                yield return new WaitForSeconds(3f);
            }
            // This stage never advances chatProgress, so it repeats each time the player re-enters
            // the volume before solving.
            if (chatProgress == 1)
            {
                yield return new WaitForSeconds(1f);
                
                // Integer Range excludes its upper bound, giving 0 to 4, one value for each case
                // below.
                int rand = UnityEngine.Random.Range(0, 5);
                switch (rand)
                {
                    case 0:
                        TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("it's definitely..."), username1);
                        break;
                    case 1:
                        TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("ready?"), username1);
                        break;
                    case 2:
                        TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("ok I know it"), username1);
                        break;
                    case 3:
                        TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("the answer"), username1);
                        break;
                    case 4:
                        TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("yep it's"), username1);
                        break;
                }
                
                yield return new WaitForSeconds(1f);
                
                TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("CIRCLE then QUESTION MARK then UPSIDE-DOWN TRIANGLE then ANKH"), username1);
                yield return new WaitForSeconds(3f);

                // Between 0 and 4 reaction icons, each after a random delay of up to 1 second.
                var numFacePalms = UnityEngine.Random.Range(0, 5);
                for (var i = 0; i < numFacePalms; i++)
                {
                    yield return new WaitForSeconds(UnityEngine.Random.value * 1f);
                    TwitchChatDisplayer.instance.AddMessage(facePalm, String.Empty);
                }
            }
            
            // Only CorrectConfigSequence sets chatProgress to 2; if the player leaves first, the
            // coroutine is stopped while it waits here.
            yield return new WaitUntil(() => chatProgress == 2);
            
            TwitchChatDisplayer.instance.AddMessage("<b><color=red>" + Localization.LocalizeText("!! AS A REMINDER: this is a SPOILER FREE stream. Breaking this rule will RESULT IN A BAN !!") + "</color></b>", username2);
            yield return new WaitForSeconds(1f);
            TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("no spoilers, jfc..."), String.Empty);
            yield return new WaitForSeconds(0.5f);
            TwitchChatDisplayer.instance.AddMessage(facePalm, String.Empty);
            yield return new WaitForSeconds(0.25f);
            TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("come on dude, let her solve it"), String.Empty);

            yield return new WaitForSeconds(2f);
            
            TwitchChatDisplayer.instance.CloseChat();
        }

        /// <summary>
        /// Sets the flag and chatProgress at once, before any delay, so a chat waiting at its final
        /// step continues while the effects play.
        /// </summary>
        private IEnumerator CorrectConfigSequence()
        {
            GameData.SorceressData.AddFlag("PuzzleDoorCompleted");
            chatProgress = 2;
            
            foreach (var roller in rollers)
            {
                // Disabling the rollers keeps them from changing position during and after the
                // success animation.
                roller.enabled = false;
            }

            yield return new WaitForSeconds(0.3f);
            OverworldCameraController.instance.Effects.FadeIn(Color.white, 1f);
            AudioController.Instance.PlaySound("heavy_tap");

            yield return new WaitForSeconds(0.5f);
            AudioController.Instance.PlaySound("Level_EndJingle");
            foreach (var roller in rollers)
            {
                roller.GetComponent<Animation>().Play("puzzledoor_roller_success");
            }

            yield return new WaitForSeconds(1f);
            OverworldCameraController.instance.Effects.FadeIn(Color.white, 1f);
            AudioController.Instance.PlaySound("rock_thump");

            // Deactivates the door and records that state, so it stays open after a reload and the
            // Update block above no longer runs.
            door.SaveDisabled();
        }
    }
}
