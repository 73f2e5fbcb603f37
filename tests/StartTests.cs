/*
 * Checks what the plug-in sets up on start and on scene load. This covers the saved config and
 * menu entries, the object created in sample scenes, presets read at start, moon difficulty
 * entries and asset loading. Each test runs in a fresh TestGame, which can be given saved config
 * text.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using LethalConfig;
using MyMonsterMod;
using UnityEngine;
using Xunit;

namespace Ransom.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Menu items come back in registration order, so the result also checks the order of keys
        /// within a section.
        /// </summary>
        private static string[] MenuKeys(string section) =>
            LethalConfigManager.Items.Select(i => i.BaseConfigEntry.Definition).Where(d => d.Section == section).Select(d => d.Key).ToArray();

        [Fact]
        public void StartBindsAndSavesEverySettingFillsTheMenuInOrderAndBindsNetworking()
        {
            using var game = new TestGame();

            Assert.Contains("Ransom mod loaded.", game.Log);
            string[] keys = { "SpawnFrequency", "ReactionSpeed", "RansomSum", "Aggressiveness", "InfectionTimer", "RansomDamage",
                "ControlHack", "AfterShock", "LetsGoGambling", "PartyMode", "RedVignette", "ScreenEdgeNoise", "ComplexHack",
                "PopupDuration", "PopupTiming", "InfectionMusicVolume", "SellSoundVolume", "PopupSoundVolume", "CureSoundVolume" };
            Assert.Equal(keys, LethalConfigManager.Items.Select(i => i.BaseConfigEntry.Definition.Key));
            string saved = File.ReadAllText(game.ConfigPath);
            // The config is saved at start even when it began empty, and it holds every section
            // header and every key.
            Assert.All(new[] { "[General Settings]", "[Modifiers]", "[Visual]", "[Sounds]" }, section => Assert.Contains(section, saved));
            Assert.All(keys, key => Assert.Contains(key + " = ", saved));

            game.Run("scene SampleScene");
            Assert.NotNull(game.Host.Player.GetComponent<RansomNetworking>());
        }

        [Fact]
        public void OnlyASampleSceneGetsTheObjectWithAllSevenComponents()
        {
            using var game = new TestGame();

            game.Run("scene MainMenu");
            Assert.Null(TestGame.Find<RansomJumpscare>());

            game.Run("scene SampleSceneRelay");
            // The relay variant of the sample scene also gets the object, named RansomTestObject,
            // carrying the jumpscare and the six components checked below.
            GameObject created = TestGame.Find<RansomJumpscare>().gameObject;
            Assert.Equal("RansomTestObject", created.name);
            Assert.NotNull(created.GetComponent<RansomInfection>());
            Assert.NotNull(created.GetComponent<RansomSpawner>());
            Assert.NotNull(created.GetComponent<RansomEdgeNoise>());
            Assert.NotNull(created.GetComponent<RansomComplexHack>());
            Assert.NotNull(created.GetComponent<RansomControlHack>());
            Assert.NotNull(created.GetComponent<RansomBehaviour>());
        }

        [Fact]
        public void PresetsChosenInTheMenuApplyOnTheNextStartAndSoundsAtOnce()
        {
            using var game = new TestGame();
            game.Run("set ReactionSpeed Hard", "set PopupTiming Hell", "set RansomSum Unfair", "set PartyMode On",
                "set SpawnFrequency Always", "set InfectionMusicVolume Quieter");

            // Sound volumes change as soon as they are set. The Hard reaction speed, however,
            // leaves phase 3 at 0.2 seconds until the next start.
            Assert.Equal(0.5f, RansomInfection.infectionMusicVolumeMultiplier);
            Assert.Equal(0.2f, RansomJumpscare.phase3Duration);

            game.Restart();
            // After the restart, Hard gives a 0.5 second phase 3, Hell a popup every 0.5 seconds,
            // and Unfair a ransom of all the loot with a minimum of 350.
            Assert.Equal(0.5f, RansomJumpscare.phase3Duration);
            Assert.Equal(0.5f, RansomInfection.microPopupSpawnInterval);
            Assert.Equal(1f, RansomInfection.ransomPercent);
            Assert.Equal(350, RansomInfection.ransomMinimum);
            Assert.True(RansomComplexHack.partyModeInConfig);
            game.Run("scene SampleScene", "land Titan", "wait 0.02");
            Assert.Contains("Titan (Hardcore) 100%", game.Log);
        }

        [Fact]
        public void GamblingInTheSavedConfigLowersRansomDamageAndPopupLifetimeAndAddsCooldown()
        {
            using var game = new TestGame("[Modifiers]\nLetsGoGambling = On\n");

            // The value is compared to four decimal places, since 0.12 is not exact as a float.
            Assert.Equal(0.12f, RansomInfection.ransomPercent, 4);
            Assert.Equal(15, RansomJumpscare.phase4DamageAmount);
            Assert.Equal(5f, RansomInfection.microPopupLifetime);
            // The difficulty table is private and static, so reflection reads the cooldown of the
            // Medium entry, which gambling raises to 3.5 minutes.
            var table = (IDictionary)typeof(RansomSpawner).GetField("difficultySettings", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            object medium = table[RansomSpawner.Difficulty.Medium];
            Assert.Equal(3.5f, (float)medium.GetType().GetField("cooldownMinutes").GetValue(medium));
        }

        [Fact]
        public void MoonDifficultiesRegisterOnceLevelsExistWithoutExcludedMoonsAndOverridesDecideTheLanding()
        {
            using var game = new TestGame("[Moon Difficulties]\nExperimentation = Guaranteed\n");
            SelectableLevel[] levels = game.Host.Round.levels;
            game.Host.Round.levels = null;
            game.Run("scene SampleScene", "wait 0.02");
            Assert.Empty(MenuKeys("Moon Difficulties"));

            game.Host.Round.levels = levels;
            // Registration is tried again on later frames, and once levels return the moons appear
            // in this order.
            game.Run("wait 0.04");
            Assert.Equal(new[] { "Experimentation", "Titan", "Offense", "Assurance" }, MenuKeys("Moon Difficulties"));
            Assert.Equal(new[] { "SpawnRansom" }, MenuKeys("Dev Tools"));
            Assert.Equal(RansomSpawner.Difficulty.Guaranteed, RansomSpawner.moonDifficultyOverrides["Experimentation"]);

            game.Run("land Experimentation", "wait 0.02");
            Assert.Contains("Experimentation (Guaranteed) 100%", game.Log);
        }

        [Fact]
        public void AssetsLoadFromBesideTheDllMissingOnesWarnAndAmplifyClamps()
        {
            using var game = new TestGame();

            Assert.Equal(64, AssetLoader.LoadSprite("vignette.png").texture.width);
            Assert.Null(AssetLoader.LoadSprite("missing.png"));
            Assert.Contains("Ransom: error: " + Path.Combine(AssetLoader.GetPluginFolder(), "Assets", "missing.png"), game.Log);

            AudioClip clip = AudioClip.Create("test", 3, 1, 44100, false);
            clip.SetData(new[] { 0.01f, -0.5f, 0.02f }, 0);
            // Amplifying by 30 turns 0.01 into 0.3 and 0.02 into 0.6, while -0.5 would become -15
            // and is clamped to -1. Rounding to four places absorbs float error.
            AssetLoader.AmplifyClip(clip, 30f);
            var samples = new float[3];
            clip.GetData(samples, 0);
            Assert.Equal(new[] { 0.3f, -1f, 0.6f }, samples.Select(s => (float)System.Math.Round(s, 4)));
        }
    }
}
