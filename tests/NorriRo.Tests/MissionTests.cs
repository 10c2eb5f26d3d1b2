/*
 * Drives the game through a test harness to check the daily missions: which three are picked and
 * kept, how kill, survive and no-ability missions count or fail, how the tracked mission is marked
 * and shown, and how completion, rewards and save lines behave across reloads and restarts. Most
 * tests launch on a save built by Saved, whose three Mission= lines fill slots 1 to 3 in order.
 * They then script input through game.Run commands and read state back through Daily(n), the UI
 * objects and the screen text. Every test ends by checking that the engine host recorded no
 * exceptions.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace NorriRo.Tests
{
    /// <summary>Daily missions (MI1-MI8), their targets per difficulty and their save lines.</summary>
    public class MissionTests
    {
        /// <summary>
        /// Slots are numbered from 1, so Daily(1) is element 0 of Play.Dailies() and Daily(3) is
        /// element 2.
        /// </summary>
        static MissionBase Daily(int n) => Play.Dailies()[n - 1];

        /// <summary>A launch on a save that holds these three mission lines (id,letter,completed,rewardsAccepted).</summary>
        static TestGame Saved(params string[] missions) =>
            Play.Launch(new[] { "TutorialOn=False", "DailyWindowEnd=" + long.MaxValue }.Concat(missions.Select(m => "Mission=" + m)));

        /// <summary>Starts a run (the saves above have the tutorial off).</summary>
        static void StartRun(TestGame game) => game.Run("axis 0 1", "wait 0.5", "axis 0 0");

        /// <summary>
        /// A TestGame built with no save lines must draw a fresh set of missions, and the refresh
        /// notice on screen is the sign of that draw.
        /// </summary>
        [Fact]
        public void MI1_ThreeDifferentDailyMissionsAreKeptAcrossAReload()
        {
            using var game = new TestGame();
            string[] picks = Play.Picks();
            // Only the id before the first comma is compared, so two picks of one mission with
            // different letters would count as one and fail the check.
            Assert.Equal(3, picks.Select(p => p.Split(',')[0]).Distinct().Count());
            Assert.Contains("MissionRefresh: NEW", game.Screen());

            // After this trip to the main menu the picks must equal the earlier array entry for
            // entry, letters and flags included.
            game.Run("click GameManager.GoToMainMenu", "wait 0.2");
            Assert.Equal(picks, Play.Picks());
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void MI2_KillMissionsCountTheirOwnEnemyKindUpToTheTarget()
        {
            // Slot 2 holds KILL_ALL, which counts every kill, while slots 1 and 3 count only
            // seekers and only statics, so one stream of kills is checked against all three at
            // once.
            using var game = Saved("KILL_SEEKER,E,False,False", "KILL_ALL,E,False,False", "KILL_STATIC,M,False,False");
            StartRun(game);
            game.Run("click MissionManager.SetDailyMission2Active");
            // A 0.1 s spawn time and immunity keep enemies arriving and the player alive for up to
            // 60 waits of 0.1 s, which is 6 s in all.
            TestGame.Find<EnemySpawnManager>().spawnTime = 0.1f;
            game.Player.hasImmunity = true;
            int seekers = 0, statics = 0;
            for (int i = 0; i < 60 && seekers + statics < 10; i++)
            {
                game.Run("wait 0.1");
                // Take caps each pass so the total never passes ten: with 7 already counted, at
                // most 3 more enemies are damaged. A Seeker counts for slot 1 and any other type
                // counts for slot 3.
                foreach (EnemyBase e in EngineHost.AllObjects().Where(g => g.activeInHierarchy && g.CompareTag("Enemy"))
                             .Select(g => g.GetComponent<EnemyBase>()).Where(e => e.isEnemy).Take(10 - seekers - statics).ToList())
                {
                    if (e.type == EnemyType.Seeker) seekers++; else statics++;
                    e.TakeDamage(100);
                }
            }
            // One more wait lets the last kills reach the missions before their progress text is
            // read.
            game.Run("wait 0.1");
            // The text must show exactly the kills this loop counted, out of a target of 10 for
            // letter E and 25 for letter M.
            Assert.Equal($"Kill ({seekers} / 10) seeker enemies in one game!", Daily(1).progessDesc);
            Assert.Equal($"Kill ({statics} / 25) static enemies in one game!", Daily(3).progessDesc);
            Assert.False(Daily(1).completed || Daily(3).completed);
            Assert.True(Daily(2).completed);
            Assert.Contains("MissionCompleted: Mission complete!", game.Screen());
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// Slot 1 is a survive mission. The test first shortens its countdown and then kills the
        /// player before the countdown ends.
        /// </summary>
        [Fact]
        public void MI3_SurviveMissionCompletesWhenItsCountdownEndsAliveNotAfterDyingAndAlsoInAReplayedRun()
        {
            using var game = Saved("SURVIVE_1,E,False,False", "KILL_ALL,E,False,False", "KILL_SEEKER,E,False,False");
            StartRun(game);
            game.Run("wait 1");                                                 // the menu background has gone
            TimeLimitScript limit = Daily(1).GetComponent<TimeLimitScript>();
            limit.SetTimer(new Vector3(0, 0, 1));                               // a short countdown from here
            // Damage of 100 ends the run at once. After 1.5 s the game is in EndGame and the
            // countdown has finished, yet the mission stays neither completed nor failed.
            game.Player.TakeDamage(100);
            game.Run("wait 1.5");
            Assert.Equal(GameState.EndGame, game.GameManager.currentGameState);
            Assert.True(limit.myTimer.countDownFinished);
            Assert.False(Daily(1).completed || Daily(1).failed);

            // Fire1 on the end screen starts a replay. Two seconds in, the survive text reads
            // 00:58, so the new run has its own countdown rather than the finished one.
            game.Run("wait 7", "key Fire1", "wait 2");                          // play again
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            Assert.Equal("Survie for (00:58) long, don't die!", Daily(1).progessDesc);
            // Shortening this second countdown lets it run out while the player is alive, which
            // completes the mission and drops the text to 00:00.
            Daily(1).GetComponent<TimeLimitScript>().SetTimer(new Vector3(0, 0, 1));
            game.Run("wait 1.5");
            Assert.True(Daily(1).completed);
            Assert.Equal("Survie for (00:00) long, don't die!", Daily(1).progessDesc);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>A countdown given by TimeLimitScript's own timeLimit (its TimerScript added and started first) runs that long.</summary>
        [Fact]
        public void MI3_ATimeLimitSetOnTheScriptItselfRunsItsFullTime()
        {
            using var game = Saved("SURVIVE_1,E,False,False", "KILL_ALL,E,False,False", "KILL_SEEKER,E,False,False");
            StartRun(game);
            game.Player.hasImmunity = true;
            // A standalone mission object is built here, not a daily slot. The timeLimit is set
            // right after AddComponent and before any frame runs.
            GameObject m = new GameObject("Timed");
            MissionBase mission = m.AddComponent<MissionBase>();
            m.AddComponent<TimerScript>();
            m.AddComponent<TimeLimitScript>().timeLimit = new Vector3(0, 0, 2);
            // The two checks straddle the 2 s limit: not complete at 1 s, complete by 2.5 s.
            game.Run("wait 1");
            Assert.False(mission.completed);
            game.Run("wait 1.5");
            Assert.True(mission.completed);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void MI4_NoAbilityMissionFailsAsSoonAsASpecialIsUsed()
        {
            using var game = Saved("KILL_ALL,E,False,False", "NO_ABILITY_1,E,False,False", "KILL_SEEKER,E,False,False");
            StartRun(game);
            // The half-second wait before the first check shows that the mission does not fail on
            // its own once it is tracked.
            game.Run("click MissionManager.SetDailyMission2Active", "wait 0.5");
            Assert.False(Daily(2).failed);
            // The gauge is raised before Fire2, so the key press uses a special. One 0.1 s wait
            // later the mission must be failed and its failure text shown.
            game.Player.IncreaseParryPowerGauge(5);
            game.Run("key Fire2", "wait 0.1");
            Assert.True(Daily(2).failed);
            Assert.Contains("FailedText: Special ability used...", game.Screen());
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void MI5_TheChosenMissionIsMarkedAndItsProgressShownInTheRun()
        {
            using var game = new TestGame();
            Assert.Same(Daily(1), Play.Missions.curMissionDisplay);                  // the first unfinished one by default
            game.Run("click MissionManager.SetDailyMission2Active");
            // Only slot 2's marker is on, so choosing one mission turns the other two off.
            Assert.Equal(new[] { false, true, false }, new[] { Play.UI.dailyMission1UI, Play.UI.dailyMission2UI, Play.UI.dailyMission3UI }.Select(c => c.setMissionOnObj.activeSelf));
            game.Run("click MissionManager.SetDailyMission2Active");          // again: none tracked
            Assert.Null(Play.Missions.curMissionDisplay);
            Assert.False(Play.UI.dailyMission2UI.setMissionOnObj.activeSelf);

            // The tutorial is toggled off before StartRun, because that helper assumes no
            // tutorial.
            game.Run("click MissionManager.SetDailyMission3Active", "click UIManager.ToggleTutorial");
            StartRun(game);
            Assert.Equal(Daily(3).progessDesc, Play.Missions.progressText.text);
            // This relies on the fresh game's third pick being a survive mission with a minute or
            // more left on its countdown.
            Assert.StartsWith("Survie for (01:", Play.Missions.progressText.text);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void MI6_MissionScreenListsTheThreeMissionsWithRewardsAndClosingBringsBackTheMenu()
        {
            using var game = new TestGame();
            game.Run("click UIManager.ToggleMissionDisplay", "wait 0.2");
            string screen = game.Screen();
            // The mission screen replaces the main menu rather than layering over it.
            Assert.Contains("missionUI", screen);
            Assert.DoesNotContain("MenuUI", screen);
            for (int n = 1; n <= 3; n++)
            {
                Assert.Contains("MissionNameText: " + Daily(n).missionName, screen);
                Assert.Contains("ProgressTrackerText: " + Daily(n).progessDesc, screen);
            }
            Assert.Contains("Quantity: x500", screen);                          // mission 1 is Hard: 500 XP, 2 tickets
            Assert.False(Play.Shown("ClaimButton"));                                // nothing completed: nothing to claim

            // A second toggle closes the screen and brings the menu back, and the refresh notice
            // from launch is gone too.
            game.Run("click UIManager.ToggleMissionDisplay", "wait 0.2");
            Assert.DoesNotContain("missionUI", game.Screen());
            Assert.Contains("MenuUI", game.Screen());
            Assert.DoesNotContain("MissionRefresh", game.Screen());
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void MI7_MI8_ACompletedMissionShowsTheBadgeAndPaysItsRewardsOnceAlsoAfterARestart()
        {
            // Only slot 2 is saved as completed with its rewards not yet taken, so it alone should
            // raise the notification badge and show a claim button.
            using var game = Saved("KILL_STATIC,E,False,False", "KILL_ALL,M,True,False", "SURVIVE_2,E,False,False");
            game.Run("wait 0.2");
            Assert.Contains("MissionNotification: !", game.Screen());
            game.Run("click UIManager.ToggleMissionDisplay", "wait 0.2");
            Assert.True(Play.UI.dailyMission2UI.acceptRewardButton.gameObject.activeInHierarchy);
            Assert.False(Play.UI.dailyMission1UI.acceptRewardButton.gameObject.activeInHierarchy);

            game.Run("click UIManager.AcceptDailyReward2UI", "wait 0.2");     // Medium: 250 XP and 1 ticket
            // From a fresh player, the claim gives exactly one ticket and 250 exp. The button then
            // goes non-interactable and the badge is hidden.
            Assert.Equal(1, game.Player.lottoTicket);
            Assert.Equal(250, (int)game.Player.currentExp);
            Assert.False(Play.UI.dailyMission2UI.acceptRewardButton.interactable);
            Assert.False(Play.UI.missionNotification.activeSelf);

            // Restart launches again on the same save. The kept rewardsAccepted flag hides the
            // claim button, and the ticket count stays at 1, so the reward is not paid twice.
            using var again = game.Restart();
            again.Run("click UIManager.ToggleMissionDisplay", "wait 0.2");
            Assert.True(Daily(2).completed && Daily(2).rewardsAccepted);
            Assert.False(Play.Shown("ClaimButton"));
            Assert.True(Play.Shown("CompleteText"));
            Assert.Equal(1, again.Player.lottoTicket);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>The kill target and the rewards follow the difficulty letter read from the save.</summary>
        [Theory]
        [InlineData("E", 10, 100)]
        [InlineData("M", 25, 250)]
        [InlineData("H", 50, 500)]
        [InlineData("W", 100, 1000)]
        public void KillTargetAndRewardsFollowTheDifficulty(string letter, int target, int exp)
        {
            // The letter under test goes to slot 1. For example, H must give a target of 50 and a
            // first reward of 500; in every row the reward is ten times the target.
            using var game = Saved("KILL_ALL," + letter + ",False,False", "SURVIVE_1,E,False,False", "KILL_SEEKER,E,False,False");
            game.Run("wait 0.1");
            Assert.Equal($"Kill (0 / {target}) of any enemy in one game!", Daily(1).progessDesc);
            Assert.Equal(exp, Daily(1).rewards[0].ammount);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// Each slot's line (id, difficulty letter, completed, rewardsAccepted) is written on quit and
        /// read back into the same slot by the next launch.
        /// </summary>
        [Fact]
        public void MissionSaveLinesRoundTripAcrossARestart()
        {
            using var game = new TestGame();
            MissionDifficulty[] difficulties = { MissionDifficulty.WhyHaveYouDoneThis, MissionDifficulty.Hard, MissionDifficulty.Medium };
            for (int n = 1; n <= 3; n++)
            {
                Daily(n).difficulty = difficulties[n - 1];
                // The loop gives three different combinations: slot 1 is W, not completed; slot 2
                // is H, completed; slot 3 is M, completed and accepted.
                Daily(n).completed = n != 1;
                Daily(n).rewardsAccepted = n == 3;
            }
            string id(int n) => Daily(n).missionID;
            string[] expected = { id(1) + ",W,False,False", id(2) + ",H,True,False", id(3) + ",M,True,True" };
            // Quitting writes the save, and only its Mission= lines are compared, in slot order.
            game.Run("quit");
            Assert.Equal(expected.Select(e => "Mission=" + e), File.ReadAllLines(game.SaveFile).Where(l => l.StartsWith("Mission=")));

            // The new launch uses a different seed on the same save folder, so matching picks must
            // come from the save rather than a new draw. The absence of the refresh notice
            // confirms no redraw happened.
            using var again = new TestGame(game.SaveDir, seed: 2);
            Assert.Equal(expected, Play.Picks());
            Assert.DoesNotContain("MissionRefresh", again.Screen());
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
