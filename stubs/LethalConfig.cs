// Stand-in for the LethalConfig in-game menu (LethalConfig, LethalConfig.ConfigItems): keeps the
// menu's items in the order they are added, so a host can list them and change a value through
// one.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using LethalConfig.ConfigItems;
using UnityEngine;

namespace LethalConfig
{
    public static class LethalConfigManager
    {
        public static readonly List<BaseConfigItem> Items = new List<BaseConfigItem>();
        public static Sprite ModIcon { get; private set; }

        public static void SetModIcon(Sprite sprite) => ModIcon = sprite;

        public static void AddConfigItem(BaseConfigItem configItem) => Items.Add(configItem);
    }
}

namespace LethalConfig.ConfigItems
{
    public abstract class BaseConfigItem
    {
        protected BaseConfigItem(ConfigEntryBase configEntry) { BaseConfigEntry = configEntry; }

        public ConfigEntryBase BaseConfigEntry { get; }
    }

    public class EnumDropDownConfigItem<T> : BaseConfigItem where T : Enum
    {
        public EnumDropDownConfigItem(ConfigEntry<T> configEntry) : base(configEntry) { }
    }
}
