using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class SharedServicesTests : StandInTest
    {
        [Fact]
        public void HeldAsyncLoadActivatesOnlyWhenCompleted()
        {
            Player.OpenScene("splash_screen");
            SceneLoader.Initialize();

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
            Assert.Equal("<color=#FF000080>a</color>", TextColorUtil.ColorCharacter('a', new Color(1f, 0f, 0f, 128f / 255f)));
        }

        [Fact]
        public void CsvReaderKeepsQuotedCommasQuotesAndNewlines()
        {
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

            AudioSource first = AudioController.Instance.PlaySoundAtLimitedFrequency("Click", 0.5f);
            Player.Run(10);
            AudioSource tooSoon = AudioController.Instance.PlaySoundAtLimitedFrequency("Click", 0.5f);
            Player.Run(30);
            AudioSource later = AudioController.Instance.PlaySoundAtLimitedFrequency("Click", 0.5f);

            Assert.NotNull(first);
            Assert.Null(tooSoon);
            Assert.NotNull(later);
        }
    }
}
