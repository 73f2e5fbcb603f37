/*
 * Runs each frame and watches the local game. When the ship lands, it looks up the moon's danger
 * tier from its planet name. It then rolls once per landing to decide whether the hunt is live
 * that round, and picks an hour after which attacks may begin. While the round is live and no
 * other event is playing, it rolls at a fixed interval for an attack. A successful roll either
 * calls the sibling jumpscare component or, when gamble mode wins its own roll, requests an
 * explosion at the player. Static tables hold the tier settings, are shared by every instance and
 * can be overwritten by the public Apply methods.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Bootstrap;
using UnityEngine;
using GameNetcodeStuff;
using System.Linq;
using System.Collections.Generic;

namespace MyMonsterMod
{
    public class RansomSpawner : MonoBehaviour
    {
        /// <summary>
        /// Safe has no entry in difficultySettings, and every lookup in that table is reached only
        /// after Safe has been ruled out.
        /// </summary>
        private enum Difficulty { Safe, VeryEasy, Easy, Medium, Hard, Hardcore }

        /// <summary>
        /// Used for any planet name missing from planetDifficulty, so unlisted moons get Medium
        /// odds and a Medium base hour.
        /// </summary>
        private const Difficulty defaultModdedDifficulty = Difficulty.Medium;

        /// <summary>
        /// Seconds between attack rolls; Update picks this one while the local player is inside the
        /// factory.
        /// </summary>
        private const float insideFactoryCheckInterval = 3f;
        /// <summary>
        /// Seconds between rolls when the player is not inside the factory, so rolls there come
        /// five times less often.
        /// </summary>
        private const float outsideFactoryCheckInterval = 15f;

        /// <summary>
        /// Counts down in seconds and is set to zero on each new moon, so the first roll comes on
        /// the first eligible frame.
        /// </summary>
        private float checkTimer = 0f;
        /// <summary>
        /// Normalized name of the moon last evaluated; cleared whenever the ship is not landed, so
        /// every landing re-rolls even on the same moon.
        /// </summary>
        private string lastPlanetName = null;
        private Difficulty currentDifficulty;
        /// <summary>
        /// Result of the once-per-landing round roll; while false, Update makes no attack rolls
        /// until the next landing.
        /// </summary>
        private bool roundActiveForRansom = false;

        /// <summary>
        /// Game hour before which no attack roll can succeed; set only when the round roll passes.
        /// </summary>
        private float currentThresholdHour;

        /// <summary>
        /// Seconds left before another attack roll is allowed; ticks down in Update even while the
        /// ship is not landed.
        /// </summary>
        private float playerCooldownTimer = 0f;

        // Кэшированные ссылки на другие компоненты на том же GameObject
        private RansomJumpscare jumpscare;
        private RansomInfection infection;

        private void Awake()
        {
            // Looks up both sibling components once, so later frames reuse the cached references.
            jumpscare = GetComponent<RansomJumpscare>();
            infection = GetComponent<RansomInfection>();
        }

        /// <summary>
        /// Per-tier tuning read by CheckForNewMoon (base hour and round odds) and by Update
        /// (per-roll odds and the cooldown after a successful roll).
        /// </summary>
        private struct DifficultySettings
        {
            public float timeThresholdHour;
            public float perAttemptChance;
            public float roundChance;
            public float cooldownMinutes;
            public DifficultySettings(float threshold, float chance, float round, float cooldown)
            {
                timeThresholdHour = threshold;
                perAttemptChance = chance;
                roundChance = round;
                cooldownMinutes = cooldown;
            }
        }

        // --- Константы сложности (значения по умолчанию) ---
        private static readonly Dictionary<Difficulty, DifficultySettings> difficultySettings = new Dictionary<Difficulty, DifficultySettings> {
            { Difficulty.VeryEasy, new DifficultySettings(9f, 0.03f, 0.05f, 3) },
            { Difficulty.Easy,     new DifficultySettings(8f, 0.03f, 0.1f, 3) },
            { Difficulty.Medium,   new DifficultySettings(7f, 0.03f, 0.2f, 3) },
            { Difficulty.Hard,     new DifficultySettings(6f, 0.03f, 0.3f, 3) },
            { Difficulty.Hardcore, new DifficultySettings(5f, 0.03f, 0.4f, 3) }
        };

        /// <summary>
        /// Keys are matched after NormalizePlanetName strips leading digits and spaces, so they
        /// must be bare names; a Safe entry turns the hunt off on that moon.
        /// </summary>
        private static readonly Dictionary<string, Difficulty> planetDifficulty = new Dictionary<string, Difficulty>
        {
            { "Experimentation", Difficulty.VeryEasy }, { "Assurance", Difficulty.Easy }, { "Vow", Difficulty.Easy },
            { "March", Difficulty.Medium }, { "Adamance", Difficulty.Medium }, { "Offense", Difficulty.Medium },
            { "Rend", Difficulty.Hard }, { "Dine", Difficulty.Hard }, { "Embrion", Difficulty.Hard },
            { "Titan", Difficulty.Hardcore }, { "Artifice", Difficulty.Hardcore },
            { "Gordion", Difficulty.Safe },

            { "Aquatis", Difficulty.VeryEasy },
            { "Empra", Difficulty.Hardcore }, { "Hyx", Difficulty.Hardcore },
            { "Galerty", Difficulty.Safe },
            { "Shutter", Difficulty.Safe },
            { "Nostalgia", Difficulty.VeryEasy },
            { "Acidir", Difficulty.Hard }, { "Alcatras", Difficulty.Medium }, { "Asteroid-13", Difficulty.Medium },
            { "Atlantica", Difficulty.Medium }, { "Cosmocos", Difficulty.Hard }, { "Utril", Difficulty.Hard },
            { "Oldred", Difficulty.Hard }, { "Narcotic", Difficulty.Medium }, { "Etern", Difficulty.Hard },
            { "Junic", Difficulty.Easy }, { "Oxyde", Difficulty.Safe }, { "Hyve", Difficulty.Medium },
            { "Faith", Difficulty.Easy }, { "Cubatres", Difficulty.Hard }
        };

        /// <summary>
        /// Offsets in hours added to the tier's base hour for the easier tiers; the weights sum to
        /// 100, so each one reads as a percent, e.g. offset 0 is picked 12% of the time.
        /// </summary>
        private static readonly (float offset, float weight)[] softOffsetTable = new[] {
            (-4f, 3f), (-3f, 5f), (-2f, 7f), (-1f, 9f), (0f, 12f), (1f, 13f), (2f, 13f), (3f, 13f), (4f, 13f), (5f, 8f), (6f, 3f), (7f, 1f)
        };
        /// <summary>
        /// Used for Hard and Hardcore; the weights also sum to 100 but spread later, from two hours
        /// before the base hour to twelve after.
        /// </summary>
        private static readonly (float offset, float weight)[] hardOffsetTable = new[] {
            (-2f, 3f), (-1f, 6f), (0f, 8f), (1f, 8f), (2f, 9f), (3f, 9f), (4f, 9f), (5f, 9f), (6f, 9f), (7f, 8f), (8f, 8f), (9f, 6f), (10f, 4f), (11f, 3f), (12f, 1f)
        };
        /// <summary>
        /// Eclipse tables hold hours used directly as the threshold, not offsets, so the tier's
        /// base hour plays no part under eclipse.
        /// </summary>
        private static readonly (float offset, float weight)[] eclipseSoftTable = new[] {
            (3f, 8f), (4f, 11f), (5f, 12f), (6f, 12f), (7f, 11f), (8f, 10f), (9f, 10f), (10f, 10f), (11f, 5f)
        };
        private static readonly (float offset, float weight)[] eclipseHardTable = new[] {
            (2f, 3f), (3f, 10f), (4f, 16f), (5f, 17f), (6f, 17f), (7f, 15f), (8f, 10f), (9f, 10f)
        };

        /// <summary>
        /// Current gamble odds, shared by all instances and kept across rounds; RollGambling
        /// doubles it on each miss and drops it after a hit.
        /// </summary>
        private static float gamblingChance = 0.05f;
        /// <summary>
        /// Checked first in RollGambling; while false, no explosion roll is made and gamblingChance
        /// stays as it is.
        /// </summary>
        public static bool gamblingModeEnabled = false;

        // === Публичные методы для настроек ===
        public static void ApplyRoundChances(float veryEasy, float easy, float medium, float hard, float hardcore)
        {
            // Writes one round chance per tier; Safe is left out because it has no settings entry.
            SetRoundChance(Difficulty.VeryEasy, veryEasy);
            SetRoundChance(Difficulty.Easy, easy);
            SetRoundChance(Difficulty.Medium, medium);
            SetRoundChance(Difficulty.Hard, hard);
            SetRoundChance(Difficulty.Hardcore, hardcore);
        }

        public static void ApplyAggressiveness(float chance, float cooldownMinutes)
        {
            // Every tier gets the same per-roll chance and cooldown, so afterwards the tiers
            // differ only in base hour and round chance.
            var diffs = new[] { Difficulty.VeryEasy, Difficulty.Easy, Difficulty.Medium, Difficulty.Hard, Difficulty.Hardcore };
            foreach (var d in diffs)
            {
                // DifficultySettings is a struct, so this is a copy; only the write-back at the
                // end of the loop changes the table.
                var settings = difficultySettings[d];
                settings.perAttemptChance = chance;
                settings.cooldownMinutes = cooldownMinutes;
                difficultySettings[d] = settings;
            }
        }

        private static void SetRoundChance(Difficulty d, float newChance)
        {
            // Same copy, edit and write-back pattern as ApplyAggressiveness, needed because the
            // value is a struct.
            var settings = difficultySettings[d];
            settings.roundChance = newChance;
            difficultySettings[d] = settings;
        }
        // ====================================================================

        void Update()
        {
            // The cooldown ticks before any early return, so it keeps running between landings and
            // during other events.
            if (playerCooldownTimer > 0)
                playerCooldownTimer -= Time.deltaTime;

            // Leaving the moon clears lastPlanetName, so the next landing is treated as new.
            bool shipLanded = StartOfRound.Instance != null && StartOfRound.Instance.shipHasLanded;
            if (!shipLanded)
            {
                lastPlanetName = null;
                return;
            }

            // Runs on every landed frame but only does work when the normalized name changes.
            CheckForNewMoon();

            if (currentDifficulty == Difficulty.Safe || !roundActiveForRansom) return;

            // Общая проверка: не запускать проверку, если уже идёт какое-то событие
            if (jumpscare != null && jumpscare.IsActive) return;
            if (infection != null && infection.IsInfectionActive) return;
            if (playerCooldownTimer > 0) return;

            // ---- Игрок мёртв ----
            PlayerControllerB localPlayer = GameNetworkManager.Instance?.localPlayerController;
            if (localPlayer != null)
            {
                // A dead local player never rolls; checkTimer also stays frozen here because its
                // decrement comes later.
                if (localPlayer.isPlayerDead || localPlayer.health <= 0)
                    return;
            }
            // ------------------------------------------------

            checkTimer -= Time.deltaTime;
            if (checkTimer > 0) return;

            bool insideFactory = IsPlayerInsideFactory();
            // The timer is reset before the hour check, so before the threshold hour a roll
            // interval is still used up without effect.
            checkTimer = insideFactory ? insideFactoryCheckInterval : outsideFactoryCheckInterval;

            var settings = difficultySettings[currentDifficulty];

            // Example: the Medium base hour 7 plus a picked offset of -1 gives 6, so rolls can
            // succeed once the hour reaches 6.
            if (GetCurrentHour() < currentThresholdHour)
                return;

            // Example: with the default 0.03 chance and the 3-second interval, about one roll in
            // 33 succeeds, roughly once every 100 seconds.
            if (Random.value < settings.perAttemptChance)
            {
                // Set on every success, whether it leads to an explosion or a jumpscare; the
                // default 3 minutes becomes 180 seconds.
                playerCooldownTimer = settings.cooldownMinutes * 60f;
                // The gamble roll happens only after the attack roll succeeds, so its chance
                // applies on top of perAttemptChance.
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
            string raw = GetRawPlanetName();
            string normalized = NormalizePlanetName(raw);
            // Comparing against the last name keeps the round roll to once per landing, and
            // storing the name first stops a Safe moon from being re-evaluated every frame.
            if (normalized == lastPlanetName) return;
            lastPlanetName = normalized;

            // TryGetValue writes currentDifficulty even when it fails, so the fallback assignment
            // must follow it.
            if (!planetDifficulty.TryGetValue(normalized, out currentDifficulty))
                currentDifficulty = defaultModdedDifficulty;

            if (currentDifficulty == Difficulty.Safe)
            {
                roundActiveForRansom = false;
                return;
            }

            var settings = difficultySettings[currentDifficulty];
            bool isEclipse = IsEclipseWeather();
            float effectiveRoundChance = settings.roundChance;
            // Eclipse adds a flat 0.20, capped at 1; e.g. Medium's 0.2 becomes 0.4 and Hardcore's
            // 0.4 becomes 0.6.
            if (isEclipse) effectiveRoundChance = Mathf.Min(1f, effectiveRoundChance + 0.20f);
            roundActiveForRansom = Random.value < effectiveRoundChance;

            // Both timers are cleared so a previous moon's cooldown does not carry into this one.
            playerCooldownTimer = 0f;
            checkTimer = 0f;

            if (roundActiveForRansom)
            {
                bool isHard = currentDifficulty == Difficulty.Hard || currentDifficulty == Difficulty.Hardcore;
                if (isEclipse)
                {
                    var table = isHard ? eclipseHardTable : eclipseSoftTable;
                    currentThresholdHour = PickWeightedOffset(table);
                }
                else
                {
                    var offsetTable = isHard ? hardOffsetTable : softOffsetTable;
                    float offset = PickWeightedOffset(offsetTable);
                    // Clamped at zero, though the lowest result the shown tables can give is
                    // Medium's 7 minus 4, which is 3.
                    currentThresholdHour = Mathf.Max(0f, settings.timeThresholdHour + offset);
                }

                // Called only when the hunt is live this round, right after the threshold is set.
                if (infection != null)
                    infection.CaptureLootValue();
            }
        }

        private string GetRawPlanetName()
        {
            if (StartOfRound.Instance != null && StartOfRound.Instance.currentLevel != null)
                return StartOfRound.Instance.currentLevel.PlanetName;
            return "";
        }

        private string NormalizePlanetName(string raw)
        {
            // Null or empty names are returned unchanged.
            if (string.IsNullOrEmpty(raw)) return raw;
            int idx = 0;
            // Example: "41 Experimentation" skips "41 " and yields "Experimentation".
            while (idx < raw.Length && (char.IsDigit(raw[idx]) || raw[idx] == ' '))
                idx++;
            return raw.Substring(idx);
        }

        private bool IsPlayerInsideFactory()
        {
            PlayerControllerB localPlayer = GameNetworkManager.Instance?.localPlayerController;
            return localPlayer != null && localPlayer.isInsideFactory;
        }

        private bool IsEclipseWeather()
        {
            return StartOfRound.Instance != null
                   && StartOfRound.Instance.currentLevel != null
                   && StartOfRound.Instance.currentLevel.currentWeather == LevelWeatherType.Eclipsed;
        }

        private float GetCurrentHour()
        {
            if (TimeOfDay.Instance != null)
                return TimeOfDay.Instance.hour;
            // Without a TimeOfDay instance the hour reads 0, which is below every threshold the
            // tables can produce, so no attack roll can succeed.
            return 0f;
        }

        private float PickWeightedOffset((float offset, float weight)[] table)
        {
            float total = 0f;
            foreach (var e in table) total += e.weight;
            // Example with softOffsetTable: a roll of 20 passes the running totals 3, 8 and 15,
            // then stops at 24 and returns -1.
            float roll = Random.Range(0f, total);
            float accum = 0f;
            foreach (var e in table)
            {
                accum += e.weight;
                if (roll <= accum) return e.offset;
            }
            // Reached only if float rounding leaves the roll above the final total; it falls back
            // to the last entry.
            return table[table.Length - 1].offset;
        }

        public static bool RollGambling()
        {
            if (!gamblingModeEnabled)
                return false;

            // Example: misses take the chance from 0.05 to 0.1, 0.2, 0.4, 0.8 and then 1, after
            // which the next call almost surely hits and resets it to 0.01.
            bool hit = Random.value < gamblingChance;
            if (hit)
                gamblingChance = 0.01f;
            else
                gamblingChance = Mathf.Min(1f, gamblingChance * 2f);
            return hit;
        }

        public static void TriggerGamblingExplosion()
        {
            var player = GameNetworkManager.Instance?.localPlayerController;
            if (player == null) return;
            // Prefers the RansomNetworking component on the player and passes the position as
            // three floats to its server RPC; without it, Landmine.SpawnExplosion is called
            // directly at the player's position.
            var net = player.GetComponent<RansomNetworking>();
            if (net != null)
            {
                net.TriggerExplosionServerRpc(player.transform.position.x,
                                              player.transform.position.y,
                                              player.transform.position.z);
            }
            else
            {
                Landmine.SpawnExplosion(player.transform.position, true, 10f, 10f, 0, 0f, null, false);
            }
        }
    }
}
