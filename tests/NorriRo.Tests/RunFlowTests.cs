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
        /// <summary>A launch on the menu with the tutorial switched off.</summary>
        static TestGame Menu()
        {
            TestGame game = new TestGame();
            game.Run("click UIManager.ToggleTutorial", "wait 1.5");
            return game;
        }

        /// <summary>Scores through the ScoreManager, then dies; the end screen is up half a second later.</summary>
        static void DieWithScore(TestGame game, int score)
        {
            TestGame.Find<ScoreManager>().IncrementScore(score, false);
            game.Run("click PlayerBase.TakeDamage 5", "wait 0.5");
        }

        static string[] Panels(string screen) => screen.Split('\n')[1].Split(' ');

        static UIManager UI => TestGame.Find<UIManager>();

        /// <summary>The scene's player, also while it is switched off after death.</summary>
        static PlayerBase Player => EngineHost.AllObjects().First(g => g.CompareTag("Player")).GetComponent<PlayerBase>();

        [Fact]
        public void ColdStartWithoutSaveShowsTheMenuWithDefaults()
        {
            using var game = new TestGame();
            string screen = game.Screen();
            Assert.False(File.Exists(Path.Combine(game.SaveDir, "player.sav")));
            Assert.StartsWith("state MainMenu  timeScale 1", screen);
            Assert.Contains("startUI", Panels(screen));
            Assert.Contains("HighScoreText: 0", screen);
            Assert.Contains("player: health 3  score 0  currency 0  level 1  exp 0/1000", screen);
            Assert.Equal(new[] { "AutoClapBack", "SpiralAssault", "MeteoricSlugs" },
                new[] { Player.lowTeir, Player.midTeir, Player.highTeir }.Select(a => a.name));
            Assert.True(UI.startButton.interactable);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AnEmptyTierSlotKeepsTheStartButtonOff()
        {
            using var game = Menu();
            game.Run("click PlayerBase.RemoveAbility 1", "wait 0.1");
            Assert.False(UI.startButton.interactable);
            game.Run("click PlayerBase.AddAbility HyperBeam", "wait 0.1");
            Assert.True(UI.startButton.interactable);
            Assert.Equal("HyperBeam", Player.midTeir.name);
        }

        [Theory]
        [InlineData("axis 0 1")]
        [InlineData("click GameManager.StartGame")]
        public void StartingFromTheMenuBeginsARun(string start)
        {
            using var game = Menu();
            game.Run(start, "wait 0.5");
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            string[] panels = Panels(game.Screen());
            Assert.Contains("gameUI", panels);
            Assert.Contains("abilityUI", panels);
            Assert.DoesNotContain("startUI", panels);
            Assert.NotEmpty(TestGame.Tagged("EnemyObject").GetComponentsInChildren<EnemyBase>());
            CinemachineVirtualCamera[] cams = TestGame.Tagged("CinemachinePool").GetComponentsInChildren<CinemachineVirtualCamera>(true);
            Assert.True(cams[0].enabled);
            Assert.False(cams[1].enabled);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Theory]
        [InlineData("key Cancel")]
        [InlineData("click GameManager.PauseGame")]
        public void PauseFreezesAndResumeCountsDown(string pause)
        {
            using var game = Menu();
            game.Run("click GameManager.StartGame", "wait 0.5", pause, "wait 0.5");
            string screen = game.Screen();
            Assert.StartsWith("state Pause  timeScale 0", screen);
            Assert.Contains("PausedText: PAUSED", screen);

            game.Run(pause, "wait 0.5");
            Assert.Contains("UnPauseCountDownText: 3", game.Screen());
            game.Run("wait 1");
            Assert.Contains("UnPauseCountDownText: 2", game.Screen());
            game.Run("wait 1.5");
            screen = game.Screen();
            Assert.StartsWith("state Game  timeScale 1", screen);
            Assert.DoesNotContain("unPauseUI", Panels(screen));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void DeathShowsTheEndScreenWithTheNewHighScore()
        {
            using var game = Menu();
            game.Run("click GameManager.StartGame", "wait 0.5");
            DieWithScore(game, 40);
            string screen = game.Screen();
            Assert.StartsWith("state EndGame", screen);
            Assert.Contains("endGameUI", Panels(screen));
            Assert.Contains("HighScoreText: 40", screen);
            Assert.Contains("NewHighScore: NEW!", screen);
            // The first start always offers the ad, with its countdown running.
            Assert.Contains("AdCountDown: 5", screen);
            game.Run("wait 2");
            Assert.Contains("AdCountDown: 3", game.Screen());
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheFirstTapDepositsTheXpAndTheSecondRestarts()
        {
            using var game = Menu();
            game.Run("click GameManager.StartGame", "wait 0.5");
            DieWithScore(game, 1000);
            game.Run("wait 2.5");
            Assert.Contains("EndScoreText: 1000 -> (500XP)", game.Screen());

            game.Run("key Fire1", "wait 1");
            string[] panels = Panels(game.Screen());
            Assert.Contains("playAgainButton", panels);
            Assert.False(UI.adButton.gameObject.activeSelf);
            Assert.InRange(Player.currentExp, 1, 499);

            game.Run("key Fire1", "wait 0.5");
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            Assert.Equal(500, Player.currentExp);
            Assert.Equal(0, Player.score);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void APayoutPastMaxExpShowsTheLevelUp()
        {
            using var game = Menu();
            UI.exchangeSpeed = 100;
            game.Run("click GameManager.StartGame", "wait 0.5");
            DieWithScore(game, 2400);
            game.Run("wait 3", "key Fire1", "wait 3");
            string screen = game.Screen();
            Assert.Contains("EndLvlUpText: LEVEL UP!", screen);
            Assert.Contains("EndLvlText: LV: 2", screen);
            Assert.Contains("EndXpBarText: 16%", screen);      // 200 / 1200
            Assert.Equal((2, 200f, 1200f, 1), (Player.playerLvl, Player.currentExp, Player.maxExp, Player.lottoTicket));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void WithoutTheAdOfferTheXpIsPaidOnce()
        {
            using var game = Menu();
            // After a reload the offer is rolled (the first start always offers it); this scene never offers it.
            game.Run("click GameManager.GoToMainMenu", "wait 1.5");
            UI.adSpawnPercentage = 0;
            game.Run("click GameManager.StartGame", "wait 0.5");
            DieWithScore(game, 200);
            game.Run("wait 1");
            Assert.Contains("skipButton", Panels(game.Screen()));
            Assert.InRange(Player.currentExp, 1, 99);

            // The count is paid in by itself; the first tap then only shows the exits.
            game.Run("key Fire1", "wait 3");
            Assert.Contains("EndScoreText: 200 -> (0XP)", game.Screen());
            Assert.Equal(100, Player.currentExp);
            game.Run("key Fire1", "wait 0.5");
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            Assert.Equal(100, Player.currentExp);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void WatchingTheAdDoublesTheXpAndTapsWaitForIt()
        {
            using var game = Menu();
            game.Run("click GameManager.StartGame", "wait 0.5");
            DieWithScore(game, 100);
            game.Run("click UIManager.ShowAd", "wait 0.5");
            Assert.True(Advertisement.isShowing);
            Assert.Contains("AdWatchText: REWARD: [Double the XP]", game.Screen());

            game.Run("key Fire1", "wait 0.2");
            Assert.True(UI.adButton.gameObject.activeSelf);
            Assert.DoesNotContain("playAgainButton", Panels(game.Screen()));

            // The countdown (about 6 s, +1 s after the reward) deposits by itself, then 1 XP a frame.
            game.Run("wait 11");
            Assert.Contains("EndScoreText: 100 -> (0XP)", game.Screen());
            Assert.Equal(100, Player.currentExp);

            game.Run("key Fire1", "wait 0.5");
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            Assert.Equal(100, Player.currentExp);
            Assert.Equal(1, ImmortalGameManager.GM.endMoneyMultipler);
            Assert.False(ImmortalGameManager.GM.adWatched);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HomeReloadsOntoTheMenuKeepingProgress(bool fromPause)
        {
            using var game = Menu();
            game.Run("click GameManager.StartGame", "wait 0.5");
            if (fromPause)
            {
                Player.IncreaseExp(50);
                game.Run("key Cancel", "wait 0.2", "click GameManager.GoToMainMenu", "wait 0.5");
            }
            else
            {
                DieWithScore(game, 100);
                game.Run("key Fire1", "click UIManager.QuickHomeClick", "wait 0.5");
            }
            game.Run("wait 2");
            string screen = game.Screen();
            Assert.StartsWith("state MainMenu  timeScale 1", screen);
            Assert.Contains("startUI", Panels(screen));
            Assert.Equal(50, Player.currentExp);
            Assert.False(ImmortalGameManager.GM.back2MainMenu);

            game.Run("axis 0 1", "wait 0.5");
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            Assert.NotEqual(Vector3.zero, Player.GetComponent<Rigidbody>().velocity);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AMenuPanelOpensOverTheMenuAndAfterDeathClosesBackToTheEndScreen()
        {
            using var game = Menu();
            game.Run("click UIManager.ToggleUIElement ShipShopUI", "wait 1.5");
            string[] panels = Panels(game.Screen());
            Assert.Contains("shipShopUI", panels);
            Assert.Contains("menuBackgroundUI", panels);
            Assert.DoesNotContain("MenuUI", panels);
            Assert.False(Player.GetComponent<PlayerMovement>().isControlOn);

            game.Run("click UIManager.ToggleUIElement ShipShopUI", "wait 1.5");
            panels = Panels(game.Screen());
            Assert.DoesNotContain("shipShopUI", panels);
            Assert.Contains("MenuUI", panels);
            Assert.True(Player.GetComponent<PlayerMovement>().isControlOn);

            game.Run("click GameManager.StartGame", "wait 0.5");
            DieWithScore(game, 10);
            game.Run("click UIManager.ToggleUIElement ShipShopUI", "wait 0.2");
            Assert.DoesNotContain("endGameUI", Panels(game.Screen()));
            game.Run("click UIManager.ToggleUIElement ShipShopUI", "wait 0.2");
            Assert.Contains("endGameUI", Panels(game.Screen()));
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
