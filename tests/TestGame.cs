using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ExampleHost;
using MyMonsterMod;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ransom.Tests
{
    /// <summary>The example host in a folder of its own with its log captured; a saved config may come first.</summary>
    public sealed class TestGame : IDisposable
    {
        /// <summary>J summons Ransom, and every moon but Gordion has a ransom round, so the loot is captured.</summary>
        public const string Summon = "[Dev Tools]\nSpawnRansom = On\n[General Settings]\nSpawnFrequency = Always\n";

        private readonly string startFolder = Directory.GetCurrentDirectory();
        private readonly TextWriter stdout = Console.Out;
        private readonly StringWriter log = new StringWriter();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ransom-test-" + Guid.NewGuid().ToString("N"));

        public TestGame(string savedConfig = "")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, savedConfig);
            Directory.SetCurrentDirectory(folder);
            Console.SetOut(log);
            Restart();
        }

        public GameHost Host { get; private set; }
        public string ConfigPath => Path.Combine(folder, "BepInEx", "config", "ExampleAuthor.Ransom.cfg");
        public string Log => log.ToString();

        /// <summary>A new start; the plug-in's statics are set back to what a new process has.</summary>
        public void Restart()
        {
            const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Static;
            typeof(RansomConfig).GetField("moonConfigsRegistered", hidden).SetValue(null, false);
            typeof(RansomSpawner).GetField("gamblingChance", hidden).SetValue(null, 0.05f);
            ((HashSet<int>)typeof(RansomComplexHack).GetField("infectedPlayerIds", hidden).GetValue(null)).Clear();
            RansomSpawner.moonDifficultyOverrides.Clear();
            RansomSpawner.observedMaxHealth = 100;
            RansomSpawner.gamblingModeEnabled = false;
            RansomJumpscare.debugSpawnKeyEnabled = false;
            Host = new GameHost();
        }

        public TestGame Run(params string[] commands)
        {
            foreach (string command in commands) Host.Run(command);
            return this;
        }

        /// <summary>Lands on Titan with 1000 in loot, summons with J and moves in phase 3: hit, then infected.</summary>
        public void Infect() =>
            Run("scene SampleScene", "loot 1000", "land Titan", "wait 0.1", "press j", "wait 1.06", "press w", "wait 0.1", "release w", "release j", "wait 2");

        public bool WaitUntil(Func<bool> condition, float seconds)
        {
            for (float waited = 0f; waited < seconds && !condition(); waited += GameHost.FrameTime)
                Host.Wait(GameHost.FrameTime);
            return condition();
        }

        public static T Find<T>(Func<T, bool> match = null) where T : UnityEngine.Object =>
            UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(match ?? (_ => true));

        /// <summary>How many objects of this name are shown (active in the scene).</summary>
        public static int Shown(string name) => UnityEngine.Object.FindObjectsOfType<RectTransform>().Count(t => t.gameObject.name == name);

        public static IEnumerable<(string clip, float volume)> Sounds() =>
            UnityEngine.Object.FindObjectsOfType<AudioSource>().SelectMany(s => s.PlayingNow()).Select(p => (p.clip.name, p.volume));

        public void Dispose()
        {
            Console.SetOut(stdout);
            Directory.SetCurrentDirectory(startFolder);
            Directory.Delete(folder, true);
        }
    }
}
