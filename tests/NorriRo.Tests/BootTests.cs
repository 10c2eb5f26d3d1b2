/*
 * A fresh TestGame opens in MainMenu with the menu on screen, and one second of forward steering
 * moves the game into the Game state.
 */
using Xunit;

namespace NorriRo.Tests
{
    public class BootTests
    {
        [Fact]
        public void ColdStartShowsTheMenuAndSteeringStartsARun()
        {
            using var game = new TestGame();
            Assert.Equal(GameState.MainMenu, game.GameManager.currentGameState);
            Assert.Contains("MainMenu", game.Screen());

            game.Run("axis 0 1", "wait 1");
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            Assert.Empty(UnityEngine.EngineHost.Exceptions);
        }
    }
}
