using System.IO;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class StartTests : StandInTest
    {
        [Fact]
        public void HostRunsAComponentFrameByFrameWithTheInputGiven()
        {
            Host.Scenes.Open(Host.Scenes.FindComponentType("BetaEndScreen"), "BetaEndScreen", new string[0]);

            Host.Program.RunInput(new StringReader("\n\nSpace\n"));

            Assert.Equal(3, UnityEngine.Time.frameCount);
            Assert.Single(ApplicationRecord.OpenedUrls);
        }
    }
}
