/*
 * Checks that a fresh game shows TelvaRiaScene and then TitleScene as the top scene, and that
 * Global.GameData is set by then.
 */
using Xunit;

namespace IonBall.Tests
{
    public class StartTests
    {
        [Fact]
        public void GameStartsThroughTheLogoToTheTitleScene()
        {
            using (GameRunner runner = new GameRunner())
            {
                runner.RunUntil(() => runner.Top<TelvaRiaScene>() != null);
                runner.RunUntil(() => runner.Top<TitleScene>() != null);
                Assert.NotNull(Global.GameData);
            }
        }
    }
}
