/*
 * Checks what the game keeps across a restart, which is a new launch reading the same save file,
 * and across a reload, which is a scene change within one launch. The areas covered are level, exp
 * and loadout, the high score, tutorial progress, the daily mission window, a full reset and the
 * single kept music player. Tests script input through game.Run and use Restart to launch again on
 * the same save. Some read the save file directly to see what was written.
 */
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
        /// <summary>
        /// A reflection handle on the private instance field dailyWindowEnd. The daily-window test
        /// writes a past tick count into it to end the window early, then reads it back to check
        /// the next end.
        /// </summary>
        static readonly FieldInfo DailyWindowEnd = typeof(ImmortalGameManager).GetField("dailyWindowEnd", BindingFlags.NonPublic | BindingFlags.Instance);

        [Fact]
        public void LevelUpsAndTheLoadoutSurviveARestart()
        {
            // Traced from the expected values: level 1 needs 1000, which leaves 1500 of the 2500;
            // level 2 needs 1200, which leaves 300 at level 3 with 1500 needed. That is one ticket
            // per level-up, so 2.
            const int xp = 2500, level = 3, exp = 300, maxExp = 1500, tickets = 2;
            using var game = Play.Menu();
            game.Player.IncreaseExp(xp);
            // The loadout change swaps the slot-0 ability for HyperBeam, which must come back as
            // lowTeir while the other two tiers stay as they were.
            game.Run("click PlayerBase.RemoveAbility 0", "click PlayerBase.AddAbility HyperBeam", "wait 0.1");
            Assert.Equal((level, exp, maxExp, tickets), (game.Player.playerLvl, (int)game.Player.currentExp, (int)game.Player.maxExp, game.Player.lottoTicket));

            // A new launch rebuilds maxExp from the level; it must match what the level-ups gave.
            using var again = game.Restart();
            Assert.Equal(GameState.MainMenu, again.GameManager.currentGameState);
            Assert.Equal((level, exp, maxExp, tickets), (again.Player.playerLvl, (int)again.Player.currentExp, (int)again.Player.maxExp, again.Player.lottoTicket));
            Assert.Equal(new[] { "HyperBeam", "SpiralAssault", "MeteoricSlugs" },
                new[] { again.Player.lowTeir, again.Player.midTeir, again.Player.highTeir }.Select(a => a.name));
            Assert.Contains($"level {level}  exp {exp}/{maxExp}", again.Screen());
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AReloadKeepsThePlayerAndClearsTheRewardAndMultipliers()
        {
            using var game = Play.Menu();
            // 1500 exp gives level 2 with 500 of 1200 and one ticket, the values the reload must
            // keep.
            game.Player.IncreaseExp(1500);
            game.Run("click GameManager.StartGame", "wait 0.5");
            // The ad flag, reward and both multipliers are set by hand during the run.
            // RestartLevel must reset them to none and 1 while the player's progress stays.
            ImmortalGameManager.GM.adWatched = true;
            ImmortalGameManager.GM.reward = InGameReward.EndMoney2x;
            ImmortalGameManager.GM.endMoneyMultipler = 2;
            ImmortalGameManager.GM.expMultipler = 2;

            game.Run("click GameManager.RestartLevel", "wait 0.1");
            Assert.False(ImmortalGameManager.GM.firstStartedUp);
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            Assert.Equal((2, 500f, 1200f, 1), (game.Player.playerLvl, game.Player.currentExp, game.Player.maxExp, game.Player.lottoTicket));
            Assert.False(ImmortalGameManager.GM.adWatched);
            Assert.Equal(InGameReward.None, ImmortalGameManager.GM.reward);
            Assert.Equal((1f, 1f), (ImmortalGameManager.GM.endMoneyMultipler, ImmortalGameManager.GM.expMultipler));
            Assert.False(TestGame.Find<TutorialManager>().enabled);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// Starts a run, dies with the given score, then waits so the end screen is showing before
        /// the test reads it.
        /// </summary>
        static void RunAndDieWithScore(TestGame game, int score)
        {
            game.Run("click GameManager.StartGame", "wait 0.5");
            Play.DieWithScore(game, score);
            game.Run("wait 0.5");
        }

        [Fact]
        public void TheHighScoreIsSavedOnlyWhenBeaten()
        {
            // The saved best is 40, so a first run of 10 must leave the screen and the file at 40
            // with no NEW! label.
            using var game = Play.Launch(new[] { "TutorialOn=False", "HighScore=40" });
            game.Run("wait 1.5");
            Assert.Contains("HighScoreText: 40", game.Screen());
            RunAndDieWithScore(game, 10);
            string screen = game.Screen();
            Assert.Contains("HighScoreText: 40", screen);
            Assert.DoesNotContain("NEW!", screen);
            Assert.Contains("HighScore=40", File.ReadAllText(game.SaveFile));

            // Fire1 and QuickHomeClick go back to the menu for a second run. Its 50 beats the best
            // and must reach the file as well as the screen.
            game.Run("key Fire1", "click UIManager.QuickHomeClick", "wait 1.5");
            RunAndDieWithScore(game, 50);
            game.Run("wait 1");                                        // the end panel counts the 50 up first
            Assert.Contains("NewHighScore: NEW!", game.Screen());
            Assert.Contains("HighScore=50", File.ReadAllText(game.SaveFile));

            // The fresh launch reads 50 from the file.
            using var again = game.Restart();
            Assert.Contains("HighScoreText: 50", again.Screen());
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ANewBestIsKeptWhenTheEndScreenIsLeftAtOnce()
        {
            using var game = Play.Launch(new[] { "TutorialOn=False", "HighScore=15" });
            RunAndDieWithScore(game, 100);                             // the end panel counts the 100 up for 2 s
            Assert.Contains("NewHighScore: NEW!", game.Screen());
            // This key sequence reaches the menu in under a second, well before the 2 s count-up
            // ends, yet the 100 must still reach both the menu and the file.
            game.Run("key Fire1", "wait 0.1", "key Fire1", "wait 0.5", "key Cancel", "wait 0.2", "click GameManager.GoToMainMenu", "wait 2");
            Assert.Contains("HighScoreText: 100", game.Screen());
            Assert.Contains("HighScore=100", File.ReadAllText(game.SaveFile));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TutorialProgressSurvivesAReloadAndARestart(bool reloadFirst)
        {
            using var game = new TestGame();
            // Holding the axis up for 3 s and pressing Fire1 finishes only the movement part of
            // the tutorial.
            game.Run("axis 0 1", "wait 3", "key Fire1", "wait 2", "axis 0 0");
            Assert.True(TestGame.Find<TutorialManager>().movementTutorialFinished);
            // With reloadFirst, a trip to the main menu comes before the restart. Both paths must
            // end with the same tutorial flags.
            if (reloadFirst)
            {
                game.Run("click GameManager.GoToMainMenu", "wait 0.5");
                Assert.True(TestGame.Find<TutorialManager>().movementTutorialFinished);
            }

            using var again = game.Restart();
            TutorialManager tutorial = TestGame.Find<TutorialManager>();
            Assert.True(tutorial.enabled);
            // Only the movement flag is kept, and the tutorial is still on and enabled, so the
            // remaining steps run on the next launch.
            Assert.Equal((true, false, false), (tutorial.movementTutorialFinished, tutorial.swipeTutorialFinished, tutorial.tapTutorialFinished));
            Assert.True(ImmortalGameManager.GM.TutorialOn);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheDailyWindowRefreshesTheMissionsOnceAlsoOnALoadAfterIt()
        {
            using var game = Play.Menu();
            string[] picks = Play.Picks();
            Play.Missions.dailyMission1.completed = true;
            // Setting the end one tick into the past ends the window. One frame later the
            // completion is cleared and three distinct missions are redrawn. The new end must lie
            // 23 to 25 hours ahead, a band that allows for time passing during the test.
            DailyWindowEnd.SetValue(ImmortalGameManager.GM, DateTime.UtcNow.Ticks - 1);
            game.Run("wait 0.1");
            Assert.False(Play.Missions.dailyMission1.completed);
            Assert.NotEqual(picks, Play.Picks());
            Assert.Equal(3, Play.Picks().Select(p => p.Split(',')[0]).Distinct().Count());
            Assert.True(TestGame.Find<UIManager>().missionRefresh.activeSelf);
            Assert.InRange((long)DailyWindowEnd.GetValue(ImmortalGameManager.GM), DateTime.UtcNow.AddHours(23).Ticks, DateTime.UtcNow.AddHours(25).Ticks);

            // Completing again and waiting shows that the refresh happens once per window, not
            // every frame.
            Play.Missions.dailyMission1.completed = true;
            game.Run("wait 0.5");
            Assert.True(Play.Missions.dailyMission1.completed);

            // The window passes while the game is closed: the saved (completed) mission is dropped on load.
            DailyWindowEnd.SetValue(ImmortalGameManager.GM, DateTime.UtcNow.Ticks - 1);
            using var again = game.Restart();
            Assert.False(ImmortalGameManager.GM.dailyRefresh);
            Assert.DoesNotContain(Play.Dailies(), m => m.completed);
            Assert.True(TestGame.Find<UIManager>().missionRefresh.activeSelf);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ResetReturnsToAFreshMenuAndStaysResetAfterARestart()
        {
            using var game = Play.Menu();
            game.Player.IncreaseExp(2500);
            game.Run("click GameManager.StartGame", "wait 0.5", "click GameManager.GoToMainMenu", "wait 1.5");
            Assert.True(File.Exists(game.SaveFile));

            // The reset deletes the save file and must bring back a fresh menu: level 1 at 0 of
            // 1000, no tickets, ship 0, one owned ship, the tutorial on and the mission refresh
            // notice shown.
            game.Run("click GameManager.ResetPlayerProgression", "wait 1.5");
            Assert.False(File.Exists(game.SaveFile));
            Assert.Equal(GameState.MainMenu, game.GameManager.currentGameState);
            Assert.Contains("HighScoreText: 0", game.Screen());
            Assert.Contains("level 1  exp 0/1000", game.Screen());
            Assert.Equal((0, 0, 1), (game.Player.lottoTicket, game.Player.ownedShipsInfo.currentShip, game.Player.ownedShipsInfo.ownedShipCount));
            Assert.True(ImmortalGameManager.GM.TutorialOn);
            Assert.True(TestGame.Find<TutorialManager>().enabled);
            Assert.True(TestGame.Find<UIManager>().missionRefresh.activeSelf);
            Assert.False(ImmortalGameManager.GM.resetPlayer);
            Assert.False(ImmortalGameManager.GM.dailyRefresh);

            // Play again after the reset starts a run, like any other.
            game.Run("click UIManager.ToggleTutorial", "click GameManager.StartGame", "wait 0.2", "click GameManager.RestartLevel", "wait 0.2");
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);

            // After the restart the level is still 1 and there are no tickets, so no progress from
            // before the reset comes back.
            using var again = game.Restart();
            Assert.Contains("level 1  exp 0/1000", again.Screen());
            Assert.Equal(0, again.Player.lottoTicket);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheKeptMusicPlayerStaysSingleAcrossLoadsAndTheMusicSettingReachesIt()
        {
            using var game = Play.Menu();
            // Single fails if there is not exactly one MusicPlayer at the first menu.
            GameObject first = EngineHost.AllObjects().Single(g => g.name == "MusicPlayer");
            game.Run("click GameManager.StartGame", "wait 0.2", "click GameManager.RestartLevel", "wait 0.2",
                "click GameManager.GoToMainMenu", "wait 0.2");
            // After three scene changes only the first object is active, though inactive copies
            // with that name may exist.
            Assert.Equal(new[] { first }, EngineHost.AllObjects().Where(g => g.name == "MusicPlayer" && g.activeSelf));
            Assert.Same(first.GetComponent<AudioSource>(), TestGame.Find<SoundManager>().musicSource);   // the music setting reaches it
            // Each ToggleMusic flips mute on the kept AudioSource, first on and then off again.
            game.Run("click UIManager.ToggleMusic");
            Assert.True(first.GetComponent<AudioSource>().mute);
            game.Run("click UIManager.ToggleMusic");
            Assert.False(first.GetComponent<AudioSource>().mute);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
