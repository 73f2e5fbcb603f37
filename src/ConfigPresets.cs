/*
 * Declares the named choices for each setting as plain enums with no explicit values. Each
 * member's integer value is therefore its position in the list, starting at 0, and the enums hold
 * no logic or shared state.
 */
namespace MyMonsterMod
{
    /// <summary>
    /// On is 0 in this and the other On/Off enums, so default(AbsoluteRansomPreset) and any
    /// zero-initialized field of this type read as On, not Off.
    /// </summary>
    public enum AbsoluteRansomPreset
    {
        On,
        Off
    }

    public enum AggressivenessPreset
    {
        Angry,
        Default,
        Kind
    }

    public enum ComplexHackPreset
    {
        On,
        Off
    }

    public enum ControlHackPreset
    {
        On,
        Off
    }

    public enum CureSoundPreset
    {
        Default,
        SlightlyQuieter,
        Quieter,
        Off
    }

    public enum EdgeNoisePreset
    {
        On,
        Off
    }

    public enum InfectionMusicPreset
    {
        Default,
        SlightlyQuieter,
        Quieter,
        Off
    }

    public enum InfectionTimerPreset
    {
        ThinkFaster,
        Default,
        NoNeedToRush
    }

    public enum LetsGoGamblingPreset
    {
        On,
        Off
    }

    public enum PartyModePreset
    {
        On,
        Off
    }

    public enum PopupDurationPreset
    {
        Nightmare,
        StubbornVirus,
        Default,
        Quarantine
    }

    public enum PopupSoundPreset
    {
        Default,
        SlightlyQuieter,
        Quieter,
        Off
    }

    /// <summary>
    /// Values run from Hell = 0 through Disabled = 5, and inserting a member mid-list renumbers
    /// every later one, changing any stored integer form.
    /// </summary>
    public enum PopupTimingPreset
    {
        Hell,
        CantSeeAnything,
        Default,
        Antivirus,
        Easy,
        Disabled
    }

    public enum RansomDamagePreset
    {
        Lethal,
        A90,
        Half,
        Default,
        Safe
    }

    public enum RansomSumPreset
    {
        Unfair,
        MrCrabs,
        BigTaxes,
        Default,
        BlackFriday
    }

    public enum ReactionSpeedPreset
    {
        Hard,
        Default,
        Easy
    }

    public enum RedVignettePreset
    {
        On,
        Off
    }

    public enum SellSoundPreset
    {
        Default,
        SlightlyQuieter,
        Quieter,
        Off
    }

    /// <summary>
    /// Default is 3 here, not 0, so the type's zero value is Always rather than Default.
    /// </summary>
    public enum SpawnFrequencyPreset
    {
        Always,
        VeryOften,
        Often,
        Default,
        Rare,
        VeryRare
    }

    public enum SpawnRansomPreset
    {
        On,
        Off
    }
}
