/*
 * Plays whole runs from the menu with scripted commands: start, pause and resume, death, the end
 * screen's XP payout over two taps, the ad reward, and the ways back home. Each test starts from
 * Play.Menu, with the tutorial off and the menu faded in. Time moves only through wait commands,
 * so every timed check depends on those waits matching the game's timers. Screen() returns a text
 * dump: its first line holds the state and time scale, its second line lists the active panels,
 * and later lines are name: text pairs that tests match as substrings.
 */
using System.IO;
using System.Linq;
using Cinemachine;
using NorriRo;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

namespace NorriRo.Tests
{
    /// <summary>Run flow (RF1..RF9), the end screen's XP, the high score mark and the ad reward (AD1, AD2).</summary>
    public class RunFlowTests
    {
        /// <summary>
        /// Splits the second dump line on spaces, so panel checks match whole panel names.
        /// </summary>
        static string[] Panels(string screen) => screen.Split('\n')[1].Split(' ');

        [Fact]
        public void TheStartButtonBeginsARun()
        {
            using var game = Play.Menu();
            // StartGame plus half a second puts the run in the Game state.
            game.Run("click GameManager.StartGame", "wait 0.5");
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            string[] panels = Panels(game.Screen());
            Assert.Contains("gameUI", panels);
            Assert.Contains("abilityUI", panels);
            Assert.DoesNotContain("startUI", panels);
            Assert.NotEmpty(TestGame.Tagged("EnemyObject").GetComponentsInChildren<EnemyBase>());
            // Passing true includes disabled cameras. The first camera must be on and the second
            // off once the run starts.
            CinemachineVirtualCamera[] cams = TestGame.Tagged("CinemachinePool").GetComponentsInChildren<CinemachineVirtualCamera>(true);
            Assert.True(cams[0].enabled);
            Assert.False(cams[1].enabled);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void PauseFreezesAndResumeCountsDown()
        {
            // The same Cancel key both pauses and, pressed again, starts the resume countdown.
            const string pause = "key Cancel";
            using var game = Play.Menu();
            game.Run("click GameManager.StartGame", "wait 0.5", pause, "wait 0.5");
            string screen = game.Screen();
            // Pausing sets the time scale to 0.
            Assert.StartsWith("state Pause  timeScale 0", screen);
            Assert.Contains("PausedText: PAUSED", screen);

            game.Run(pause, "wait 0.5");
            // Half a second after resuming, the countdown reads 3, and a second later it reads 2.
            Assert.Contains("UnPauseCountDownText: 3", game.Screen());
            game.Run("wait 1");
            Assert.Contains("UnPauseCountDownText: 2", game.Screen());
            // After 1.6 s more, the game is back at time scale 1 and the unpause panel is gone.
            game.Run("wait 1.6");
            screen = game.Screen();
            Assert.StartsWith("state Game  timeScale 1", screen);
            Assert.DoesNotContain("unPauseUI", Panels(screen));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void DeathShowsTheEndScreenWithTheNewHighScoreAndCountsTheScoreUp()
        {
            using var game = Play.Menu();
            game.Run("click GameManager.StartGame", "wait 0.5");
            // DieWithScore adds 40 through the ScoreManager, then deals 5 damage; the end screen
            // is checked half a second later.
            Play.DieWithScore(game, 40);
            string screen = game.Screen();
            Assert.StartsWith("state EndGame", screen);
            Assert.Contains("endGameUI", Panels(screen));
            Assert.Contains("HighScoreText: 40", screen);
            Assert.Contains("NewHighScore: NEW!", screen);
            // The first start always offers the ad, with its countdown running.
            Assert.Contains("AdCountDown: 5", screen);
            // Two seconds take the ad countdown from 5 to 3, one per second.
            game.Run("wait 2");
            screen = game.Screen();
            Assert.Contains("AdCountDown: 3", screen);
            // The end panel's own counter (EndGameManager) has counted the score up, one a fixed step.
            Assert.Contains("EndCurrentScore: 40\n", screen);
            Assert.Contains("ScorePercent: 40%", screen);
            Assert.Contains("EndLevelText: Lv. 1", screen);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheFirstTapDepositsTheXpWithItsLevelUpAndTheSecondPaysTheRestAndRestarts()
        {
            using var game = Play.Menu();
            // Adds 950 exp before the run. The score of 2000 later pays 1000 XP (see the
            // EndScoreText check), so 1950 passes level 2's 1000 and leaves 950 of the new 1200.
            game.Player.IncreaseExp(950);
            game.Run("click GameManager.StartGame", "wait 0.5");
            Play.DieWithScore(game, 2000);
            game.Run("wait 4");
            // After 4 s the end text shows the XP still to be paid in.
            Assert.Contains("EndScoreText: 2000 -> (1000XP)", game.Screen());

            // The first tap deposits the XP and shows the exits: the ad button hides, level 2 is
            // reached with one ticket, and exp is still partway through being counted in.
            game.Run("key Fire1", "wait 3");
            string screen = game.Screen();
            Assert.Contains("playAgainButton", Panels(screen));
            Assert.False(Play.UI.adButton.gameObject.activeSelf);
            PlayerBase p = game.Player;
            Assert.Equal((2, 1200f, 1), (p.playerLvl, p.maxExp, p.lottoTicket));
            Assert.InRange(p.currentExp, 1, 949);                            // still being counted in
            Assert.Contains("EndLvlUpText: LEVEL UP!", screen);
            Assert.Contains("EndLvlText: LV: 2", screen);
            // The expected percentage is computed from the player's live values and truncated to
            // an int, so it matches wherever the count-in has got to.
            Assert.Contains($"EndXpBarText: {(int)(p.currentExp / p.maxExp * 100)}%", screen);

            // The second tap pays in the rest and restarts: exp is exactly 950 of 1200, the level
            // and ticket are unchanged, and the score is back to 0.
            game.Run("key Fire1", "wait 0.5");
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            Assert.Equal((2, 950f, 1200f, 1), (game.Player.playerLvl, game.Player.currentExp, game.Player.maxExp, game.Player.lottoTicket));
            Assert.Equal(0, game.Player.score);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void WithoutTheAdOfferTheXpIsPaidOnce()
        {
            using var game = Play.Menu();
            // After a reload the offer is rolled (the first start always offers it); this scene never offers it.
            game.Run("click GameManager.GoToMainMenu", "wait 1.5");
            // With the offer chance at 0 on the reloaded scene, death shows the skip button
            // instead of the ad.
            Play.UI.adSpawnPercentage = 0;
            game.Run("click GameManager.StartGame", "wait 0.5");
            Play.DieWithScore(game, 200);
            game.Run("wait 1");
            Assert.Contains("skipButton", Panels(game.Screen()));
            // A score of 200 is worth 100 XP, and one second in only part of it has been counted.
            Assert.InRange(game.Player.currentExp, 1, 99);

            // The count is paid in by itself; the first tap then only shows the exits.
            game.Run("key Fire1", "wait 3");
            // Once the count finishes, 0 XP is left to show and exp is exactly 100. The restart
            // tap then adds nothing.
            Assert.Contains("EndScoreText: 200 -> (0XP)", game.Screen());
            Assert.Equal(100, game.Player.currentExp);
            game.Run("key Fire1", "wait 0.5");
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            Assert.Equal(100, game.Player.currentExp);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void WatchingTheAdDoublesTheXpAndTapsWaitForIt()
        {
            using var game = Play.Menu();
            game.Run("click GameManager.StartGame", "wait 0.5");
            Play.DieWithScore(game, 100);
            // ShowAd must leave the ad showing, and the reward text names the doubled XP.
            game.Run("click UIManager.ShowAd", "wait 0.5");
            Assert.True(Advertisement.isShowing);
            Assert.Contains("AdWatchText: REWARD: [Double the XP]", game.Screen());

            // A tap while the ad is up is ignored: the ad button stays and the play-again exit
            // does not appear.
            game.Run("key Fire1", "wait 0.2");
            Assert.True(Play.UI.adButton.gameObject.activeSelf);
            Assert.DoesNotContain("playAgainButton", Panels(game.Screen()));

            // The countdown (about 6 s, +1 s after the reward) deposits by itself, then 1 XP a frame.
            game.Run("wait 11");
            // A score of 100 is worth 50 XP. Doubled by the reward, it pays in the full 100 within
            // 11 s.
            Assert.Contains("EndScoreText: 100 -> (0XP)", game.Screen());
            Assert.Equal(100, game.Player.currentExp);

            game.Run("key Fire1", "wait 0.5");
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            Assert.Equal(100, game.Player.currentExp);
            // After the restart, the money multiplier is back at 1 and adWatched is false, so the
            // next run pays normally.
            Assert.Equal(1, ImmortalGameManager.GM.endMoneyMultipler);
            Assert.False(ImmortalGameManager.GM.adWatched);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void OneTapOnASlowFrameOnlyDepositsAndTheRestIsTheScoresXp()
        {
            using var game = Play.Menu();
            game.Run("click GameManager.StartGame", "wait 0.5");
            // The 300 currency is there to show that the deposit ignores currency and pays from
            // the score.
            game.Player.currency = 300;
            Play.DieWithScore(game, 40);
            float exp = game.Player.currentExp;
            // The deposit is clicked directly, before any tap.
            game.Run("click EndGameManager.DepositeRestOfCurrency");
            Assert.Equal(exp + 20, game.Player.currentExp);            // 40 / 2, not the 300 held

            // Fire1 is held for a single 0.05 s frame that spans two fixed steps. The end screen
            // must count it as one tap: it shows the exits and stays in EndGame rather than also
            // restarting.
            EngineHost.SetButton("Fire1", true);
            EngineHost.Step(0.05f);                                     // a slow frame: two fixed steps
            EngineHost.SetButton("Fire1", false);
            game.Run("wait 0.5");
            Assert.Equal(GameState.EndGame, game.GameManager.currentGameState);
            Assert.Contains("playAgainButton", Panels(game.Screen()));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HomeReloadsOntoTheMenuKeepingProgress(bool fromPause)
        {
            using var game = Play.Menu();
            game.Run("click GameManager.StartGame", "wait 0.5");
            if (fromPause)
            {
                game.Player.IncreaseExp(50);
                game.Run("key Cancel", "wait 0.2", "click GameManager.GoToMainMenu", "wait 0.5");
            }
            else
            {
                Play.DieWithScore(game, 100);
                game.Run("key Fire1", "click UIManager.QuickHomeClick", "wait 0.5");
            }
            // Two more seconds let the reload finish and the menu come up.
            game.Run("wait 2");
            string screen = game.Screen();
            Assert.StartsWith("state MainMenu  timeScale 1", screen);
            Assert.Contains("startUI", Panels(screen));
            Assert.Equal(50, game.Player.currentExp);
            // back2MainMenu is cleared once the menu is back.
            Assert.False(ImmortalGameManager.GM.back2MainMenu);

            // Steering up from the menu starts a run, and the ship is moving.
            game.Run("axis 0 1", "wait 0.5");
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            Assert.NotEqual(Vector3.zero, game.Player.GetComponent<Rigidbody>().velocity);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AMenuPanelOpensOverTheMenuAndAfterDeathClosesBackToTheEndScreen()
        {
            using var game = Play.Menu();
            // ToggleUIElement with a panel name opens that panel over the menu background, hides
            // MenuUI and turns ship control off; the same call closes it again.
            game.Run("click UIManager.ToggleUIElement ShipShopUI", "wait 1.5");
            string[] panels = Panels(game.Screen());
            Assert.Contains("shipShopUI", panels);
            Assert.Contains("menuBackgroundUI", panels);
            Assert.DoesNotContain("MenuUI", panels);
            Assert.False(game.Player.GetComponent<PlayerMovement>().isControlOn);

            game.Run("click UIManager.ToggleUIElement ShipShopUI", "wait 1.5");
            panels = Panels(game.Screen());
            Assert.DoesNotContain("shipShopUI", panels);
            Assert.Contains("MenuUI", panels);
            Assert.True(game.Player.GetComponent<PlayerMovement>().isControlOn);

            game.Run("click GameManager.StartGame", "wait 0.5");
            Play.DieWithScore(game, 10);
            // After death, opening the panel hides the end screen, and closing it brings the end
            // screen back.
            game.Run("click UIManager.ToggleUIElement ShipShopUI", "wait 0.2");
            Assert.DoesNotContain("endGameUI", Panels(game.Screen()));
            game.Run("click UIManager.ToggleUIElement ShipShopUI", "wait 0.2");
            Assert.Contains("endGameUI", Panels(game.Screen()));
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
