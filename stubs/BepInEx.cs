// Stand-in for BepInEx, the plug-in loader: the plug-in base class with its logger and its config file,
// which is read and written as a real file so that a value written there takes effect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        /// <summary>
        /// Both arguments are dropped; BepInEx keeps the GUID on the attribute for the loader's
        /// dependency check.
        /// </summary>
        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion) { }
    }

    public static class Paths
    {
        // Where the loader keeps the plug-ins' config files; the host points it at its own folder.
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
        }

        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    // Writes each line to the console, where the host reads it.
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public string SourceName { get; }
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        /// <summary>
        /// Console only; BepInEx hands each message to its log listeners, such as the console and
        /// the log file.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// No bounds check here; BepInEx throws an ArgumentException unless the minimum is below
        /// the maximum.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public T MinValue { get; }
        public T MaxValue { get; }
        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        public override string ToDescriptionString() => $"# Acceptable value range: From {MinValue} to {MaxValue}";
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key, Default;
        internal ConfigDescription Description;
        internal Type SettingType;
        public abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;
        internal ConfigFile File;

        public T Value
        {
            get => value;
            set
            {
                this.value = Description?.AcceptableValues is { } range ? (T)range.Clamp(value) : value;
                // Saves on every set, even of an unchanged value; BepInEx returns early when the
                // value is equal and saves only if its save-on-set option is on.
                File?.Save();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    // Each bound entry takes its value from the file when the file has it, and the file is written
    // back with every entry, its description, type and default.
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), string> read = new();
        private readonly List<ConfigEntryBase> entries = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            string section = "";
            if (File.Exists(path))
                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (!line.StartsWith("#") && line.IndexOf('=') is var eq and > 0)
                        read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Binding a section and key twice adds a second entry, so the key is written twice;
        /// BepInEx returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>
            {
                Section = section, Key = key, Description = configDescription, SettingType = typeof(T), Default = Write(defaultValue)
            };
            entry.BoxedValue = read.TryGetValue((section, key), out string text) && TryRead(text, typeof(T), out object v) ? v : defaultValue;
            entries.Add(entry);
            entry.File = this;
            Save();
            return entry;
        }

        private static bool TryRead(string text, Type type, out object value)
        {
            try
            {
                value = type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                value = null;
                return false;
            }
        }

        private static string Write(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using var w = new StreamWriter(path);
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Section))
            {
                w.WriteLine($"[{section.Key}]");
                w.WriteLine();
                foreach (ConfigEntryBase e in section)
                {
                    w.WriteLine("## " + e.Description.Description);
                    w.WriteLine("# Setting type: " + e.SettingType.Name);
                    w.WriteLine("# Default value: " + e.Default);
                    if (e.Description.AcceptableValues is { } range) w.WriteLine(range.ToDescriptionString());
                    w.WriteLine($"{e.Key} = {Write(e.BoxedValue)}");
                    w.WriteLine();
                }
            }
        }
    }
}
