/*
 * Exercises the dialogue system in a scene stepped frame by frame. Each test builds a
 * DialogueHandler and speakers from bare GameObjects, adds an event to
 * EventManager.dialogueEvents, and starts it by id, by a speaker check or by SpeakMessage. It then
 * runs frames with Player.Run or RunUntil until a speaker's bubble shows the expected text. Bubble
 * reads the speaker's private current bubble by reflection, and Shown and Visible strip colour
 * tags and transparent place-holding letters, so assertions compare only what a player would read.
 * The constructor replaces the game statics each test leans on, and Dispose puts the options and
 * the patience switch back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using SaveLoad;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// IDisposable is listed again on this class, so the interface maps to the public new Dispose
    /// below rather than to the base method alone. The runner's disposal therefore resets the
    /// options before base.Dispose runs.
    /// </summary>
    public class DialogueTests : StandInTest, IDisposable
    {
        /// <summary>
        /// AddEvent gives every event this id, and RunEventById looks events up by it. When a test
        /// adds two events, as the room test does, both share it.
        /// </summary>
        private const string EVENT_ID = "test_event";
        /// <summary>
        /// Links each event to the DialogueEventState that the save test writes under the same
        /// number.
        /// </summary>
        private const int SAVE_ID = 9001;

        public DialogueTests()
        {
            Player.OpenScene("scene1");
            // The game's own statics outlive the stand-in's reset.
            GameOptions.options = new OptionsSaveData();
            SaveManager.saveFile = new SaveFile();
            // The patience tracker stays off here; only the confirm-speed test switches it on, and
            // Dispose switches it off again.
            ScriptDefines.PATIENCE_TRACKER_ENABLED = false;
            InGameOptions.Paused = false;
            // Runs last, after the save file, options and pause flag have been replaced, so it
            // starts from this test's fresh statics.
            EventManager.Initialize(true);
        }

        /// <summary>Leaves the options and switches these tests change as the next test expects them.</summary>
        public new void Dispose()
        {
            GameOptions.options = new OptionsSaveData();
            ScriptDefines.PATIENCE_TRACKER_ENABLED = false;
            base.Dispose();
        }

        [Fact]
        public void EventByIdSpeaksItsLinesInTurnAdvancingOnConfirm()
        {
            // With skippable dialogue on, Confirm can both finish a line being typed and move past
            // a finished one; both presses below rely on that.
            GameOptions.options.skippableDialogue = true;
            DialogueHandler handler = Handler();
            HumanDialogue first = Speaker("SpeakerA", -2f);
            HumanDialogue second = Speaker("SpeakerB", 2f);
            DialogueEvent e = AddEvent("SpeakerA", "SpeakerB",
                new DialogueEvent.Line("SpeakerA", "First line."),
                new DialogueEvent.Line("SpeakerB", "Second line."));
            // Two frames let the new handler and speakers run their first frames before the event
            // starts.
            Player.Run(2);

            // SpeakerA is passed first and SpeakerB second, in the same order as the event's actor
            // ids.
            handler.RunEventById(EVENT_ID, first, second);
            Assert.True(Player.RunUntil(() => Shown(first) == "First line.", 300));
            // 120 idle frames after the first line is shown still leave SpeakerA speaking and
            // SpeakerB without a bubble. Lines therefore advance only on Confirm, not on a timer.
            Player.Run(120);
            Assert.True(first.isSpeaking);
            Assert.Null(Shown(second));

            // Confirm hands the turn to SpeakerB. interactionOccurring stays true because the
            // event still has its second line to finish.
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => Shown(second) == "Second line.", 300));
            Assert.False(first.isSpeaking);
            Assert.True(handler.interactionOccurring);
            // The 30-frame gap keeps the second press apart from the first, so it acts on the
            // second line once that line is shown.
            Player.Run(30);

            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => !handler.interactionOccurring, 300));
            // Ending the event counts one completed play, so repeatCount reads 1.
            Assert.Equal(1, e.repeatCount);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void SavedRepeatCountIsAppliedOnLoadSoTheEventPlaysItsRepeatLines()
        {
            DialogueHandler handler = Handler();
            HumanDialogue speaker = Speaker("SpeakerA", 0f);
            DialogueEvent e = AddEvent("SpeakerA", null, new DialogueEvent.Line("SpeakerA", "First line."));
            e.repeatLines.Add(new DialogueEvent.LineSet(new List<DialogueEvent.Line> { new DialogueEvent.Line("SpeakerA", "Repeat line.") }));
            // The state is written under SAVE_ID, saved to file, and then the in-memory SaveFile
            // is replaced. A repeatCount reaching the event can then only come through
            // SaveManager.Load.
            SaveManager.saveFile.dialogueStates.Add(new DialogueEventState { saveLoadId = SAVE_ID, repeatCount = 1 });
            SaveManager.SaveToFile();
            SaveManager.saveFile = new SaveFile();

            SaveManager.Load();
            // Runs straight after Load. With repeatCount 1, the event is expected to speak from
            // repeatLines rather than mainLines.
            handler.RunEventById(EVENT_ID, speaker);

            Assert.Equal(1, e.repeatCount);
            Assert.True(Player.RunUntil(() => Shown(speaker) == "Repeat line.", 300));
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void TypedLineFollowsItsCodesLetterByLetterAndSkipsOnConfirm()
        {
            GameOptions.options.skippableDialogue = true;
            DialogueHandler handler = Handler();
            HumanDialogue speaker = Speaker("SpeakerA", 0f);
            // The visible letters are only Abcdefghijklmnop. Each code is checked below by what it
            // leaves: a red first letter, the frame gaps around [w:0.5] and [t:0.2], the face's
            // emotion, the clips heard and the bubble's scale.
            AddEvent("SpeakerA", null, new DialogueEvent.Line("SpeakerA", "[c:R]Ab[w:0.5]c[t:0.2]de[e:Angry][sound:chime][voice:otherVoice][p]fghijklmnop"));
            HashSet<string> heard = new HashSet<string>();
            Player.Run(2);

            handler.RunEventById(EVENT_ID, speaker);
            Assert.True(Player.RunUntil(() => Shown(speaker) == "A", 60));
            // Reads the raw mesh text, tags included, so the colour wrapping of the first letter
            // can be compared.
            string text = speaker.GetComponentInChildren<TextMeshPro>().text;
            Assert.StartsWith(TextColorUtil.ColorCharacter('A', TextColorUtil.RED_COLOR), text);
            // FramesUntil returns the frames each further letter took and adds every playing
            // clip's name to heard along the way.
            int letter = FramesUntil(() => Shown(speaker) == "Ab", heard);
            int wait = FramesUntil(() => Shown(speaker) == "Abc", heard);
            FramesUntil(() => Shown(speaker) == "Abcd", heard);
            int slowLetter = FramesUntil(() => Shown(speaker) == "Abcde", heard);
            FramesUntil(() => Shown(speaker) == "Abcdef", heard);
            // The bubble's LerpScale is expected to hold 0.975 on both axes once the sixth letter
            // is out.
            Assert.Equal(new Vector2(0.975f, 0.975f), Bubble(speaker).GetComponent<LerpScale>().Scale);

            // A plain letter takes 1 to 3 frames. The [w:0.5] pause before c takes 30 to 33, and a
            // letter after [t:0.2] takes 6 or 7.
            Assert.InRange(letter, 1, 3);
            Assert.InRange(wait, 30, 33);
            Assert.InRange(slowLetter, 6, 7);
            Assert.Equal(CharacterFace.Emotion.Angry, speaker.face.GetEmotion());
            Assert.Contains("chime", heard);
            Assert.Contains("otherVoice", heard);

            // One Confirm in mid-typing completes the line rather than ending it: all sixteen
            // letters show and the speaker is still speaking. Only the second press, ten frames
            // later, closes it.
            Buttons.Press("Confirm");
            Player.Run(2);
            Assert.Equal("Abcdefghijklmnop", Shown(speaker));
            Assert.True(speaker.isSpeaking);
            Player.Run(10);
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => !speaker.isSpeaking, 10));
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void ImageMusicAndCutOffCodesActAndHiddenLinesPassUnchanged()
        {
            DialogueHandler handler = Handler();
            HumanDialogue speaker = Speaker("SpeakerA", 0f);
            // A loop is playing beforehand, so the later check that the AudioSource has stopped
            // shows that [music:P] acted.
            AudioController.Instance.SetLoop("tune");
            Player.Run(2);

            // SpeakMessage speaks without an event. [i:picture] puts a sprite named picture in the
            // bubble's image. [-] ends the line early: the speaker stops on its own, the text ends
            // in a dash, and the handler records messageInterrupted.
            speaker.SpeakMessage("[music:P][i:picture]Wait[-]");
            Assert.True(Player.RunUntil(() => Bubble(speaker) != null && Bubble(speaker).image.sprite != null, 60));
            Assert.Equal("picture", Bubble(speaker).image.sprite.name);
            Assert.False(AudioController.Instance.GetComponent<AudioSource>().isPlaying);
            Assert.True(Player.RunUntil(() => !speaker.isSpeaking, 300));
            Assert.Equal("Wait-", Visible(Bubble(speaker).text.GetComponent<TextMeshPro>().text));
            Assert.True(handler.messageInterrupted);

            // A [decrypt] line is expected to show its letters exactly as written.
            speaker.SpeakMessage("[decrypt]Qzv xkp");
            Assert.True(Player.RunUntil(() => Shown(speaker) == "Qzv xkp", 120));
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void HistoryRecordsEachSpokenLineAndThePanelShowsThem()
        {
            DialogueHandler handler = Handler();
            HumanDialogue first = Speaker("SpeakerA", -2f);
            HumanDialogue second = Speaker("SpeakerB", 2f);
            AddEvent("SpeakerA", "SpeakerB",
                new DialogueEvent.Line("SpeakerA", "[c:R]First line."),
                new DialogueEvent.Line("SpeakerB", "Second line."),
                new DialogueEvent.Line("SpeakerB", "Third line."));
            // The panel gets an inactive template bubble with a TextMeshPro child through its
            // private bubbleObj field. UpdateLines is expected to add one copy of it per history
            // line as the panel's children.
            DialogueHistoryPanel panel = new GameObject("HistoryPanel").AddComponent<DialogueHistoryPanel>();
            GameObject historyBubble = new GameObject("HistoryBubble");
            historyBubble.SetActive(false);
            GameObject bubbleText = new GameObject("Text");
            bubbleText.transform.SetParent(historyBubble.transform);
            bubbleText.AddComponent<TextMeshPro>();
            Set(panel, "bubbleObj", historyBubble);
            Player.Run(2);

            handler.RunEventById(EVENT_ID, first, second);
            Assert.True(Player.RunUntil(() => !handler.interactionOccurring, 600));
            // Called after the event has finished, so all three spoken lines are already in the
            // history.
            panel.UpdateLines();

            List<DialogueHistory.HistoryLine> lines = GameData.DialogueHistory.Lines;
            // History lists the newest line first and keeps the raw text with its codes, so the
            // first line still carries [c:R].
            Assert.Equal(new[] { "Third line.", "Second line.", "[c:R]First line." }, lines.ConvertAll(l => l.line));
            Assert.Equal(new[] { "SpeakerB", "SpeakerB", "SpeakerA" }, lines.ConvertAll(l => l.speakerId));
            Assert.Equal(3, panel.transform.childCount);
            string[] shown = new string[3];
            for (int i = 0; i < 3; i++)
            {
                shown[i] = panel.transform.GetChild(i).GetComponentInChildren<TextMeshPro>().text;
            }
            // The panel keeps the same order but drops the code entirely, so its first line reads
            // plain.
            Assert.Equal(new[] { "Third line.", "Second line.", "First line." }, shown);
            // Each row sits 1.5 higher than the one before it. A SpeakerB row sits at x -1.2 and a
            // SpeakerA row at x 1.2.
            Assert.Equal(new Vector3(-1.2f, 1.5f, 0f), panel.transform.GetChild(1).localPosition);
            Assert.Equal(new Vector3(1.2f, 3f, 0f), panel.transform.GetChild(2).localPosition);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void FiveQuickConfirmPressesSpeedTheTextUp()
        {
            ScriptDefines.PATIENCE_TRACKER_ENABLED = true;
            DialogueHandler handler = Handler();
            HumanDialogue speaker = Speaker("SpeakerA", 0f);
            AddEvent("SpeakerA", null, new DialogueEvent.Line("SpeakerA", "[t:0.2]A rather long line that takes a while to type out."));
            Player.Run(2);
            handler.RunEventById(EVENT_ID, speaker);
            Player.Run(10);

            // Four presses six frames apart leave dialogueSpeed at 3. The fifth quick press drops
            // it to 2, and DialogueTextSpeed then falls below the default tier's value.
            for (int i = 0; i < 4; i++)
            {
                Buttons.Press("Confirm");
                Player.Run(6);
            }
            Assert.Equal(3, GameOptions.options.dialogueSpeed);
            Buttons.Press("Confirm");
            Player.Run(2);

            // The tracker is looked up as a component on the handler's own object.
            Assert.NotNull(handler.GetComponent<PatienceTracker>());
            Assert.Equal(2, GameOptions.options.dialogueSpeed);
            Assert.True(GameOptions.DialogueTextSpeed < GameOptions.DIALOGUE_TIERS[GameOptions.DEFAULT_DIALOGUE_TIER]);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void SignShowsEventLinesInTurnAndRadioRepeatsItsLine()
        {
            DialogueHandler handler = Handler();
            GameObject signObject = new GameObject("Sign");
            // The sign speaks through a StaticTextDialogueSpeaker wired by its private dialogue
            // field to a StaticTextDialogue. Its lines go to the SequentialText board rather than
            // to a bubble.
            StaticTextDialogueSpeaker sign = signObject.AddComponent<StaticTextDialogueSpeaker>();
            StaticTextDialogue board = signObject.AddComponent<StaticTextDialogue>();
            GameObject boardText = new GameObject("Text");
            boardText.transform.SetParent(signObject.transform);
            board.staticText = boardText.AddComponent<SequentialText>();
            Set(sign, "dialogue", board);
            AddEvent("Sign", null, new DialogueEvent.Line("Sign", "Line one."), new DialogueEvent.Line("Sign", "Line two."));
            HumanDialogue radio = Speaker("Radio", 5f);
            // The radio has no event; its LoopingDialogue is expected to say the one message again
            // and again.
            radio.gameObject.AddComponent<LoopingDialogue>().message = "Looped line.";
            TextMeshPro boardMesh = boardText.GetComponent<TextMeshPro>();
            HashSet<DialogueBubble> radioBubbles = new HashSet<DialogueBubble>();
            Player.Run(2);

            handler.RunEventById(EVENT_ID, sign);
            Assert.True(Player.RunUntil(() => Visible(boardMesh.text) == "Line one.", 120));
            Assert.True(Player.RunUntil(() => Visible(boardMesh.text) == "Line two.", 120));
            Assert.True(Player.RunUntil(() => !handler.interactionOccurring, 120));
            // Once the event ends, the board is expected to clear to an empty string.
            Assert.True(Player.RunUntil(() => boardMesh.text == string.Empty, 120));
            // Repeats are counted by bubble object, so the set reaches 3 only if the looped line
            // appears in three distinct bubbles. A bubble that lingers over several frames counts
            // once.
            Player.RunUntil(() =>
            {
                if (Shown(radio) == "Looped line.")
                {
                    radioBubbles.Add(Bubble(radio));
                }
                return radioBubbles.Count == 3;
            }, 600);

            Assert.Equal(3, radioBubbles.Count);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void IdleChatterTradesVoiceBlipsBetweenItsSpeakers()
        {
            Handler();
            HumanDialogue left = Speaker("SpeakerA", -1f);
            HumanDialogue right = Speaker("SpeakerB", 1f);
            foreach (HumanDialogue speaker in new[] { left, right })
            {
                // The CharacterMovement found on each object once Character is added is switched
                // off, so the two speakers stay at x -1 and x 1.
                speaker.gameObject.AddComponent<Character>();
                speaker.GetComponent<CharacterMovement>().enabled = false;
            }
            Set(left, "voiceSoundId", "voiceA");
            Set(right, "voiceSoundId", "voiceB");
            IdleChatter chatter = new GameObject("Chatter").AddComponent<IdleChatter>();
            Set(chatter, "speakers", new List<HumanDialogue> { left, right });
            Set(chatter, "minimumDistanceApart", 3f);
            // Head tracking is turned off for the chatter; all three fields are private and set
            // through reflection.
            Set(chatter, "noHeadTracking", true);
            HashSet<string> heard = new HashSet<string>();

            // The condition never holds, so this runs the full 600 frames while collecting every
            // clip heard; both voice ids must turn up.
            FramesUntil(() => false, heard, 600);

            Assert.Contains("voiceA", heard);
            Assert.Contains("voiceB", heard);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void AnEventBoundToARoomIsPassedOverWhereNoTavernIsLoaded()
        {
            // As on a start straight into a flashback: no tavern has been loaded.
            WorldManager.instance = null;
            DialogueHandler handler = Handler();
            HumanDialogue first = Speaker("SpeakerA", -2f);
            HumanDialogue second = Speaker("SpeakerB", 2f);
            // The room-bound event is added first, ahead of the unbound one. CheckForInteraction
            // must pass over it without a WorldManager and play the other event, whose line must
            // then show.
            AddEvent("SpeakerA", "SpeakerB", new DialogueEvent.Line("SpeakerA", "In the kitchen.")).conditions.locationId = "Kitchen";
            AddEvent("SpeakerA", "SpeakerB", new DialogueEvent.Line("SpeakerA", "Anywhere."));
            Player.Run(2);

            handler.CheckForInteraction(new List<DialogueSpeaker> { first, second });
            Assert.True(Player.RunUntil(() => Shown(first) == "Anywhere.", 300));
            Assert.Empty(Player.Errors);
        }

        // ---- helpers ----

        private static DialogueHandler Handler()
        {
            DialogueHandler handler = new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            // No camera rig in these scenes.
            handler.zoomDuringDialogue = false;
            handler.moveDuringDialogue = false;
            return handler;
        }

        /// <summary>A talking character: its name is its actor id, with a face and a mouth.</summary>
        private static HumanDialogue Speaker(string id, float x)
        {
            // The x position spreads speakers apart; the two-speaker tests place them at -2 and 2.
            GameObject body = new GameObject(id);
            body.transform.position = new Vector3(x, 0f, 0f);
            HumanDialogue speaker = body.AddComponent<HumanDialogue>();
            GameObject face = new GameObject("Face");
            face.transform.SetParent(body.transform);
            speaker.face = face.AddComponent<CharacterFace>();
            GameObject mouth = new GameObject("Mouth");
            mouth.transform.SetParent(body.transform);
            speaker.mouth = mouth.AddComponent<CharacterMouth>();
            // The face is given the speaker's own mouth, so both refer to one CharacterMouth.
            speaker.face.mouth = speaker.mouth;
            return speaker;
        }

        private static DialogueEvent AddEvent(string actor1, string actor2, params DialogueEvent.Line[] lines)
        {
            // A new event each call, appended to EventManager.dialogueEvents. A null second actor
            // leaves a one-actor condition.
            DialogueEvent e = new DialogueEvent();
            e.id = EVENT_ID;
            e.saveLoadId = SAVE_ID;
            e.conditions.actorIds.Add(actor1);
            if (actor2 != null)
            {
                e.conditions.actorIds.Add(actor2);
            }
            e.mainLines.AddRange(lines);
            EventManager.dialogueEvents.Add(e);
            return e;
        }

        private static DialogueBubble Bubble(DialogueSpeaker speaker)
        {
            // currentBubble is private to DialogueSpeaker, so reflection reads it; one field
            // serves every speaker subclass, including the sign.
            DialogueBubble bubble = (DialogueBubble)typeof(DialogueSpeaker)
                .GetField("currentBubble", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(speaker);
            // A destroyed bubble reads as null, as in Unity.
            return bubble == null ? null : bubble;
        }

        /// <summary>The letters the speaker's bubble shows, or null with no bubble.</summary>
        private static string Shown(DialogueSpeaker speaker)
        {
            DialogueBubble bubble = Bubble(speaker);
            return bubble == null ? null : Visible(bubble.text.GetComponent<TextMeshPro>().text);
        }

        /// <summary>Text without the hidden place-holding letters and without rich-text tags.</summary>
        private static string Visible(string text)
        {
            // First the regex drops each letter wrapped in the fully transparent colour #00000000.
            // GetUnformattedMessage then removes what sits between < and >. For example,
            // <color=#FF0000>A</color>b<color=#00000000>c</color> comes out as Ab.
            return DialogueParser.GetUnformattedMessage(Regex.Replace(text, "<color=#00000000>.</color>", string.Empty, RegexOptions.Singleline), "<", ">");
        }

        /// <summary>Runs frames until the condition holds, noting the sounds heard; answers how many ran.</summary>
        private static int FramesUntil(Func<bool> condition, HashSet<string> heard, int maxFrames = 120)
        {
            int frames = 0;
            // The condition is checked before each frame, so a condition already true returns 0.
            while (!condition() && frames < maxFrames)
            {
                Player.Frame();
                frames++;
                // Sounds are sampled after each frame, so a clip that starts and stops within one
                // frame is missed.
                foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
                {
                    if (source.clip != null && source.isPlaying)
                    {
                        heard.Add(source.clip.name);
                    }
                }
            }
            // A result equal to maxFrames can mean the condition never held. The letter-timing
            // ranges above therefore stay well below the default cap of 120.
            return frames;
        }
    }
}
