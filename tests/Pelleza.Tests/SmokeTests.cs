using Xunit;

namespace Pelleza.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void SplashGoesOnToTheMainMenu()
        {
            using (GameDriver game = new GameDriver())
            {
                game.Tick();
                Assert.IsType<SplashScreen>(game.Top);

                game.StartToMainMenu();

                Assert.IsType<BackgroundScreen>(game.Screens[0]);
                Assert.True(game.Shows("Single Player"));
            }
        }
    }
}
