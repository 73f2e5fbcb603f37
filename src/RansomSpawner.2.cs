using System.Collections.Generic;
using BepInEx.Configuration;
using GameNetcodeStuff;
using UnityEngine;

namespace MyMonsterMod
{
    public class RansomSpawner : MonoBehaviour
    {
        public enum Difficulty
        {
            Guaranteed,
            Hardcore,
            Hard,
            Medium,
            Easy,
            VeryEasy,
            Safe        // 0%
        }

        private struct DifficultySettings
        {
            public float timeThresholdHour;
            public float perAttemptChance;
            public float roundChance;
            public float cooldownMinutes;

            public DifficultySettings(float threshold, float chance, float round, float cooldown)
            {
                this.timeThresholdHour = threshold;
                this.perAttemptChance = chance;
                this.roundChance = round;
                this.cooldownMinutes = cooldown;
            }
        }

        private static readonly Dictionary<Difficulty, DifficultySettings> difficultySettings =
            new Dictionary<Difficulty, DifficultySettings>
        {
            { Difficulty.VeryEasy, new DifficultySettings(9f, 0.03f, 0.05f, 3f) },
            { Difficulty.Easy,     new DifficultySettings(8f, 0.03f, 0.1f, 3f) },
            { Difficulty.Medium,   new DifficultySettings(7f, 0.03f, 0.2f, 3f) },
            { Difficulty.Hard,     new DifficultySettings(6f, 0.03f, 0.3f, 3f) },
            { Difficulty.Hardcore, new DifficultySettings(5f, 0.03f, 0.4f, 3f) },
            { Difficulty.Guaranteed, new DifficultySettings(5f, 0.03f, 1f, 3f) } // time threshold is same as hardcore
        };

        // Hardcoded default difficulty for each known moon, used when a
        // moon has no override.
        // Keys are PlanetName with the leading catalog number ("7 Gordion")
        // stripped off.
        private static readonly Dictionary<string, Difficulty> planetDifficulty = new Dictionary<string, Difficulty>
        {
            { "Experimentation",  Difficulty.VeryEasy },
            { "Assurance",        Difficulty.Easy },
            { "Vow",              Difficulty.Easy },
            { "March",            Difficulty.Medium },
            { "Adamance",         Difficulty.Medium },
            { "Offense",          Difficulty.Medium },
            { "Rend",             Difficulty.Hard },
            { "Dine",             Difficulty.Hard },
            { "Embrion",          Difficulty.Hard },
            { "Titan",            Difficulty.Hardcore },

            { "Artifice",          Difficulty.Hardcore },
            { "Gordion",          Difficulty.Safe },

            { "Aquatis",          Difficulty.VeryEasy },
            { "Empra",            Difficulty.Hardcore },
            { "-42 Hyx",              Difficulty.Hardcore },
            { "Galetry",          Difficulty.Safe },
            { "Shutter",          Difficulty.Safe },

            { "Nostalgia",        Difficulty.VeryEasy },

            { "Acidir",              Difficulty.Hard },
            { "Alcatras",            Difficulty.Medium },
            { "Asteroid-13",         Difficulty.Medium },
            { "Atlantica",           Difficulty.Medium },
            { "Cosmocos",            Difficulty.Hard },
            { "Utril",               Difficulty.Hard },
            { "Oldred",              Difficulty.Hard },
            { "Narcotic",            Difficulty.Medium },
            { "Etern",                Difficulty.Hard },

            { "Junic",            Difficulty.Easy },
            { "Oxyde",           Difficulty.Safe },
            { "Hyve",               Difficulty.Medium },
            { "Faith",            Difficulty.Easy },
            { "Cubatres",            Difficulty.Hard },

        };


        /// <summary>
        /// Public for the config side. Names here get no per-moon difficulty setting.
        /// </summary>
        public static readonly HashSet<string> excludedFromMoonConfig = new HashSet<string>
        {
            "Gordion",   // company moon, never a Ransom mission
            "Shutter",
            "Galetry",
            "Oxyde",
            "Liquidation"
        };

        /// <summary>
        /// Filled from config. Keys must be normalized names to match CheckForNewMoon.
        /// </summary>
        public static Dictionary<string, Difficulty> moonDifficultyOverrides = new Dictionary<string, Difficulty>();

        // Tracks the highest health the local player has been seen at this
        // session. Updated every frame from Update() below.
        public static int observedMaxHealth = 100;

