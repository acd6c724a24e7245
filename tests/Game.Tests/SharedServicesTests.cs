/*
 * Checks shared game services one at a time: the cursor choosing between overlapping
 * interactables, held asynchronous scene loads, unscaled waits, colour tags for text, CSV parsing,
 * rate-limited sounds and music events from a Koreographer track. Each test opens its own scene or
 * builds its own input, so no test relies on objects left by another.
 */
using System.Collections.Generic;
using SonicBloom.Koreo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class SharedServicesTests : StandInTest
    {
        /// <summary>An interactable of a given priority that counts its clicks.</summary>
        private class CountingInteractable : InteractableObject
        {
            /// <summary>
            /// Returned by GetPriority; the cursor test gives its two copies 1 and 5.
            /// </summary>
            public int priority;
            /// <summary>
            /// Counts OnCursorSelectStart calls, so the test can see which interactable got the
            /// click.
            /// </summary>
            public int clicks;

            public override int GetPriority()
            {
                return priority;
            }

            public override void OnCursorSelectStart()
            {
                clicks++;
            }
        }

        private static CountingInteractable Interactable(string name, int priority)
        {
            CountingInteractable interactable = new GameObject(name).AddComponent<CountingInteractable>();
            // Every copy sits at the origin with the same 2 x 2 box, so the copies overlap
            // exactly.
            interactable.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
            interactable.priority = priority;
            return interactable;
        }

        [Fact]
        public void CursorClicksTheHighestPriorityInteractableUnderIt()
        {
            Player.OpenScene("scene1");
            Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            Cursor cursor = AddCursor();
            CountingInteractable low = Interactable("low", 1);
            CountingInteractable high = Interactable("high", 5);
            // The test expects this screen point to lie over the overlapping boxes. With both
            // under the cursor, only priority decides, and 5 wins over 1.
            Mouse.Position = new Vector3(960f, 540f, 0f);
            Player.Run(3);

            Buttons.Press("Confirm");
            Player.Run(2);

            Assert.Same(high, cursor.CurrentInteractable);
            Assert.Equal(1, high.clicks);
            Assert.Equal(0, low.clicks);
        }

        [Fact]
        public void HeldAsyncLoadActivatesOnlyWhenCompleted()
        {
            Player.OpenScene("splash_screen");
            SceneLoader.Initialize();

            // The load is started but held: 30 runs later the active scene is still the splash
            // screen. Only CompleteAsyncLoad switches it, and splash_screen is then recorded as
            // LastScene.
            SceneLoader.StartAsyncLoad("start_screen");
            Player.Run(30);
            Assert.Equal("splash_screen", SceneLoader.CurrentScene);

            SceneLoader.CompleteAsyncLoad();
            Player.Run(2);
            Assert.Equal("start_screen", SceneLoader.CurrentScene);
            Assert.Equal("splash_screen", SceneLoader.LastScene);
        }

        [Fact]
        public void UnscaledWaitRunsWhileTimeIsStopped()
        {
            Player.OpenScene("scene1");
            bool scaledRan = false;
            bool unscaledRan = false;
            // With time stopped, the wait that passes true as its third argument is expected to
            // run, and the scaled one is not.
            Time.timeScale = 0f;

            CustomCoroutine.WaitThenExecute(0.5f, () => scaledRan = true);
            CustomCoroutine.WaitThenExecute(0.5f, () => unscaledRan = true, true);
            Player.Run(40);

            Assert.True(unscaledRan);
            Assert.False(scaledRan);
        }

        [Fact]
        public void ColouredCharacterHasTheExactTagForm()
        {
            // Alpha 128/255 becomes hex 80, written after FF0000 in #RRGGBBAA form, so (1, 0, 0,
            // 128/255) gives #FF000080.
            Assert.Equal("<color=#FF000080>a</color>", TextColorUtil.ColorCharacter('a', new Color(1f, 0f, 0f, 128f / 255f)));
        }

        [Fact]
        public void CsvReaderKeepsQuotedCommasQuotesAndNewlines()
        {
            // Rows end in \r\n. The second row's quoted field holds a comma, doubled quotes that
            // each read back as one quote, and a bare \n that stays inside the field. The header
            // counts as row 0, so there are three rows in all.
            TextAsset csv = new TextAsset("key,english\r\nhello,\"Hi, \"\"you\"\"\nthere\"\r\nbye,Bye\r\n");
            List<string[]> rows = new List<string[]>();
            using (CsvReader reader = new CsvReader(csv))
            {
                rows.AddRange(reader.RowEnumerator);
            }

            Assert.Equal(3, rows.Count);
            Assert.Equal(new[] { "hello", "Hi, \"you\"\nthere" }, rows[1]);
            Assert.Equal(new[] { "bye", "Bye" }, rows[2]);
        }

        [Fact]
        public void RateLimitedSoundIsRefusedWithinItsInterval()
        {
            Player.OpenScene("scene1");

            // Same id and 0.5 interval each time. The call 10 runs after the first is expected to
            // be refused with null, and the one 40 runs after the first to be allowed again.
            AudioSource first = AudioController.Instance.PlaySoundAtLimitedFrequency("Click", 0.5f);
            Player.Run(10);
            AudioSource tooSoon = AudioController.Instance.PlaySoundAtLimitedFrequency("Click", 0.5f);
            Player.Run(30);
            AudioSource later = AudioController.Instance.PlaySoundAtLimitedFrequency("Click", 0.5f);

            Assert.NotNull(first);
            Assert.Null(tooSoon);
            Assert.NotNull(later);
        }

        [Fact]
        public void MusicEventReachesItsSubscriberWhenTheLoopPassesIt()
        {
            Player.OpenScene("scene1");
            // The track's EventID and the Koreography's name both match the loop id passed to
            // SetLoop. Its one event sits at sample 22050 with the text payload "cue", and is
            // expected to arrive once: not yet after 20 runs, but after 40.
            KoreographyTrack track = new KoreographyTrack { EventID = "final_theme" };
            track.AddEvent(new KoreographyEvent { StartSample = 22050, EndSample = 22050, Payload = new TextPayload { TextVal = "cue" } });
            Koreography koreography = new Koreography { name = "final_theme" };
            koreography.AddTrack(track);
            Koreographer.Instance.LoadKoreography(koreography);
            List<string> received = new List<string>();

            AudioController.Instance.SetLoop("final_theme");
            AudioController.Instance.SubscribeToMusicEvent(e => received.Add(e.GetTextValue()));
            Player.Run(20);
            Assert.Empty(received);
            Player.Run(20);

            Assert.Equal(new[] { "cue" }, received);
        }
    }
}
