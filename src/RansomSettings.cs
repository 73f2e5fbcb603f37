/*
 * Reads each add-on option from the BepInEx config file, registers it as a dropdown in the
 * LethalConfig menu, and turns each chosen preset into numbers written to static fields or setters
 * on RansomSpawner, RansomInfection and RansomJumpscare. The constructor binds all entries first,
 * then adds the menu items, then applies every preset once. Only after that does it attach change
 * handlers, and only to the four sound entries, so those are the only options re-applied while the
 * game runs. Four apply methods read the shared gamblingModeEnabled flag, which the gambling apply
 * sets before running them again. RansomConfig holds the single settings object that Setup
 * creates.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using LethalConfig;
using LethalConfig.ConfigItems;
using UnityEngine;
using UnityEngine.Networking;

namespace MyMonsterMod
{
    /// <summary>
    /// Owns one ConfigEntry per option. The properties are assigned only in the constructor, and
    /// other code reads the current choice through each entry's Value.
    /// </summary>
    public class RansomSettings
    {
        // — General Settings —
        public ConfigEntry<SpawnFrequencyPreset> SpawnFrequency    { get; private set; }
        public ConfigEntry<ReactionSpeedPreset> ReactionSpeed     { get; private set; }
        public ConfigEntry<RansomSumPreset>     RansomSum         { get; private set; }
        public ConfigEntry<AggressivenessPreset> Aggressiveness   { get; private set; }
        public ConfigEntry<PopupDurationPreset> PopupDuration     { get; private set; }
        public ConfigEntry<PopupTimingPreset>   PopupTiming       { get; private set; }
        public ConfigEntry<InfectionTimerPreset> InfectionTimer   { get; private set; }

        // — Extra Settings —
        public ConfigEntry<ControlHackPreset>  ControlHack  { get; private set; }
        public ConfigEntry<RansomDamagePreset> RansomDamage { get; private set; }
        /// <summary>
        /// The property is named Relapse, but its key in the file is AfterShock. BepInEx matches
        /// saved values by section and key, so changing that key string would lose the choice
        /// players have already stored.
        /// </summary>
        public ConfigEntry<AbsoluteRansomPreset> Relapse   { get; private set; }
        public ConfigEntry<LetsGoGamblingPreset> LetsGoGambling { get; private set; }

        // — Sounds —
        public ConfigEntry<InfectionMusicPreset>      InfectionMusicVolume { get; private set; }
        public ConfigEntry<SellSoundPreset>           SellSoundVolume      { get; private set; }
        public ConfigEntry<PopupSoundPreset>          PopupSoundVolume     { get; private set; }
        public ConfigEntry<CureSoundPreset>           CureSoundVolume      { get; private set; }

        /// <summary>
        /// Bind returns the saved value when the section and key already exist in the file, and
        /// writes the given default when they do not.
        /// </summary>
        public RansomSettings(ConfigFile cfg)
        {
            // When the loader returns null, only the menu icon is skipped, and the rest of setup
            // still runs.
            Sprite icon = AssetLoader.LoadSprite("icon.png");
            if (icon != null)
                LethalConfigManager.SetModIcon(icon);

            SpawnFrequency    = cfg.Bind("General Settings", "SpawnFrequency",   SpawnFrequencyPreset.Default, "Configure how often Ransom appears during the game");
            ReactionSpeed     = cfg.Bind("General Settings", "ReactionSpeed",    ReactionSpeedPreset.Default,  "Configure how hard it is to react to and avoid Ransom's jumpscare");
            RansomSum         = cfg.Bind("General Settings", "RansomSum",        RansomSumPreset.Default,      "Configure how much you need to pay as ransom");
            Aggressiveness    = cfg.Bind("General Settings", "Aggressiveness",   AggressivenessPreset.Default, "Configure how often Ransom attempts to attack during a round, and how long its cooldown is between attacks");
            PopupDuration     = cfg.Bind("General Settings", "PopupDuration",    PopupDurationPreset.Default,  "Configure how long each popup stays active on screen during an active ransom");
            PopupTiming       = cfg.Bind("General Settings", "PopupTiming",      PopupTimingPreset.Default,    "Configure how often popups appear during an active ransom");
            InfectionTimer    = cfg.Bind("General Settings", "InfectionTimer",   InfectionTimerPreset.Default, "Configure how much time you're given to pay the ransom");
            // Damage is stored under the General Settings section in the file and menu, even
            // though its property is declared with the extra settings.
            RansomDamage      = cfg.Bind("General Settings", "RansomDamage",     RansomDamagePreset.Default,   "Configure the damage from Ransom's first jumpscare");

            ControlHack       = cfg.Bind("Extra Settings",   "ControlHack",     ControlHackPreset.Off,        "When enabled, you get infinite stamina during an active ransom, but your controls are inverted");
            Relapse           = cfg.Bind("Extra Settings",   "AfterShock",      AbsoluteRansomPreset.Off,       "With a certain chance, after successfully fending off an attack, Ransom attacks again shortly after with no time to react \u2014 but selling items to Ransom is worth more while this is enabled");
            LetsGoGambling    = cfg.Bind("Extra Settings",   "LetsGoGambling",  LetsGoGamblingPreset.Off,       "When enabled, Ransom becomes weaker, but you get a small, steadily increasing chance of exploding");

            InfectionMusicVolume = cfg.Bind("Sounds", "InfectionMusicVolume", InfectionMusicPreset.Default, "Volume of the music.");
            SellSoundVolume      = cfg.Bind("Sounds", "SellSoundVolume",      SellSoundPreset.Default,      "Volume of the item-sell sound.");
            PopupSoundVolume     = cfg.Bind("Sounds", "PopupSoundVolume",     PopupSoundPreset.Default,     "Volume of the popup appearance sound.");
            CureSoundVolume      = cfg.Bind("Sounds", "CureSoundVolume",      CureSoundPreset.Default,      "Volume of the cure sound.");

            // Each dropdown wraps an entry bound above, so these calls have to come after the Bind
            // calls.
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<SpawnFrequencyPreset>(SpawnFrequency));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<ReactionSpeedPreset>(ReactionSpeed));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<RansomSumPreset>(RansomSum));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<AggressivenessPreset>(Aggressiveness));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<PopupDurationPreset>(PopupDuration));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<PopupTimingPreset>(PopupTiming));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<InfectionTimerPreset>(InfectionTimer));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<RansomDamagePreset>(RansomDamage));

            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<ControlHackPreset>(ControlHack));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<AbsoluteRansomPreset>(Relapse));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<LetsGoGamblingPreset>(LetsGoGambling));

            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<InfectionMusicPreset>(InfectionMusicVolume));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<SellSoundPreset>(SellSoundVolume));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<PopupSoundPreset>(PopupSoundVolume));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<CureSoundPreset>(CureSoundVolume));

            // Pushes every current value into the game once. This runs before the handlers below
            // are attached, so no handler fires during setup.
            ApplyAll();

            // Only the sound entries are re-applied when they change. The gameplay and extra
            // entries take effect only through ApplyAll at construction.
            InfectionMusicVolume.SettingChanged += (s, e) => ApplyInfectionMusicVolume(InfectionMusicVolume.Value);
            SellSoundVolume.SettingChanged      += (s, e) => ApplySellSoundVolume(SellSoundVolume.Value);
            PopupSoundVolume.SettingChanged     += (s, e) => ApplyPopupSoundVolume(PopupSoundVolume.Value);
            CureSoundVolume.SettingChanged      += (s, e) => ApplyCureSoundVolume(CureSoundVolume.Value);
        }

        /// <summary>
        /// The four gambling-dependent applies run first, using whatever gamblingModeEnabled held
        /// before. ApplyLetsGoGambling then sets the flag and runs them again, so their final
        /// values always match the gambling choice.
        /// </summary>
        private void ApplyAll()
        {
            ApplySpawnFrequency(SpawnFrequency.Value);
            ApplyReactionSpeed(ReactionSpeed.Value);
            ApplyRansomSum(RansomSum.Value);
            ApplyAggressiveness(Aggressiveness.Value);
            ApplyPopupDuration(PopupDuration.Value);
            ApplyPopupTiming(PopupTiming.Value);
            ApplyInfectionTimer(InfectionTimer.Value);
            ApplyRansomDamage(RansomDamage.Value);

            ApplyControlHack(ControlHack.Value);
            ApplyAbsoluteRansom(Relapse.Value);
            ApplyLetsGoGambling(LetsGoGambling.Value);

            ApplyInfectionMusicVolume(InfectionMusicVolume.Value);
            ApplySellSoundVolume(SellSoundVolume.Value);
            ApplyPopupSoundVolume(PopupSoundVolume.Value);
            ApplyCureSoundVolume(CureSoundVolume.Value);
        }

        /// <summary>
        /// Maps a preset to five values between 0 and 1, one per difficulty tier, and hands them to
        /// the spawner in a single call. The values rise from VeryEasy to Hardcore, except in
        /// Guaranteed, where all five are 1. Default and any unlisted preset use the default
        /// branch, where Medium, for example, gets 0.20.
        /// </summary>
        private void ApplySpawnFrequency(SpawnFrequencyPreset preset)
        {
            float veryEasy, easy, medium, hard, hardcore;
            switch (preset)
            {
                case SpawnFrequencyPreset.Guaranteed:
                    veryEasy = 1f; easy = 1f; medium = 1f; hard = 1f; hardcore = 1f; break;
                case SpawnFrequencyPreset.VeryOften:
                    veryEasy = 0.10f; easy = 0.20f; medium = 0.40f; hard = 0.60f; hardcore = 0.80f; break;
                case SpawnFrequencyPreset.Often:
                    veryEasy = 0.070f; easy = 0.15f; medium = 0.30f; hard = 0.45f; hardcore = 0.60f; break;
                case SpawnFrequencyPreset.Rare:
                    veryEasy = 0.03f; easy = 0.06f; medium = 0.11f; hard = 0.14f; hardcore = 0.20f; break;
                case SpawnFrequencyPreset.VeryRare:
                    veryEasy = 0.01f; easy = 0.04f; medium = 0.08f; hard = 0.12f; hardcore = 0.15f; break;
                default: // Default
                    veryEasy = 0.05f; easy = 0.10f; medium = 0.20f; hard = 0.30f; hardcore = 0.40f; break;
            }
            RansomSpawner.ApplyRoundChances(veryEasy, easy, medium, hard, hardcore);
        }

        /// <summary>
        /// Sets four jumpscare phase durations. Against Default (0.30, 0.40, 0.30, 0.20), Easy
        /// lengthens phases 1 and 2.5 and shortens phase 3 to 0.10. Hard shortens phases 1 and 2
        /// and raises phase 3 to 0.50.
        /// </summary>
        private void ApplyReactionSpeed(ReactionSpeedPreset preset)
        {
            float p1, p2, p2_5, p3;
            switch (preset)
            {
                case ReactionSpeedPreset.Hard:
                    p1 = 0.20f; p2 = 0.30f; p2_5 = 0.20f; p3 = 0.50f; break;
                case ReactionSpeedPreset.Easy:
                    p1 = 0.35f; p2 = 0.40f; p2_5 = 0.35f; p3 = 0.10f; break;
                default: // Default
                    p1 = 0.30f; p2 = 0.40f; p2_5 = 0.30f; p3 = 0.20f; break;
            }
            RansomJumpscare.phase1Duration   = p1;
            RansomJumpscare.phase2Duration   = p2;
            RansomJumpscare.phase2_5Duration = p2_5;
            RansomJumpscare.phase3Duration   = p3;
        }

        /// <summary>
        /// Picks a fraction and a minimum amount. With gambling on, 0.05 is subtracted from the
        /// fraction and the result is clamped at 0, so Default becomes 0.20 and BlackFriday becomes
        /// 0.05. The minimum is never changed by gambling.
        /// </summary>
        private void ApplyRansomSum(RansomSumPreset preset)
        {
            float percent;
            int minimum;
            switch (preset)
            {
                case RansomSumPreset.Unfair:
                    percent = 1.0f; minimum = 350; break;
                case RansomSumPreset.MrCrabs:
                    percent = 0.50f; minimum = 250; break;
                case RansomSumPreset.BigTaxes:
                    percent = 0.35f; minimum = 100; break;
                case RansomSumPreset.BlackFriday:
                    percent = 0.10f; minimum = 25; break;
                default:
                    percent = 0.25f; minimum = 50; break;
            }
            if (RansomSpawner.gamblingModeEnabled)
                percent = Mathf.Max(0f, percent - 0.05f);
            RansomInfection.ransomPercent = percent;
            RansomInfection.ransomMinimum = minimum;
        }

        /// <summary>
        /// Angry has the shortest cooldown and the highest chance (2.10, 0.07), and Kind has the
        /// longest and the lowest (4.00, 0.01). Gambling adds 0.5 to the cooldown only, so Angry
        /// becomes 2.60; the chance is passed on unchanged.
        /// </summary>
        private void ApplyAggressiveness(AggressivenessPreset preset)
        {
            float cooldown;
            float chance;
            switch (preset)
            {
                case AggressivenessPreset.Angry:
                    cooldown = 2.10f; chance = 0.07f; break;
                case AggressivenessPreset.Kind:
                    cooldown = 4.00f; chance = 0.01f; break;
                default:
                    cooldown = 3.00f; chance = 0.04f; break;
            }
            if (RansomSpawner.gamblingModeEnabled)
                cooldown += 0.5f;
            RansomSpawner.ApplyAggressiveness(chance, cooldown);
        }

        /// <summary>
        /// Sets the lifetime of each popup. Gambling shortens it by 3 but never below 1: Default 8
        /// becomes 5, and Quarantine 4 drops to the floor of 1.
        /// </summary>
        private void ApplyPopupDuration(PopupDurationPreset preset)
        {
            float dur;
            switch (preset)
            {
                case PopupDurationPreset.Nightmare: dur = 18.0f; break;
                case PopupDurationPreset.StubbornVirus:     dur = 12.0f; break;
                case PopupDurationPreset.Quarantine:  dur = 4.0f;  break;
                default:                          dur = 8.0f;  break;
            }
            if (RansomSpawner.gamblingModeEnabled)
                dur = Mathf.Max(1f, dur - 3f);
            RansomInfection.microPopupLifetime = dur;
        }

        /// <summary>
        /// The disabled flag is reset first, so switching away from Disabled turns spawning back
        /// on. Disabled itself writes no intervals, so the three interval fields keep whatever they
        /// held before. Every other preset sets a normal, an urgent and a critical interval that
        /// shrink in that order, for example Default 3.00, 1.50 and 0.50.
        /// </summary>
        private void ApplyPopupTiming(PopupTimingPreset preset)
        {
            RansomInfection.popupSpawningDisabledAfterInitial = false;
            switch (preset)
            {
                case PopupTimingPreset.Hell:
                    RansomInfection.microPopupSpawnInterval = 0.50f;
                    RansomInfection.microPopupSpawnIntervalUrgent = 0.25f;
                    RansomInfection.microPopupSpawnIntervalCritical = 0.10f;
                    break;
                case PopupTimingPreset.CantSeeAnything:
                    RansomInfection.microPopupSpawnInterval = 1.50f;
                    RansomInfection.microPopupSpawnIntervalUrgent = 0.80f;
                    RansomInfection.microPopupSpawnIntervalCritical = 0.30f;
                    break;
                case PopupTimingPreset.Antivirus:
                    RansomInfection.microPopupSpawnInterval = 5.00f;
                    RansomInfection.microPopupSpawnIntervalUrgent = 3.00f;
                    RansomInfection.microPopupSpawnIntervalCritical = 1.50f;
                    break;
                case PopupTimingPreset.Easy:
                    RansomInfection.microPopupSpawnInterval = 8.00f;
                    RansomInfection.microPopupSpawnIntervalUrgent = 5.00f;
                    RansomInfection.microPopupSpawnIntervalCritical = 3.00f;
                    break;
                case PopupTimingPreset.Disabled:
                    RansomInfection.popupSpawningDisabledAfterInitial = true;
                    break;
                default:
                    RansomInfection.microPopupSpawnInterval = 3.00f;
                    RansomInfection.microPopupSpawnIntervalUrgent = 1.50f;
                    RansomInfection.microPopupSpawnIntervalCritical = 0.50f;
                    break;
            }
        }

        /// <summary>
        /// Each preset sets the duration, the music variant index and the stage-2 threshold
        /// together. NoNeedToRush uses 124 with threshold 61 and variant 2, while ThinkFaster pairs
        /// 45 with the default threshold of 30.
        /// </summary>
        private void ApplyInfectionTimer(InfectionTimerPreset preset)
        {
            switch (preset)
            {
                case InfectionTimerPreset.ThinkFaster:
                    RansomInfection.infectionDuration = 45f;
                    RansomInfection.infectionMusicVariant = 1;
                    RansomInfection.stage2ThresholdSeconds = 30f;
                    break;
                case InfectionTimerPreset.NoNeedToRush:
                    RansomInfection.infectionDuration = 124f;
                    RansomInfection.infectionMusicVariant = 2;
                    RansomInfection.stage2ThresholdSeconds = 61f;
                    break;
                default:
                    RansomInfection.infectionDuration = 90f;
                    RansomInfection.infectionMusicVariant = 0;
                    RansomInfection.stage2ThresholdSeconds = 30f;
                    break;
            }
        }

        /// <summary>
        /// Only stores a flag; nothing in this method touches input bindings.
        /// </summary>
        private void ApplyControlHack(ControlHackPreset preset)
        {
            RansomInfection.invertControlsEnabled = (preset == ControlHackPreset.On);
        }

        /// <summary>
        /// The presets map to 666, 90, 50, 0, and 30 for Default. Gambling subtracts 15 with a
        /// floor of 0, so Default deals 15, Half deals 35, and Safe stays at 0.
        /// </summary>
        private void ApplyRansomDamage(RansomDamagePreset preset)
        {
            int dmg;
            switch (preset)
            {
                case RansomDamagePreset.Lethal: dmg = 666; break;
                case RansomDamagePreset.A90:    dmg = 90;  break;
                case RansomDamagePreset.Half:   dmg = 50;  break;
                case RansomDamagePreset.Safe:   dmg = 0;   break;
                default:                        dmg = 30;  break;
            }
            if (RansomSpawner.gamblingModeEnabled)
                dmg = Mathf.Max(0, dmg - 15);
            RansomJumpscare.phase4DamageAmount = dmg;
        }

        /// <summary>
        /// Every preset except Off sets a nonzero chance and also raises the sell multiplier to
        /// 1.33. Off falls into the default branch, which gives chance 0 and multiplier 1.
        /// </summary>
        private void ApplyAbsoluteRansom(AbsoluteRansomPreset preset)
        {
            switch (preset)
            {
                case AbsoluteRansomPreset.Often:    RansomJumpscare.absoluteRansomChance = 0.40f; break;
                case AbsoluteRansomPreset.Rare:     RansomJumpscare.absoluteRansomChance = 0.15f; break;
                case AbsoluteRansomPreset.VeryRare: RansomJumpscare.absoluteRansomChance = 0.05f; break;
                default:                            RansomJumpscare.absoluteRansomChance = 0.00f; break;
            }

            RansomInfection.sellValueMultiplier = (preset == AbsoluteRansomPreset.Off) ? 1f : 1.33f;
        }

        /// <summary>
        /// Sets the flag before re-running the four applies that read it, so their stored values
        /// reflect the new choice. Because ApplyAll calls this after those four, this call
        /// overrides what they wrote there. No change handler calls this method.
        /// </summary>
        private void ApplyLetsGoGambling(LetsGoGamblingPreset preset)
        {
            RansomSpawner.gamblingModeEnabled = (preset == LetsGoGamblingPreset.On);
            ApplyRansomSum(RansomSum.Value);
            ApplyRansomDamage(RansomDamage.Value);
            ApplyPopupDuration(PopupDuration.Value);
            ApplyAggressiveness(Aggressiveness.Value);
        }

        /// <summary>
        /// Off only clears the enabled flag and leaves the multiplier at its previous value. Every
        /// other preset re-enables the music, and Default or any unlisted value uses 1.0.
        /// </summary>
        private void ApplyInfectionMusicVolume(InfectionMusicPreset preset)
        {
            switch (preset)
            {
                case InfectionMusicPreset.SlightlyQuieter:
                    RansomInfection.infectionMusicEnabled = true;
                    RansomInfection.infectionMusicVolumeMultiplier = 0.8f;
                    break;
                case InfectionMusicPreset.Quieter:
                    RansomInfection.infectionMusicEnabled = true;
                    RansomInfection.infectionMusicVolumeMultiplier = 0.5f;
                    break;
                case InfectionMusicPreset.Off:
                    RansomInfection.infectionMusicEnabled = false;
                    break;
                default:
                    RansomInfection.infectionMusicEnabled = true;
                    RansomInfection.infectionMusicVolumeMultiplier = 1.0f;
                    break;
            }
        }

        /// <summary>
        /// Quieter gives 0.5, SlightlyQuieter gives 0.8, and anything else gives 1.0. The lowest
        /// value this setting can produce is 0.5.
        /// </summary>
        private void ApplySellSoundVolume(SellSoundPreset preset)
        {
            if (preset == SellSoundPreset.Quieter)
                RansomInfection.sellSoundVolumeMultiplier = 0.5f;
            else if (preset == SellSoundPreset.SlightlyQuieter)
                RansomInfection.sellSoundVolumeMultiplier = 0.8f;
            else
                RansomInfection.sellSoundVolumeMultiplier = 1.0f;
        }

        /// <summary>
        /// Uses the same 0.5, 0.8 and 1.0 mapping, and is called again by the handler attached in
        /// the constructor.
        /// </summary>
        private void ApplyPopupSoundVolume(PopupSoundPreset preset)
        {
            if (preset == PopupSoundPreset.Quieter)
                RansomInfection.popupSoundVolumeMultiplier = 0.5f;
            else if (preset == PopupSoundPreset.SlightlyQuieter)
                RansomInfection.popupSoundVolumeMultiplier = 0.8f;
            else
                RansomInfection.popupSoundVolumeMultiplier = 1.0f;
        }

        /// <summary>
        /// Uses the same mapping as the other sound volumes. Any preset that is neither Quieter nor
        /// SlightlyQuieter restores full volume.
        /// </summary>
        private void ApplyCureSoundVolume(CureSoundPreset preset)
        {
            if (preset == CureSoundPreset.Quieter)
                RansomInfection.cureSoundVolumeMultiplier = 0.5f;
            else if (preset == CureSoundPreset.SlightlyQuieter)
                RansomInfection.cureSoundVolumeMultiplier = 0.8f;
            else
                RansomInfection.cureSoundVolumeMultiplier = 1.0f;
        }

    }

    /// <summary>
    /// Instance stays null until Setup runs, so Setup has to be called before any code reads it.
    /// Each call builds a new settings object, which binds and applies every option again.
    /// </summary>
    public static class RansomConfig
    {
        public static RansomSettings Instance;
        public static void Setup(ConfigFile config) => Instance = new RansomSettings(config);
    }
}