        /// <summary>
        /// Starts as Safe, so nothing rolls until the first landing picks a difficulty.
        /// </summary>
        private Difficulty currentDifficulty = Difficulty.Safe;
        private const Difficulty defaultModdedDifficulty = Difficulty.Medium;

        // Only used to detect a *new* moon.
        private string lastPlanetName = null;
        private bool roundActiveForRansom = false;
        private const float insideFactoryCheckInterval = 3f;
        private const float outsideFactoryCheckInterval = 15f;
        private float checkTimer = 0f;

        // Per-landing threshold hour, resampled in CheckForNewMoon when a
        // new ransom round is rolled.
        private float currentThresholdHour;

        // Weighted hour offsets added to each difficulty's base hour;
        // hard/hardcore use the wider, later table. Weights are relative.
        private static readonly (float offset, float weight)[] softOffsetTable = new (float, float)[]
        {
            (-4, 3), (-3, 5), (-2, 7), (-1, 9),
            (0, 12), (1, 13), (2, 13), (3, 13), (4, 13),
            (5, 8), (6, 3), (7, 1),
        };
        private static readonly (float offset, float weight)[] hardOffsetTable = new (float, float)[]
        {
            (-2, 3), (-1, 6),
            (0, 8), (1, 8), (2, 9), (3, 9), (4, 9), (5, 9), (6, 9),
            (7, 8), (8, 8), (9, 6), (10, 4), (11, 3), (12, 1),
        };

        // Used instead under Eclipse weather; these values are the
        // threshold hour itself, not an offset from the base hour.
        private static readonly (float offset, float weight)[] eclipseSoftTable = new (float, float)[]
        {
            (3, 8),  (4, 11), (5, 12), (6, 12), (7, 11), (8, 10), (9, 10), (10, 10), (11, 5),
        };
        private static readonly (float offset, float weight)[] eclipseHardTable = new (float, float)[]
        {
            (2, 3),  (3, 10), (4, 16), (5, 17), (6, 17), (7, 15), (8, 10), (9, 10),
        };

        // Overwrites the live per-difficulty round chances.
        public static void ApplyRoundChances(float veryEasy, float easy, float medium, float hard, float hardcore)
        {
            // Guaranteed is not set here, so its round chance stays at 1 whatever the other levels
            // get.
            SetRoundChance(Difficulty.VeryEasy, veryEasy);
            SetRoundChance(Difficulty.Easy, easy);
            SetRoundChance(Difficulty.Medium, medium);
            SetRoundChance(Difficulty.Hard, hard);
            SetRoundChance(Difficulty.Hardcore, hardcore);
        }

        // Sets the per-check chance and cooldown for every difficulty
        // except Safe.
        public static void ApplyAggressiveness(float chance, float cooldownMinutes)
        {
            // Safe is left out: it has no entry in difficultySettings, and it never rolls anyway,
            // because Update returns early on Safe.
            foreach (Difficulty d in new[] { Difficulty.Guaranteed, Difficulty.VeryEasy, Difficulty.Easy, Difficulty.Medium, Difficulty.Hard, Difficulty.Hardcore })
            {
                DifficultySettings s = difficultySettings[d];
                s.perAttemptChance = chance;
                s.cooldownMinutes = cooldownMinutes;
                // DifficultySettings is a struct, so the dictionary hands back a copy. The change
                // only takes effect once the edited copy is stored back under the same key.
                difficultySettings[d] = s;
            }
        }

        private static void SetRoundChance(Difficulty d, float newChance)
        {
            DifficultySettings s = difficultySettings[d];
            s.roundChance = newChance;
            // Same write-back as above; editing s alone would leave the table unchanged.
            difficultySettings[d] = s;
        }

        private float playerCooldownTimer = 0f;
        private RansomJumpscare jumpscare;
        private RansomInfection infection;

        // Pure lookup, no side effects.
        public static Difficulty GetDefaultDifficultyFor(string normalizedName)
        {
            // Any name not in the table, including "", gets Medium.
            return planetDifficulty.TryGetValue(normalizedName, out Difficulty d) ? d : defaultModdedDifficulty;
        }

        void Awake()
        {
            jumpscare = GetComponent<RansomJumpscare>();
            infection = GetComponent<RansomInfection>();
        }

