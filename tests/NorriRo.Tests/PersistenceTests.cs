using System;
using System.IO;
using System.Linq;
using System.Reflection;
using NorriRo;
using UnityEngine;
using Xunit;

namespace NorriRo.Tests
{
    /// <summary>Saving and loading (PE1..PE7): the player file across a restart, the in-memory store across a reload.</summary>
    public class PersistenceTests
    {
        static TestGame Menu(TestGame game)
        {
            game.Run("click UIManager.ToggleTutorial", "wait 1.5");
            return game;
        }

        /// <summary>The scene's player, also while it is switched off after death.</summary>
        static PlayerBase Player => EngineHost.AllObjects().First(g => g.CompareTag("Player")).GetComponent<PlayerBase>();

        static MissionManager Missions => TestGame.Find<MissionManager>();

        static string SaveFile(TestGame game) => Path.Combine(game.SaveDir, "player.sav");

        static readonly FieldInfo DailyWindowEnd = typeof(ImmortalGameManager).GetField("dailyWindowEnd", BindingFlags.NonPublic | BindingFlags.Instance);

        [Theory]
        [InlineData(999, 1, 999, 1000, 0)]
        [InlineData(1000, 2, 0, 1200, 1)]
        [InlineData(2500, 3, 300, 1500, 2)]
        public void LevelUpsAndTheLoadoutSurviveARestart(int xp, int level, int exp, int maxExp, int tickets)
        {
            using var game = Menu(new TestGame());
            game.Player.IncreaseExp(xp);
            game.Run("click PlayerBase.RemoveAbility 0", "click PlayerBase.AddAbility HyperBeam", "wait 0.1");
            Assert.Equal((level, exp, maxExp, tickets), (Player.playerLvl, (int)Player.currentExp, (int)Player.maxExp, Player.lottoTicket));

            // A new launch rebuilds maxExp from the level; it must match what the level-ups gave.
            using var again = game.Restart();
            Assert.Equal(GameState.MainMenu, again.GameManager.currentGameState);
            Assert.Equal((level, exp, maxExp, tickets), (Player.playerLvl, (int)Player.currentExp, (int)Player.maxExp, Player.lottoTicket));
            Assert.Equal(new[] { "HyperBeam", "SpiralAssault", "MeteoricSlugs" },
                new[] { Player.lowTeir, Player.midTeir, Player.highTeir }.Select(a => a.name));
            Assert.Contains($"level {level}  exp {exp}/{maxExp}", again.Screen());
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AReloadKeepsThePlayerAndClearsTheRewardAndMultipliers()
        {
            using var game = Menu(new TestGame());
            game.Player.IncreaseExp(1500);
            game.Run("click GameManager.StartGame", "wait 0.5");
            ImmortalGameManager.GM.adWatched = true;
            ImmortalGameManager.GM.reward = InGameReward.EndMoney2x;
            ImmortalGameManager.GM.endMoneyMultipler = 2;
            ImmortalGameManager.GM.expMultipler = 2;

            game.Run("click GameManager.RestartLevel", "wait 0.1");
            Assert.False(ImmortalGameManager.GM.firstStartedUp);
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            Assert.Equal((2, 500f, 1200f, 1), (Player.playerLvl, Player.currentExp, Player.maxExp, Player.lottoTicket));
            Assert.False(ImmortalGameManager.GM.adWatched);
            Assert.Equal(InGameReward.None, ImmortalGameManager.GM.reward);
            Assert.Equal((1f, 1f), (ImmortalGameManager.GM.endMoneyMultipler, ImmortalGameManager.GM.expMultipler));
            Assert.False(TestGame.Find<TutorialManager>().enabled);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheHighScoreIsSavedOnlyWhenBeaten()
        {
            using var game = Menu(new TestGame());
            game.Run("click GameManager.StartGame", "wait 0.5");
            TestGame.Find<ScoreManager>().IncrementScore(40, false);
            game.Run("click PlayerBase.TakeDamage 5", "wait 1");
            Assert.Contains("HighScore=40", File.ReadAllText(SaveFile(game)));

            game.Run("key Fire1", "click UIManager.QuickHomeClick", "wait 1.5");
            Assert.Contains("HighScoreText: 40", game.Screen());
            game.Run("click GameManager.StartGame", "wait 0.5");
            TestGame.Find<ScoreManager>().IncrementScore(10, false);
            game.Run("click PlayerBase.TakeDamage 5", "wait 1");
            string screen = game.Screen();
            Assert.Contains("HighScoreText: 40", screen);
            Assert.DoesNotContain("NEW!", screen);
            Assert.Contains("HighScore=40", File.ReadAllText(SaveFile(game)));

            using var again = game.Restart();
            Assert.Contains("HighScoreText: 40", again.Screen());
            Assert.Empty(EngineHost.Exceptions);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TutorialProgressAndSettingsSurviveAReloadAndARestart(bool reloadFirst)
        {
            using var game = new TestGame();
            game.Run("click UIManager.ToggleSfx", "click UIManager.ToggleMusic", "click UIManager.ToggleVibrate");
            game.Run("axis 0 1", "wait 3", "key Fire1", "wait 2", "axis 0 0");
            Assert.True(TestGame.Find<TutorialManager>().movementTutorialFinished);
            if (reloadFirst)
            {
                game.Run("click GameManager.GoToMainMenu", "wait 0.5");
                Assert.True(TestGame.Find<TutorialManager>().movementTutorialFinished);
            }
            game.Run("click UIManager.ToggleHUDVisibility");

            using var again = game.Restart();
            TutorialManager tutorial = TestGame.Find<TutorialManager>();
            Assert.True(tutorial.enabled);
            Assert.Equal((true, false, false), (tutorial.movementTutorialFinished, tutorial.swipeTutorialFinished, tutorial.tapTutorialFinished));
            ImmortalGameManager gm = ImmortalGameManager.GM;
            Assert.Equal((false, false, false, false, true), (gm.SfxOn, gm.MusicOn, gm.VibrateOn, gm.HUDVisibility, gm.TutorialOn));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheDailyWindowRefreshesTheMissionsOnceAlsoOnALoadAfterIt()
        {
            using var game = Menu(new TestGame());
            Missions.dailyMission1.completed = true;
            DailyWindowEnd.SetValue(ImmortalGameManager.GM, DateTime.UtcNow.Ticks - 1);
            game.Run("wait 0.1");
            Assert.False(Missions.dailyMission1.completed);
            Assert.True(TestGame.Find<UIManager>().missionRefresh.activeSelf);
            Assert.InRange((long)DailyWindowEnd.GetValue(ImmortalGameManager.GM), DateTime.UtcNow.AddHours(23).Ticks, DateTime.UtcNow.AddHours(25).Ticks);

            Missions.dailyMission1.completed = true;
            game.Run("wait 0.5");
            Assert.True(Missions.dailyMission1.completed);

            // The window passes while the game is closed: the saved (completed) mission is dropped on load.
            DailyWindowEnd.SetValue(ImmortalGameManager.GM, DateTime.UtcNow.Ticks - 1);
            using var again = game.Restart();
            Assert.False(ImmortalGameManager.GM.dailyRefresh);
            Assert.DoesNotContain(new[] { Missions.dailyMission1, Missions.dailyMission2, Missions.dailyMission3 }, m => m.completed);
            Assert.True(TestGame.Find<UIManager>().missionRefresh.activeSelf);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void MissionsAreKeptAcrossARestart()
        {
            using var game = Menu(new TestGame());
            Missions.dailyMission2.completed = true;
            string[] ids = { Missions.dailyMission1.missionID, Missions.dailyMission2.missionID, Missions.dailyMission3.missionID };

            using var again = game.Restart();
            Assert.Equal(ids, new[] { Missions.dailyMission1.missionID, Missions.dailyMission2.missionID, Missions.dailyMission3.missionID });
            Assert.True(Missions.dailyMission2.completed);
            Assert.False(TestGame.Find<UIManager>().missionRefresh.activeSelf);
        }

        [Fact]
        public void ResetReturnsToAFreshMenuAndStaysResetAfterARestart()
        {
            using var game = Menu(new TestGame());
            game.Player.IncreaseExp(2500);
            game.Run("click GameManager.StartGame", "wait 0.5", "click GameManager.GoToMainMenu", "wait 1.5");
            Assert.True(File.Exists(SaveFile(game)));

            game.Run("click GameManager.ResetPlayerProgression", "wait 1.5");
            Assert.False(File.Exists(SaveFile(game)));
            Assert.Equal(GameState.MainMenu, game.GameManager.currentGameState);
            Assert.Contains("HighScoreText: 0", game.Screen());
            Assert.Contains("level 1  exp 0/1000", game.Screen());
            Assert.Equal((0, 0, 1), (Player.lottoTicket, Player.ownedShipsInfo.currentShip, Player.ownedShipsInfo.ownedShipCount));
            Assert.True(ImmortalGameManager.GM.TutorialOn);
            Assert.True(TestGame.Find<TutorialManager>().enabled);
            Assert.True(TestGame.Find<UIManager>().missionRefresh.activeSelf);
            Assert.False(ImmortalGameManager.GM.resetPlayer);
            Assert.False(ImmortalGameManager.GM.dailyRefresh);

            // Play again after the reset starts a run, like any other.
            game.Run("click UIManager.ToggleTutorial", "click GameManager.StartGame", "wait 0.2", "click GameManager.RestartLevel", "wait 0.2");
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);

            using var again = game.Restart();
            Assert.Contains("level 1  exp 0/1000", again.Screen());
            Assert.Equal(0, Player.lottoTicket);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ALotteryRollAndAnEquipWriteTheFileAndTheShipIsLoadedAfterARestart()
        {
            using var game = Menu(new TestGame());
            game.Player.IncreaseExp(1000);
            Assert.False(File.Exists(SaveFile(game)));
            game.Run("click UIManager.ToggleLottoShop", "wait 1", "click ShopLotteryUIManager.ShipButtonPressed", "wait 6");
            string[] lines = File.ReadAllLines(SaveFile(game));
            Assert.Contains("LottoTicket=0", lines);
            Assert.Contains("OwnedShipCount=2", lines);
            Assert.Contains("Ship=n0r1r0s04\tTrue\t1", lines);      // seed 1 wins ship 3

            File.Delete(SaveFile(game));
            game.Run("click UIManager.ToggleLottoShop", "wait 1", "click UIManager.ToggleUIElement ShipShopUI", "wait 1",
                "click ShopUIManager.ToggleNext", "wait 1", "click ShopUIManager.ToggleNext", "wait 1", "click ShopUIManager.ToggleNext", "wait 1",
                "click ShopUIManager.ShipButtonPressed");
            Assert.Contains("CurrentShip=3", File.ReadAllLines(SaveFile(game)));

            using var again = game.Restart();
            Assert.Equal(3, Player.ownedShipsInfo.currentShip);
            Assert.Contains("ShipCountText: 2/6", again.Screen());
            GameManager gm = again.GameManager;
            Assert.Equal(new[] { gm.shipListRef.transform.GetChild(3).name },
                gm.exhaustList.GetComponentsInChildren<ParticleSystem>().Select(p => p.name));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheKeptObjectStaysSingleAcrossLoads()
        {
            using var game = Menu(new TestGame());
            GameObject first = EngineHost.AllObjects().Single(g => g.name == "MusicPlayer");
            game.Run("click GameManager.StartGame", "wait 0.2", "click GameManager.RestartLevel", "wait 0.2",
                "click GameManager.GoToMainMenu", "wait 0.2");
            Assert.Equal(new[] { first }, EngineHost.AllObjects().Where(g => g.name == "MusicPlayer" && g.activeSelf));
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
