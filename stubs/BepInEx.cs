// Plain stand-in for the BepInEx mod loader (BepInEx, BepInEx.Configuration, BepInEx.Logging)
// that lets the mod run here: a plug-in base with a console logger and an in-memory config.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
            Config = new ConfigFile();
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
        /// Each entry is written straight to the console in this stub, whereas BepInEx hands it to
        /// its registered log listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine("[Info   : " + SourceName + "] " + data);
        public void LogError(object data) => Console.WriteLine("[Error  : " + SourceName + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    /// <summary>The plug-in's settings, one entry per section and key, held in memory.</summary>
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> _entries = new Dictionary<(string, string), ConfigEntryBase>();

        /// <summary>
        /// In this stub the description is ignored and values live only in memory, unlike BepInEx,
        /// which keeps the description and loads and saves each value in the plug-in's .cfg file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (!_entries.TryGetValue((section, key), out var entry))
                _entries[(section, key)] = entry = new ConfigEntry<T>(defaultValue);
            return (ConfigEntry<T>)entry;
        }

        public ConfigEntryBase this[string section, string key] => _entries[(section, key)];
    }

    public abstract class ConfigEntryBase
    {
        /// <summary>Sets the value from its text form, as a settings menu would.</summary>
        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(T defaultValue) { _value = defaultValue; }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override void SetSerializedValue(string value) =>
            Value = (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
    }
}