        void Update()
        {
            // Track the highest health seen this session.
            PlayerControllerB localPlayer = GameNetworkManager.Instance?.localPlayerController;
            // Checked before the landed test, so the peak is also tracked in orbit. Dead players
            // are ignored.
            if (localPlayer != null && !localPlayer.isPlayerDead && localPlayer.health > observedMaxHealth)
            {
                observedMaxHealth = localPlayer.health;
            }

            // Called every frame; whether repeat calls are cheap depends on RansomConfig.
            RansomConfig.TryRegisterMoonDifficulties(Plugin.ConfigFileInstance);

            if (playerCooldownTimer > 0)
                playerCooldownTimer -= Time.deltaTime;

            // Only do any of this while on a moon. Resets lastPlanetName
            // for the next landing.
            if (StartOfRound.Instance == null || !StartOfRound.Instance.shipHasLanded)
            {
                // Clearing this makes the next landing count as new even on the same moon, so the
                // round is rolled again every time.
                lastPlanetName = null;
                return;
            }

            CheckForNewMoon();

            if (currentDifficulty == Difficulty.Safe || !roundActiveForRansom) return;

            // While either cutscene (jumpscare or progressive infection) is
            // playing, skip the probability roll entirely.
            if (jumpscare != null && jumpscare.IsActive) return;
            if (infection != null && infection.IsInfectionActive) return;

            // Still recovering from the last attempt - skip the probability
            // roll entirely.
            if (playerCooldownTimer > 0) return;

            // Skip while the local player is dead.
            PlayerControllerB currentPlayer = GameNetworkManager.Instance?.localPlayerController;
            // A null player does not block the roll here. Only a dead or zero-health player does.
            if (currentPlayer != null && (currentPlayer.isPlayerDead || currentPlayer.health <= 0)) return;

            checkTimer -= Time.deltaTime;
            // checkTimer is set only after it runs out, so the interval chosen from the player's
            // current location applies to the next wait.
            if (checkTimer > 0f) return;

            bool insideFactory = IsPlayerInsideFactory();
            checkTimer = insideFactory ? insideFactoryCheckInterval : outsideFactoryCheckInterval;

            DifficultySettings settings = difficultySettings[currentDifficulty];

            // Once the threshold hour is reached, roll on every check
            // (every 3s inside the factory, every 15s elsewhere).
            if (GetCurrentHour() < currentThresholdHour) return;

            if (UnityEngine.Random.value < settings.perAttemptChance)
            {
                // Lock out further attempts for the cooldown.
                playerCooldownTimer = settings.cooldownMinutes * 60f;

                // The cooldown is already locked in above either way - this
                // only swaps which event actually fires on a successful roll
                // when gambling mode is on.
                if (RollGambling())
                {
                    TriggerGamblingExplosion();
                    return;
                }

                jumpscare.TriggerAttack();
            }
        }

        private void CheckForNewMoon()
        {
            string planetName = NormalizePlanetName(GetRawPlanetName());
            // Runs every frame while landed; this early return keeps the round roll to once per
            // landing.
            if (planetName == lastPlanetName) return;
            lastPlanetName = planetName;

            // A per-moon override wins over the built-in table. Names in neither one fall back to
            // Medium.
            currentDifficulty = moonDifficultyOverrides.TryGetValue(planetName, out Difficulty overrideDifficulty)
                ? overrideDifficulty
                : GetDefaultDifficultyFor(planetName);

            // Safe moons never get a ransom round.
            if (currentDifficulty == Difficulty.Safe)
            {
                roundActiveForRansom = false;
                return;
            }

            DifficultySettings settings = difficultySettings[currentDifficulty];

            bool eclipse = IsEclipseWeather();
            float roundChance = settings.roundChance;
            // Example: Medium 0.2 becomes 0.4 under eclipse. Guaranteed stays at 1 because of the
            // cap.
            if (eclipse) roundChance = Mathf.Min(1f, roundChance + 0.2f);

            // Log the moon, its difficulty and the round chance actually used
            // by the roll just below (including eclipse's bonus).
            Plugin.Log.LogInfo($"{planetName} ({currentDifficulty}) {roundChance * 100f:0}%");
            // Rolled once per landing. A miss leaves this moon quiet until lastPlanetName changes
            // again.
            roundActiveForRansom = UnityEngine.Random.value < roundChance;
            // Both timers are cleared so the first check of a new round runs immediately instead
            // of inheriting time left from the previous moon.
            playerCooldownTimer = 0f;
            checkTimer = 0f;

            // pick event threshold
            if (roundActiveForRansom)
            {
                bool hardFamily = currentDifficulty == Difficulty.Hard || currentDifficulty == Difficulty.Hardcore;

                if (eclipse)
                {
                    // Under eclipse the difficulty's base hour is ignored completely; only the
                    // hard/soft split still matters.
                    currentThresholdHour = PickWeightedOffset(hardFamily ? eclipseHardTable : eclipseSoftTable);
                }
                else
                {
                    float offset = PickWeightedOffset(hardFamily ? hardOffsetTable : softOffsetTable);
                    // Example: Medium base 7 with offset -4 gives 3, and Hard base 6 with offset
                    // +12 gives 18. Max keeps the hour from going negative.
                    currentThresholdHour = Mathf.Max(0f, settings.timeThresholdHour + offset);
                }

                // Capture the loot value once a ransom round is confirmed.
                if (infection != null)
                {
                    infection.CaptureLootValue();
                }
            }
        }

