using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace NorriRo.Tests
{
    /// <summary>Small moves and lookups shared by the test classes.</summary>
    internal static class Play
    {
        /// <summary>A run started by steering, tutorial off, the ship stopped, and only the enemies a test puts out.</summary>
        public static TestGame Start()
        {
            TestGame game = new TestGame();
            game.Run("click UIManager.ToggleTutorial", "axis 0 1", "wait 0.1", "axis 0 0");
            TestGame.Find<EnemySpawnManager>().enabled = false;
            foreach (EnemyBase e in Enemies().Where(e => e.isEnemy && e.gameObject.activeSelf)) e.gameObject.SetActive(false);
            game.Player.GetComponent<PlayerMovement>().StopPlayer();
            return game;
        }

        /// <summary>
        /// A run started by steering after the given commands, tutorial off, at most `cap` enemies queued at
        /// its start (the spawner stays on), the ship holding still.
        /// </summary>
        public static TestGame Run(int cap, params string[] first)
        {
            TestGame game = new TestGame();
            TestGame.Find<EnemySpawnManager>().maxNumEnemySpawn = cap;
            game.Run("click UIManager.ToggleTutorial").Run(first).Run("axis 0 1", "wait 0.5", "axis 0 0");
            game.Player.GetComponent<Rigidbody>().velocity = Vector3.zero;
            return game;
        }

        /// <summary>A launch with the tutorial switched off on the menu, then the given commands.</summary>
        public static TestGame NoTutorial(params string[] then) => new TestGame().Run("click UIManager.ToggleTutorial").Run(then);

        /// <summary>A launch on the menu with the tutorial switched off, once the menu's background has faded.</summary>
        public static TestGame Menu() => NoTutorial("wait 1.5");

        /// <summary>Opens the settings panel once the menu is up.</summary>
        public static TestGame OpenSettings(TestGame game) => game.Run("wait 1.2", "click UIManager.SettingSettingUI", "wait 0.5");

        /// <summary>Scores through the ScoreManager, then dies; the end screen is up half a second later.</summary>
        public static void DieWithScore(TestGame game, int score)
        {
            TestGame.Find<ScoreManager>().IncrementScore(score, false);
            game.Run("click PlayerBase.TakeDamage 5", "wait 0.5");
        }

        /// <summary>A launch on a fresh save folder whose player.sav holds these lines.</summary>
        public static TestGame Launch(IEnumerable<string> saveLines)
        {
            string dir = Directory.CreateTempSubdirectory("norriro-saved-").FullName;
            File.WriteAllLines(Path.Combine(dir, "player.sav"), saveLines);
            return new TestGame(dir);
        }

        public static IEnumerable<EnemyBase> Enemies() =>
            EngineHost.AllObjects().Select(o => o.GetComponent<EnemyBase>()).Where(e => e != null);

        /// <summary>A free pooled enemy, put out as EnemySpawnManager does, at an offset from the ship.</summary>
        public static EnemyBase Enemy(TestGame game, string name, Vector3 offset)
        {
            EnemyBase e = Enemies().First(x => x.name == name && !x.gameObject.activeSelf && !x.scheduledToRespawn);
            e.RepositionEnemy();
            e.isDead = false;
            e.gameObject.SetActive(true);
            e.transform.position = game.Player.transform.position + offset;
            return e;
        }

        /// <summary>The enemies out in the run (under the spawner, or under one of its pools).</summary>
        public static List<EnemyBase> Alive(GameObject under = null) =>
            (under ?? TestGame.Find<EnemySpawnManager>().gameObject).GetComponentsInChildren<EnemyBase>().Where(e => e.isEnemy).ToList();

        public const string Staller = "Stalled_Enemy(Clone)";

        /// <summary>A pooled enemy bullet fired from `from` toward `to` at 20 units/s, shot by `shooter` (default: the first enemy).</summary>
        public static EnemyBullet Fire(Vector3 from, Vector3 to, EnemyBase shooter = null)
        {
            EnemyBullet bullet = Free("EnemyBulletPool").GetComponent<EnemyBullet>();
            bullet.gameObject.SetActive(true);
            bullet.ActivateBullet(from, (to - from).normalized, 1, 20, shooter ?? TestGame.Find<EnemyBase>(), false);
            return bullet;
        }

        public static GameObject[] Children(Transform t) => Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).gameObject).ToArray();

        public static GameObject Free(string poolTag) => Children(TestGame.Tagged(poolTag).transform).First(g => !g.activeSelf);

        public static int Active(string poolTag) => Children(TestGame.Tagged(poolTag).transform).Count(g => g.activeSelf);

        public static int Hearts() => Children(TestGame.Find<ScoreManager>().statsUI.transform.GetChild(2)).Count(h => h.activeSelf);

        public static bool Shown(string name) => EngineHost.AllObjects().Any(g => g.name == name && g.activeInHierarchy);

        public static UIManager UI => TestGame.Find<UIManager>();

        public static MissionManager Missions => TestGame.Find<MissionManager>();

        public static MissionBase[] Dailies() => new[] { Missions.dailyMission1, Missions.dailyMission2, Missions.dailyMission3 };

        /// <summary>The three daily missions' save lines (id, difficulty letter, completed, rewardsAccepted).</summary>
        public static string[] Picks() => Dailies().Select(m => m.GenerateSaveData()).ToArray();
    }
}
