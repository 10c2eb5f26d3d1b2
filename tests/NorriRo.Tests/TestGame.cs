using System;
using System.IO;
using System.Linq;
using System.Reflection;
using NorriRo;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorriRo.Tests
{
    /// <summary>
    /// One launch of the game as the start (example/) runs it: the engine world and the game's
    /// process-wide statics start over, the save folder is kept across Restart.
    /// </summary>
    public sealed class TestGame : IDisposable
    {
        public readonly StringWriter Output = new StringWriter();
        public readonly Shell Shell;
        public readonly string SaveDir;

        public TestGame(string saveDir = null, int seed = 1)
        {
            SaveDir = saveDir ?? Directory.CreateTempSubdirectory("norriro-test-").FullName;
            NewProcess();
            Shell = Program.Start(seed, SaveDir, Output);
        }

        /// <summary>What a new process would have: no engine objects and no ImmortalGameManager statics.</summary>
        public static void NewProcess()
        {
            EngineHost.Reset();
            foreach (string name in new[] { "instance", "shipTable" })
            {
                typeof(ImmortalGameManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        /// <summary>Runs host commands, one a line.</summary>
        public TestGame Run(params string[] lines)
        {
            foreach (string line in lines) Shell.Execute(line);
            return this;
        }

        public string Screen() => Shell.Screen();

        /// <summary>Quits this launch and starts a new one on the same save folder.</summary>
        public TestGame Restart(int seed = 1)
        {
            Shell.Execute("quit");
            return new TestGame(SaveDir, seed);
        }

        /// <summary>The first live component of type T, preferring one on an active object.</summary>
        public static T Find<T>() where T : Component
        {
            var all = EngineHost.AllObjects().SelectMany(g => g.GetComponents<T>()).ToList();
            return all.FirstOrDefault(c => c.gameObject.activeInHierarchy) ?? all.FirstOrDefault();
        }

        public static GameObject Tagged(string tag) => GameObject.FindGameObjectWithTag(tag);

        public GameManager GameManager => Find<GameManager>();
        /// <summary>The scene's player, also while it is switched off (after death, behind a menu panel).</summary>
        public PlayerBase Player => EngineHost.AllObjects().First(g => g.CompareTag("Player")).GetComponent<PlayerBase>();

        public string SaveFile => Path.Combine(SaveDir, "player.sav");

        public void Dispose() => EngineHost.Reset();
    }
}
