/*
 * Binds every Ransom setting in a BepInEx config file, shows each one as a LethalConfig dropdown,
 * and turns each chosen preset into numbers. Those numbers go into static fields on RansomSpawner,
 * RansomJumpscare, RansomInfection and RansomComplexHack. RansomConfig.Setup builds the one
 * RansomSettings instance, whose constructor binds, registers and then applies every preset once
 * through ApplyAll. Afterwards only the four sound volumes are re-applied when their entries
 * change. Per-moon difficulty entries are bound separately by TryRegisterMoonDifficulties, which
 * waits until StartOfRound has a levels list and then does its work only once. Because
 * ApplyLetsGoGambling writes a flag that four other apply methods read, the order of calls in
 * ApplyAll matters.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameNetcodeStuff;
using LethalConfig;
using LethalConfig.ConfigItems;
using UnityEngine;

namespace MyMonsterMod
{
    /// <summary>
    /// Holds the bound ConfigEntry for each global option; the properties are assigned only in the
    /// constructor, and the same entry objects are both wrapped by the dropdowns and read by the
    /// apply methods.
    /// </summary>
    public class RansomSettings
    {
        public ConfigEntry<SpawnFrequencyPreset> SpawnFrequency { get; private set; }
        public ConfigEntry<ReactionSpeedPreset> ReactionSpeed { get; private set; }
        public ConfigEntry<RansomSumPreset> RansomSum { get; private set; }
        public ConfigEntry<AggressivenessPreset> Aggressiveness { get; private set; }
        public ConfigEntry<PopupDurationPreset> PopupDuration { get; private set; }
        public ConfigEntry<PopupTimingPreset> PopupTiming { get; private set; }
        public ConfigEntry<InfectionTimerPreset> InfectionTimer { get; private set; }
        public ConfigEntry<ControlHackPreset> ControlHack { get; private set; }
        public ConfigEntry<RansomDamagePreset> RansomDamage { get; private set; }
        /// <summary>
        /// This property, its enum type and its saved key ("AfterShock") use three different names
        /// for one setting; ApplyAbsoluteRansom is the method that consumes it.
        /// </summary>
        public ConfigEntry<AbsoluteRansomPreset> Relapse { get; private set; }
        public ConfigEntry<LetsGoGamblingPreset> LetsGoGambling { get; private set; }
        public ConfigEntry<RedVignettePreset> RedVignette { get; private set; }
        public ConfigEntry<EdgeNoisePreset> ScreenEdgeNoise { get; private set; }
        public ConfigEntry<ComplexHackPreset> ComplexHack { get; private set; }
        public ConfigEntry<PartyModePreset> PartyMode { get; private set; }
        public ConfigEntry<InfectionMusicPreset> InfectionMusicVolume { get; private set; }
        public ConfigEntry<SellSoundPreset> SellSoundVolume { get; private set; }
        public ConfigEntry<PopupSoundPreset> PopupSoundVolume { get; private set; }
        public ConfigEntry<CureSoundPreset> CureSoundVolume { get; private set; }

        public RansomSettings(ConfigFile cfg)
        {
            // The icon is optional: when the sprite cannot be loaded, the settings are still bound
            // and registered, only without a custom icon.
            Sprite modIcon = AssetLoader.LoadSprite("icon.png");
            if (modIcon != null)
            {
                LethalConfigManager.SetModIcon(modIcon);
            }

            // The section and key strings identify the saved value in the config file, so renaming
            // them makes existing user choices fall back to the default given here.
            SpawnFrequency = cfg.Bind("General Settings", "SpawnFrequency", SpawnFrequencyPreset.Default,
                "Configure how often Ransom appears during the game");
            ReactionSpeed = cfg.Bind("General Settings", "ReactionSpeed", ReactionSpeedPreset.Default,
                "Configure how hard it is to react to and avoid Ransom's jumpscare");
            RansomSum = cfg.Bind("General Settings", "RansomSum", RansomSumPreset.Default,
                "Configure how much you need to pay as ransom");
            Aggressiveness = cfg.Bind("General Settings", "Aggressiveness", AggressivenessPreset.Default,
                "Configure how often Ransom attempts to attack during a round, and how long its cooldown is between attacks");
            InfectionTimer = cfg.Bind("General Settings", "InfectionTimer", InfectionTimerPreset.Default,
                "Configure how much time you're given to pay the ransom");
            RansomDamage = cfg.Bind("General Settings", "RansomDamage", RansomDamagePreset.Default,
                "Configure the damage from Ransom's first jumpscare");
            ControlHack = cfg.Bind("Modifiers", "ControlHack", ControlHackPreset.Off,
                "When enabled, you get infinite stamina during an active ransom, but your controls are inverted");
            Relapse = cfg.Bind("Modifiers", "AfterShock", AbsoluteRansomPreset.Off,
                "With a certain chance, after successfully fending off an attack, Ransom attacks again shortly after with no time to react — but selling items to Ransom is worth more while this is enabled");
            LetsGoGambling = cfg.Bind("Modifiers", "LetsGoGambling", LetsGoGamblingPreset.Off,
                "When enabled, you have a small, steadily increasing chance of exploding when Ransom would appear — but paying off a ransom fully heals you");
            // The dependency stated in this description is not enforced by this class:
            // ApplyPartyMode stores its flag whatever ComplexHack is set to.
            PartyMode = cfg.Bind("Modifiers", "PartyMode", PartyModePreset.Off,
                "Requires ComplexHack to be enabled. During the infection, the facility lighting will switch from red to some cool party lights");
            RedVignette = cfg.Bind("Visual", "RedVignette", RedVignettePreset.On,
                "Show the red vignette around the screen during an active ransom");
            ScreenEdgeNoise = cfg.Bind("Visual", "ScreenEdgeNoise", EdgeNoisePreset.On,
                "Show red pixel noise along the screen edges during an active ransom");
            ComplexHack = cfg.Bind("Visual", "ComplexHack", ComplexHackPreset.On,
                "When enabled, the facility lights turn red while any player in the lobby is infected. For the best experience, everyone in the lobby should have this enabled");
            PopupDuration = cfg.Bind("Visual", "PopupDuration", PopupDurationPreset.Default,
                "Configure how long each popup stays active on screen during an active ransom");
            PopupTiming = cfg.Bind("Visual", "PopupTiming", PopupTimingPreset.Default,
                "Configure how often popups appear during an active ransom");
            InfectionMusicVolume = cfg.Bind("Sounds", "InfectionMusicVolume", InfectionMusicPreset.Default,
                "Volume of the music.");
            SellSoundVolume = cfg.Bind("Sounds", "SellSoundVolume", SellSoundPreset.Default,
                "Volume of the item-sell sound.");
            PopupSoundVolume = cfg.Bind("Sounds", "PopupSoundVolume", PopupSoundPreset.Default,
                "Volume of the popup appearance sound.");
            CureSoundVolume = cfg.Bind("Sounds", "CureSoundVolume", CureSoundPreset.Default,
                "Volume of the cure sound.");

            // Each entry is wrapped as an enum dropdown so it can be edited in LethalConfig's
            // in-game menu.
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<SpawnFrequencyPreset>(SpawnFrequency));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<ReactionSpeedPreset>(ReactionSpeed));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<RansomSumPreset>(RansomSum));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<AggressivenessPreset>(Aggressiveness));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<InfectionTimerPreset>(InfectionTimer));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<RansomDamagePreset>(RansomDamage));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<ControlHackPreset>(ControlHack));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<AbsoluteRansomPreset>(Relapse));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<LetsGoGamblingPreset>(LetsGoGambling));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<PartyModePreset>(PartyMode));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<RedVignettePreset>(RedVignette));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<EdgeNoisePreset>(ScreenEdgeNoise));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<ComplexHackPreset>(ComplexHack));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<PopupDurationPreset>(PopupDuration));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<PopupTimingPreset>(PopupTiming));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<InfectionMusicPreset>(InfectionMusicVolume));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<SellSoundPreset>(SellSoundVolume));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<PopupSoundPreset>(PopupSoundVolume));
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<CureSoundPreset>(CureSoundVolume));

            // Runs after every Bind call so that the values read back from the config file, not
            // just the defaults, are pushed into the static fields.
            ApplyAll();

            // Only these four entries get change handlers, so a volume change takes effect at
            // once. The other entries are written to static fields only by the single ApplyAll
            // call above.
            InfectionMusicVolume.SettingChanged += (s, e) => ApplyInfectionMusicVolume(InfectionMusicVolume.Value);
            SellSoundVolume.SettingChanged += (s, e) => ApplySellSoundVolume(SellSoundVolume.Value);
            PopupSoundVolume.SettingChanged += (s, e) => ApplyPopupSoundVolume(PopupSoundVolume.Value);
            CureSoundVolume.SettingChanged += (s, e) => ApplyCureSoundVolume(CureSoundVolume.Value);
        }

        /// <summary>
        /// Order matters here. RansomSum, Aggressiveness, PopupDuration and RansomDamage read
        /// RansomSpawner.gamblingModeEnabled, so ApplyLetsGoGambling sets it before them.
        /// </summary>
        private void ApplyAll()
        {
            ApplyLetsGoGambling(LetsGoGambling.Value);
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
            ApplyRedVignette(RedVignette.Value);
            ApplyEdgeNoise(ScreenEdgeNoise.Value);
            ApplyComplexHack(ComplexHack.Value);
            ApplyPartyMode(PartyMode.Value);
            // The four volume applies run here for the initial values and again from the
            // SettingChanged handlers for later edits.
            ApplyInfectionMusicVolume(InfectionMusicVolume.Value);
            ApplySellSoundVolume(SellSoundVolume.Value);
            ApplyPopupSoundVolume(PopupSoundVolume.Value);
            ApplyCureSoundVolume(CureSoundVolume.Value);
        }

        /// <summary>
        /// Each preset gives one spawn chance per difficulty tier, and the chances rise from
        /// VeryEasy to Hardcore. Always forces 1.00 on every tier. Any enum value not listed falls through to
        /// the Default row.
        /// </summary>
        private void ApplySpawnFrequency(SpawnFrequencyPreset preset)
        {
            float veryEasy, easy, medium, hard, hardcore;
            switch (preset)
            {
                case SpawnFrequencyPreset.Always:
                    veryEasy = 1.00f; easy = 1.00f; medium = 1.00f; hard = 1.00f; hardcore = 1.00f;
                    break;
                case SpawnFrequencyPreset.VeryOften:
                    veryEasy = 0.22f; easy = 0.35f; medium = 0.50f; hard = 0.60f; hardcore = 0.80f;
                    break;
                case SpawnFrequencyPreset.Often:
                    veryEasy = 0.14f; easy = 0.20f; medium = 0.33f; hard = 0.45f; hardcore = 0.60f;
                    break;
                case SpawnFrequencyPreset.Rare:
                    veryEasy = 0.03f; easy = 0.06f; medium = 0.13f; hard = 0.16f; hardcore = 0.25f;
                    break;
                case SpawnFrequencyPreset.VeryRare:
                    veryEasy = 0.01f; easy = 0.04f; medium = 0.07f; hard = 0.10f; hardcore = 0.15f;
                    break;
                default: // Default
                    // For example, Default gives a 0.22 chance on a Medium moon, compared with 0.50
                    // under VeryOften.
                    veryEasy = 0.05f; easy = 0.10f; medium = 0.22f; hard = 0.30f; hardcore = 0.40f;
                    break;
            }
            // The five chances are passed in tier order, VeryEasy first and Hardcore last.
            RansomSpawner.ApplyRoundChances(veryEasy, easy, medium, hard, hardcore);
        }

        /// <summary>
        /// Writes the four jumpscare phase durations. Each preset only redistributes the same
        /// total, 1.2: Default is 0.3+0.4+0.3+0.2, Hard is 0.2+0.3+0.2+0.5 and Easy is
        /// 0.35+0.4+0.35+0.1. Hard shortens the early phases and lengthens phase 3, and Easy does
        /// the reverse.
        /// </summary>
        private void ApplyReactionSpeed(ReactionSpeedPreset preset)
        {
            float p1, p2, p2_5, p3;
            switch (preset)
            {
                case ReactionSpeedPreset.Hard:
                    p1 = 0.2f; p2 = 0.3f; p2_5 = 0.2f; p3 = 0.5f;
                    break;
                case ReactionSpeedPreset.Easy:
                    p1 = 0.35f; p2 = 0.4f; p2_5 = 0.35f; p3 = 0.1f;
                    break;
                default: // Default
                    p1 = 0.3f; p2 = 0.4f; p2_5 = 0.3f; p3 = 0.2f;
                    break;
            }
            RansomJumpscare.phase1Duration = p1;
            RansomJumpscare.phase2Duration = p2;
            RansomJumpscare.phase2_5Duration = p2_5;
            RansomJumpscare.phase3Duration = p3;
        }

        /// <summary>
        /// Picks a ransom percentage and a fixed minimum for RansomInfection. Gambling mode lowers
        /// only the percentage; the minimum is left as chosen.
        /// </summary>
        private void ApplyRansomSum(RansomSumPreset preset)
        {
            float percent;
            int minimum;
            switch (preset)
            {
                case RansomSumPreset.Unfair:
                    percent = 1.00f; minimum = 350;
                    break;
                case RansomSumPreset.MrCrabs:
                    percent = 0.50f; minimum = 250;
                    break;
                case RansomSumPreset.BigTaxes:
                    percent = 0.30f; minimum = 100;
                    break;
                case RansomSumPreset.BlackFriday:
                    percent = 0.10f; minimum = 25;
                    break;
                default: // Default
                    percent = 0.17f; minimum = 50;
                    break;
            }
            // Subtract 5% while LetsGoGambling is on
            if (RansomSpawner.gamblingModeEnabled)
            {
                // For example, Default goes from 0.17 to 0.12 and BlackFriday from 0.10 to 0.05.
                // The floor at 0 is never reached by the listed presets, whose lowest value is
                // 0.10.
                percent = Mathf.Max(0f, percent - 0.05f);
            }
            RansomInfection.ransomPercent = percent;
            RansomInfection.ransomMinimum = minimum;
        }

        /// <summary>
        /// Chooses a cooldown and a pressure value for RansomSpawner. Gambling mode adds to the
        /// cooldown only, so pressure is the same with or without it.
        /// </summary>
        private void ApplyAggressiveness(AggressivenessPreset preset)
        {
            // cooldown, pressure
            float cooldown, pressure;
            switch (preset)
            {
                case AggressivenessPreset.Angry:
                    cooldown = 2.1f; pressure = 0.09f;
                    break;
                case AggressivenessPreset.Kind:
                    cooldown = 4.0f; pressure = 0.01f;
                    break;
                default: // Default
                    cooldown = 3.0f; pressure = 0.04f;
                    break;
            }
            // +0.5s cooldown while LetsGoGambling is on
            if (RansomSpawner.gamblingModeEnabled)
            {
                // For example, Angry's 2.1 becomes 2.6 and Kind's 4.0 becomes 4.5.
                cooldown += 0.5f;
            }
            // The argument order is pressure first, then cooldown, which is the reverse of how the
            // locals are declared above.
            RansomSpawner.ApplyAggressiveness(pressure, cooldown);
        }

        /// <summary>
        /// Sets how long each micro popup lives. Gambling mode shortens every preset by 3 but never
        /// below 1.
        /// </summary>
        private void ApplyPopupDuration(PopupDurationPreset preset)
        {
            float lifetime;
            switch (preset)
            {
                case PopupDurationPreset.Nightmare:
                    lifetime = 18f; break;
                case PopupDurationPreset.StubbornVirus:
                    lifetime = 12f; break;
                case PopupDurationPreset.Quarantine:
                    lifetime = 4f; break;
                default: // Default
                    lifetime = 8f; break;
            }
            // Subtract 3s while LetsGoGambling is on (floor at 1s)
            if (RansomSpawner.gamblingModeEnabled)
            {
                // Nightmare goes from 18 to 15 and Default from 8 to 5. Quarantine lands exactly
                // on the floor, since 4 - 3 = 1.
                lifetime = Mathf.Max(1f, lifetime - 3f);
            }
            RansomInfection.microPopupLifetime = lifetime;
        }

        private void ApplyPopupTiming(PopupTimingPreset preset)
        {
            // Always reset in case a previous preset disabled it
            RansomInfection.popupSpawningDisabledAfterInitial = false;

            // Each active preset sets three intervals that shrink from normal to urgent to
            // critical; Default, for example, uses 3, 1.5 and 0.5.
            switch (preset)
            {
                case PopupTimingPreset.Hell:
                    RansomInfection.microPopupSpawnInterval = 0.5f;
                    RansomInfection.microPopupSpawnIntervalUrgent = 0.25f;
                    RansomInfection.microPopupSpawnIntervalCritical = 0.1f;
                    break;
                case PopupTimingPreset.CantSeeAnything:
                    RansomInfection.microPopupSpawnInterval = 1.5f;
                    RansomInfection.microPopupSpawnIntervalUrgent = 0.8f;
                    RansomInfection.microPopupSpawnIntervalCritical = 0.3f;
                    break;
                case PopupTimingPreset.Antivirus:
                    RansomInfection.microPopupSpawnInterval = 5f;
                    RansomInfection.microPopupSpawnIntervalUrgent = 3f;
                    RansomInfection.microPopupSpawnIntervalCritical = 1.5f;
                    break;
                case PopupTimingPreset.Easy:
                    RansomInfection.microPopupSpawnInterval = 8f;
                    RansomInfection.microPopupSpawnIntervalUrgent = 5f;
                    RansomInfection.microPopupSpawnIntervalCritical = 3f;
                    break;
                case PopupTimingPreset.Disabled:
                    // Disabled sets only the flag and leaves the three intervals as they were.
                    // Switching from Hell to Disabled therefore keeps 0.5/0.25/0.1 stored while
                    // spawning after the initial popups is turned off.
                    RansomInfection.popupSpawningDisabledAfterInitial = true;
                    break;
                default: // Default
                    RansomInfection.microPopupSpawnInterval = 3f;
                    RansomInfection.microPopupSpawnIntervalUrgent = 1.5f;
                    RansomInfection.microPopupSpawnIntervalCritical = 0.5f;
                    break;
            }
        }

        /// <summary>
        /// Sets the duration, music variant number and stage-2 threshold together, so each timer
        /// preset is a consistent triple. Default and ThinkFaster share the 30 threshold, while
        /// NoNeedToRush uses 61 with its 124 duration.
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
                default: // Default
                    RansomInfection.infectionDuration = 90f;
                    RansomInfection.infectionMusicVariant = 0;
                    RansomInfection.stage2ThresholdSeconds = 30f;
                    break;
            }
        }

        private void ApplyControlHack(ControlHackPreset preset)
        {
            // Any value other than On, including values not named in the enum, turns the control
            // inversion off.
            RansomInfection.invertControlsEnabled = (preset == ControlHackPreset.On);
        }

        /// <summary>
        /// Selects the phase 4 damage amount. Gambling mode subtracts 15 with a floor of 0: Default
        /// 30 becomes 15, Lethal 666 becomes 651 and Safe stays at 0.
        /// </summary>
        private void ApplyRansomDamage(RansomDamagePreset preset)
        {
            int damage;
            switch (preset)
            {
                case RansomDamagePreset.Lethal:
                    damage = 666; break;
                case RansomDamagePreset.A90:
                    damage = 90; break;
                case RansomDamagePreset.Half:
                    damage = 50; break;
                case RansomDamagePreset.Safe:
                    damage = 0; break;
                default: // Default
                    damage = 30; break;
            }
            // Subtract 15 HP while LetsGoGambling is on (floor at 0)
            if (RansomSpawner.gamblingModeEnabled)
            {
                damage = Mathf.Max(0, damage - 15);
            }
            RansomJumpscare.phase4DamageAmount = damage;
        }

        private void ApplyPartyMode(PartyModePreset preset)
        {
            // Only the flag is stored here; whether ComplexHack is also on is not checked.
            RansomComplexHack.partyModeInConfig = (preset == PartyModePreset.On);
        }

        /// <summary>
        /// Sets the repeat-attack chance and the sell multiplier as a pair, so the 1.25 sell bonus
        /// exists only while the 0.2 chance is active. Any value other than On is treated as Off.
        /// </summary>
        private void ApplyAbsoluteRansom(AbsoluteRansomPreset preset)
        {
            if (preset == AbsoluteRansomPreset.On)
            {
                RansomJumpscare.absoluteRansomChance = 0.2f;
                RansomInfection.sellValueMultiplier = 1.25f;
            }
            else // Off
            {
                RansomJumpscare.absoluteRansomChance = 0f;
                RansomInfection.sellValueMultiplier = 1f;
            }
        }

        /// <summary>
        /// Must run before the four apply methods that read gamblingModeEnabled. Their adjustments
        /// are computed when they are applied, so changing this flag later does not by itself
        /// rescale the values they have already written.
        /// </summary>
        private void ApplyLetsGoGambling(LetsGoGamblingPreset preset)
        {
            RansomSpawner.gamblingModeEnabled = (preset == LetsGoGamblingPreset.On);
        }

        private void ApplyRedVignette(RedVignettePreset preset)
        {
            RansomInfection.vignetteEnabled = (preset == RedVignettePreset.On);
        }

        private void ApplyEdgeNoise(EdgeNoisePreset preset)
        {
            RansomInfection.edgeNoiseEnabled = (preset == EdgeNoisePreset.On);
        }

        /// <summary>
        /// The stored flag only mirrors the local setting; RansomComplexHack decides what to do
        /// with it.
        /// </summary>
        private void ApplyComplexHack(ComplexHackPreset preset)
        {
            RansomComplexHack.enabledInConfig = (preset == ComplexHackPreset.On);
        }

        /// <summary>
        /// Off clears only the enabled flag and leaves the previous volume multiplier in place; the
        /// other presets set the flag and a multiplier together.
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
                default: // Default
                    RansomInfection.infectionMusicEnabled = true;
                    RansomInfection.infectionMusicVolumeMultiplier = 1f;
                    break;
            }
        }

        /// <summary>
        /// Unlike the music setting, Off is expressed as a zero multiplier rather than a separate
        /// flag. Default and any unlisted value give full volume, 1.
        /// </summary>
        private void ApplySellSoundVolume(SellSoundPreset preset)
        {
            if (preset == SellSoundPreset.Off)                   RansomInfection.sellSoundVolumeMultiplier = 0f;
            else if (preset == SellSoundPreset.Quieter)         RansomInfection.sellSoundVolumeMultiplier = 0.5f;
            else if (preset == SellSoundPreset.SlightlyQuieter) RansomInfection.sellSoundVolumeMultiplier = 0.8f;
            else                                                RansomInfection.sellSoundVolumeMultiplier = 1f;
        }

        private void ApplyPopupSoundVolume(PopupSoundPreset preset)
        {
            // Same mapping as the sell sound: Off gives 0, Quieter 0.5, SlightlyQuieter 0.8 and
            // anything else 1.
            if (preset == PopupSoundPreset.Off)                   RansomInfection.popupSoundVolumeMultiplier = 0f;
            else if (preset == PopupSoundPreset.Quieter)         RansomInfection.popupSoundVolumeMultiplier = 0.5f;
            else if (preset == PopupSoundPreset.SlightlyQuieter) RansomInfection.popupSoundVolumeMultiplier = 0.8f;
            else                                                 RansomInfection.popupSoundVolumeMultiplier = 1f;
        }

        private void ApplyCureSoundVolume(CureSoundPreset preset)
        {
            // Same mapping again, applied to the cure sound multiplier.
            if (preset == CureSoundPreset.Off)                   RansomInfection.cureSoundVolumeMultiplier = 0f;
            else if (preset == CureSoundPreset.Quieter)         RansomInfection.cureSoundVolumeMultiplier = 0.5f;
            else if (preset == CureSoundPreset.SlightlyQuieter) RansomInfection.cureSoundVolumeMultiplier = 0.8f;
            else                                                RansomInfection.cureSoundVolumeMultiplier = 1f;
        }
    }

    // ---------- Per-moon difficulties (added after moons are loaded) ----------
    public static class RansomConfig
    {
        /// <summary>
        /// Stays null until Setup runs and is replaced on each later Setup call.
        /// </summary>
        public static RansomSettings Instance;

        /// <summary>
        /// Set true only at the very end of a successful registration, so the early returns below
        /// leave it false and allow the method to be tried again later.
        /// </summary>
        private static bool moonConfigsRegistered = false;

        /// <summary>
        /// Each call constructs a fresh RansomSettings, which repeats the binding, the dropdown
        /// registration and ApplyAll.
        /// </summary>
        public static void Setup(ConfigFile config)
        {
            Instance = new RansomSettings(config);
        }

        /// <summary>
        /// Runs once, after the levels list is populated.
        /// Binds one LethalConfig dropdown per moon.
        /// </summary>
        public static void TryRegisterMoonDifficulties(ConfigFile config)
        {
            if (moonConfigsRegistered) return;
            // Before the level list exists there is nothing to register; returning without setting
            // the flag lets a later call retry.
            if (StartOfRound.Instance == null || StartOfRound.Instance.levels == null) return;

            // Build a deterministic list: one config per unique normalized PlanetName.
            var items = new List<(string normalized, ConfigEntry<RansomSpawner.Difficulty> entry)>();

            foreach (SelectableLevel level in StartOfRound.Instance.levels)
            {
                // Leading digits and spaces are removed, so a planet name such as "12 Example"
                // becomes the key "Example".
                string normalized = NormalizeName(level.PlanetName);
                // A null name, or one made only of digits and spaces, normalizes to null or empty
                // and gets no entry.
                if (string.IsNullOrEmpty(normalized)) continue;
                // Exclusions are matched against the normalized name, not the raw PlanetName.
                if (RansomSpawner.excludedFromMoonConfig.Contains(normalized)) continue;
                // Levels whose names normalize to the same string share one entry; the first level
                // encountered creates it, and the override dictionary below is keyed by that
                // shared name.
                if (items.Exists(i => i.normalized == normalized)) continue; // skip duplicates

                // Mod default for this moon.
                RansomSpawner.Difficulty modDefault = RansomSpawner.GetDefaultDifficultyFor(normalized);

                // The normalized name is the config key, so a value already saved in the file
                // replaces modDefault when the entry is bound.
                var entry = config.Bind(
                    "Moon Difficulties",
                    normalized,
                    modDefault,
                    $"Configure the difficulty level for {normalized}. The higher the difficulty, the higher the chance that Ransom will spawn during the game on this moon. If you want Ransom to never appear on this moon, set this to Safe. If you want Ransom to always appear on this moon, set this to Guaranteed.");

                items.Add((normalized, entry));
            }

            // Sort by difficulty, then alphabetically, so the drop-downs appear in a consistent order.
            items.Sort((a, b) =>
            {
                // Sorting uses each entry's current value, which may be a saved user choice rather
                // than the default. Equal difficulties fall back to an ordinal name comparison, so
                // uppercase letters sort before lowercase. Keys are unique, so two items never
                // compare as fully equal.
                int diff = ((int)a.entry.Value).CompareTo((int)b.entry.Value);
                if (diff != 0) return diff;
                return string.Compare(a.normalized, b.normalized, StringComparison.Ordinal);
            });

            foreach (var item in items)
            {
                LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<RansomSpawner.Difficulty>(item.entry));
                // The override dictionary receives the value as it stands at registration. No
                // change handler is attached here, so later dropdown edits are not copied into it
                // by this method.
                RansomSpawner.moonDifficultyOverrides[item.normalized] = item.entry.Value;
            }

            // The dev-tool entry is bound in the same pass, so it exists only once moon
            // registration has got past the guards above.
            var spawnRansom = config.Bind(
                "Dev Tools",
                "SpawnRansom",
                SpawnRansomPreset.Off,
                "When enabled, you can summon Ransom at any time by pressing J. Handy for seeing how Ransom works or testing your settings.");
            LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<SpawnRansomPreset>(spawnRansom));
            // Like the moon values, this is a one-time copy of the entry's value at registration.
            RansomJumpscare.debugSpawnKeyEnabled = spawnRansom.Value == SpawnRansomPreset.On;

            // Placed after all binding so that a call that returned early never marks the work as
            // done.
            moonConfigsRegistered = true;
            // The count is the number of unique, non-excluded normalized moon names that received
            // an entry.
            Plugin.Log.LogInfo($"Ransom: registered {items.Count} moon difficulty settings");
        }

        /// <summary>
        /// Strips only the leading run of digits and spaces and keeps everything after it,
        /// including later digits and any trailing spaces. A null or empty input is returned
        /// unchanged. For "12 Example" the loop stops at index 3 and Substring(3) gives "Example".
        /// char.IsDigit also accepts non-ASCII Unicode digits.
        /// </summary>
        private static string NormalizeName(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return raw;
            int i = 0;
            while (i < raw.Length && (char.IsDigit(raw[i]) || raw[i] == ' '))
                i++;
            return raw.Substring(i);
        }
    }
}
