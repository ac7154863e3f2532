// Stand-in for BepInEx: the plug-in base class and attribute, the config file and the log.
using System;
using System.Collections.Generic;
using UnityEngine;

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

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        private Logging.ManualLogSource logger;
        private Configuration.ConfigFile config;

        private BepInPlugin Info => (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));

        protected Logging.ManualLogSource Logger => logger ??= new Logging.ManualLogSource(Info?.Name ?? GetType().Name);

        public Configuration.ConfigFile Config => config ??= new Configuration.ConfigFile();
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        internal ConfigEntry(string section, string key, T value, string description)
        {
            Section = section;
            Key = key;
            Value = value;
            Description = description;
        }

        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        /// <summary>
        /// Setting Value here raises no change event, while BepInEx's ConfigEntry raises
        /// SettingChanged.
        /// </summary>
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        private readonly Dictionary<(string, string), object> entries = new Dictionary<(string, string), object>();

        /// <summary>
        /// Entries live only in memory here and always start from defaultValue. BepInEx's
        /// ConfigFile instead takes a value already saved in its .cfg file when the entry is bound,
        /// and writes new entries to that file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue((section, key), out object bound))
            {
                return (ConfigEntry<T>)bound;
            }
            var entry = new ConfigEntry<T>(section, key, defaultValue, description);
            entries[(section, key)] = entry;
            return entry;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        // The host's side: every line written by any source, in order.
        public static readonly List<string> Lines = new List<string>();

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
        public void LogDebug(object data) => Write("Debug", data);

        private void Write(string level, object data)
        {
            string line = $"[{level,-7}:{SourceName}] {data}";
            Lines.Add(line);
            Console.WriteLine(line);
        }
    }
}