        // PlanetName includes the leading catalog number (e.g. "7 Gordion");
        // NormalizePlanetName strips it to get the bare name.
        private string GetRawPlanetName()
        {
            return (StartOfRound.Instance != null && StartOfRound.Instance.currentLevel != null)
                ? StartOfRound.Instance.currentLevel.PlanetName
                : "";
        }

        private string NormalizePlanetName(string raw)
        {
            // An empty or null name is returned unchanged, so an unloaded level compares as ""
            // against lastPlanetName.
            if (string.IsNullOrEmpty(raw)) return raw;
            int i = 0;
            while (i < raw.Length && (char.IsDigit(raw[i]) || raw[i] == ' ')) i++;
            return raw.Substring(i);
        }

        private bool IsPlayerInsideFactory()
        {
            PlayerControllerB player = GameNetworkManager.Instance?.localPlayerController;
            return player != null && player.isInsideFactory;
        }

        // True when the current moon has Eclipsed weather.
        private bool IsEclipseWeather()
        {
            return StartOfRound.Instance != null
                && StartOfRound.Instance.currentLevel != null
                && StartOfRound.Instance.currentLevel.currentWeather == LevelWeatherType.Eclipsed;
        }

        // Current in-game hour from TimeOfDay, or 0 when unavailable.
        private float GetCurrentHour()
        {
            TimeOfDay tod = TimeOfDay.Instance;
            // Returning 0 without TimeOfDay means any threshold above 0 blocks the roll.
            return tod != null ? tod.hour : 0f;
        }

        /// <summary>
        /// Weighted pick. The roll lands in [0, total] and the first entry whose running sum
        /// reaches it wins. The soft and hard tables each total 100, so a weight reads as a
        /// percent. For example, hard offset 12 has weight 1, which is a 1% chance. The eclipse
        /// tables total 89 and 98. The final return only covers a roll that float rounding pushes
        /// past the last sum.
        /// </summary>
        private float PickWeightedOffset((float offset, float weight)[] table)
        {
            float total = 0f;
            foreach (var e in table) total += e.weight;
            float roll = UnityEngine.Random.Range(0f, total);
            float acc = 0f;
            foreach (var e in table)
            {
                acc += e.weight;
                if (roll <= acc) return e.offset;
            }
            return table[table.Length - 1].offset;
        }

        public static bool gamblingModeEnabled = false;

        // Chance carried across rolls instead of independent per-roll luck:
        // starts at 5%, drops to 1% after a hit and doubles after every miss
        // (capped at certainty). Only advances while gambling mode is on.
        private static float gamblingChance = 0.05f;

        // Returns true if this roll hits.
        public static bool RollGambling()
        {
            // With gambling off the chance does not change, so turning the mode on later starts
            // from wherever it stopped.
            if (!gamblingModeEnabled) return false;
            bool hit = UnityEngine.Random.value < gamblingChance;
            // Example: starting at 0.05, each miss doubles it to 0.1, 0.2, 0.4, 0.8, and then 1.
            // So after five straight misses the next roll is certain. A hit drops it back to 0.01.
            // The chance is static, so it carries across moons.
            gamblingChance = hit ? 0.01f : Mathf.Min(1f, gamblingChance * 2f);
            return hit;
        }

        // Explodes at the local player's position, through the networking
        // component when the player has one, locally otherwise.
        public static void TriggerGamblingExplosion()
        {
            PlayerControllerB self = GameNetworkManager.Instance?.localPlayerController;
            if (self == null) return;
            var net = self.GetComponent<RansomNetworking>();
            // With the networking component the explosion goes through a server RPC and returns,
            // so SpawnExplosion is never also run locally.
            if (net != null)
            {
                net.TriggerExplosionServerRpc(self.transform.position.x, self.transform.position.y, self.transform.position.z);
                return;
            }
            Landmine.SpawnExplosion(self.transform.position, true, 10f, 10f, 0, 0f, null, false);
        }

    }
}
