/*
 * Declares the preset choices offered for the mod's settings, each as a plain enum. No member has
 * an explicit value, so each one's underlying int is its position in the list, starting at zero.
 * Reordering members changes those numbers.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Bootstrap;
using UnityEngine;
using System;
using LethalConfig;
using LethalConfig.ConfigItems;
using LethalConfig.ConfigItems.Options;

namespace MyMonsterMod
{
    // --- ПРЕДУСТАНОВКИ ---
    public enum RansomDamagePreset
    {
        Lethal,
        A90,
        Half,
        Default,
        Safe
    }

    public enum AggressivenessPreset
    {
        Angry,
        Default,
        Kind
    }

    public enum CureSoundPreset
    {
        Default,
        SlightlyQuieter,
        Quieter
    }

    public enum SellSoundPreset
    {
        Default,
        SlightlyQuieter,
        Quieter
    }

    public enum InfectionMusicPreset
    {
        Default,
        SlightlyQuieter,
        Quieter,
        Off
    }


    public enum AbsoluteRansomPreset
    {
        Often,
        Rare,
        VeryRare,
        Off
    }

    public enum InfectionTimerPreset
    {
        ThinkFaster,
        Default,
        NoNeedToRush
    }

    public enum PopupSoundPreset
    {
        Default,
        SlightlyQuieter,
        Quieter
    }

    public enum PopupDurationPreset
    {
        Nightmare,
        StubbornVirus,
        Default,
        Quarantine
    }

    public enum PopupTimingPreset
    {
        Hell,
        CantSeeAnything,
        Default,
        Antivirus,
        Easy,
        Disabled
    }

    /// <summary>
    /// On is listed first, so it is the zero value and default(ControlHackPreset) is On.
    /// </summary>
    public enum ControlHackPreset { On, Off }

    public enum LetsGoGamblingPreset { On, Off }

    public enum ReactionSpeedPreset
    {
        Hard,
        Default,
        Easy
    }

    /// <summary>
    /// Guaranteed through VeryRare map to 0 through 5 in the order written.
    /// </summary>
    public enum SpawnFrequencyPreset
    {
        Guaranteed,
        VeryOften,
        Often,
        Default,
        Rare,
        VeryRare
    }

    public enum RansomSumPreset
    {
        Unfair,
        MrCrabs,
        BigTaxes,
        Default,
        BlackFriday
    }
}
