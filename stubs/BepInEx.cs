// Stand-in for the BepInEx plug-in loader (BepInEx, BepInEx.Configuration, BepInEx.Logging): the
// plug-in attributes, BaseUnityPlugin with its Logger and Config, a config file saved to and read
// back from BepInEx/config/<GUID>.cfg under the current folder, and a log that writes to standard
// output.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// The minimum version is discarded and no property keeps it. BepInEx itself stores it as
        /// MinimumVersion and refuses to load a plug-in whose dependency is older.
        /// </summary>
        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion)
        {
            this.DependencyGUID = DependencyGUID;
        }

        public string DependencyGUID { get; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"), true);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        /// <summary>
        /// Writes straight to standard output. In BepInEx, a ManualLogSource passes messages to the
        /// registered log listeners, such as the console and the log file, instead.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, string description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public string Description { get; }
        public abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, T value, string description)
            : base(file, definition, typeof(T), defaultValue, description)
        {
            this.value = value;
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                ConfigFile.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public class ConfigFile
    {
        private readonly List<(string section, string key)> order = new List<(string, string)>();
        private readonly Dictionary<(string, string), string> savedValues = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string, string), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (File.Exists(ConfigFilePath)) Read();
            if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue((section, key), out ConfigEntryBase bound)) return (ConfigEntry<T>)bound;

            T value = defaultValue;
            if (savedValues.TryGetValue((section, key), out string saved))
            {
                try { value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(saved); }
                catch (Exception) { value = defaultValue; }
            }

            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, value, description);
            entries[(section, key)] = entry;
            if (!order.Contains((section, key))) order.Add((section, key));
            Save();
            return entry;
        }

        private void Read()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                {
                    string key = line.Substring(0, line.IndexOf('=')).Trim();
                    savedValues[(section, key)] = line.Substring(line.IndexOf('=') + 1).Trim();
                    if (!order.Contains((section, key))) order.Add((section, key));
                }
            }
        }

        /// <summary>Writes every bound setting, and keeps the saved ones not bound yet.</summary>
        public void Save()
        {
            var lines = new List<string>();
            foreach (string section in order.Select(o => o.section).Distinct())
            {
                lines.Add($"[{section}]");
                lines.Add("");
                foreach ((string _, string key) in order.Where(o => o.section == section))
                {
                    if (entries.TryGetValue((section, key), out ConfigEntryBase entry))
                    {
                        lines.Add($"## {entry.Description}");
                        lines.Add($"# Default value: {entry.DefaultValue}");
                        if (entry.SettingType.IsEnum) lines.Add($"# Acceptable values: {string.Join(", ", Enum.GetNames(entry.SettingType))}");
                        lines.Add($"{key} = {entry.BoxedValue}");
                    }
                    else lines.Add($"{key} = {savedValues[(section, key)]}");
                    lines.Add("");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }
}
