using Xunit;

namespace Tests
{
    public class SmokeTest
    {
        [Fact]
        public void HostingShowsTheSpawnChoice()
        {
            var game = Game.Hosted();
            Assert.Contains("[Canvas/SpawnCanvas/ReadyButton] Ready", game.Screen());
        }
    }
}
