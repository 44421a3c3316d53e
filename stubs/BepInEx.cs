// Stand-in for BepInEx 5, the mod loader that hosts the plugin (not to be had here): the attributes,
// the plugin base class, its log and its config file, holding only the members that are used.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace BepInEx
{
    public static class Paths
    {
        public static string ConfigPath { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version is dropped here; BepInEx keeps it as the Version property.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1 }

        /// <summary>
        /// Both arguments are ignored here; BepInEx records them and skips a plugin whose hard
        /// dependency is missing.
        /// </summary>
        public BepInDependency(string guid, DependencyFlags flags) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string sourceName;

        public ManualLogSource(string sourceName) => this.sourceName = sourceName;

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        void Log(string level, object data) => Console.WriteLine("[" + level + ":" + sourceName + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    // Plain "[Section]", "## description" and "Key = Value" lines, written again whenever a value is set.
    public class ConfigFile
    {
        readonly string path;
        readonly List<Func<string>> entries = new List<Func<string>>();

        public ConfigFile(string path)
        {
            this.path = path;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }

        /// <summary>
        /// Binding a key again adds a second entry here, where BepInEx returns the one already
        /// bound; the saved text also lacks the setting type and default value lines that BepInEx
        /// writes.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string saved = Read(section, key);
            var entry = new ConfigEntry<T>(this, saved == null ? defaultValue : (T)Convert.ChangeType(saved, typeof(T)));
            entries.Add(() => "[" + section + "]\n## " + description + "\n" + key + " = " + entry.Value + "\n\n");
            Save();
            return entry;
        }

        string Read(string section, string key)
        {
            if (!File.Exists(path)) return null;
            string current = null;
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[")) current = line.Trim('[', ']');
                else if (current == section && line.StartsWith(key + " =")) return line.Substring(key.Length + 2).Trim();
            }
            return null;
        }

        internal void Save() => File.WriteAllText(path, string.Concat(entries.Select(e => e())));
    }

    public class ConfigEntry<T>
    {
        readonly ConfigFile file;
        T value;

        internal ConfigEntry(ConfigFile file, T value)
        {
            this.file = file;
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                file.Save();
            }
        }
    }
}

namespace HarmonyLib
{
    // BepInEx 5 ships a Harmony with UnpatchSelf; Lib.Harmony 2.4.3 has UnpatchAll(id), which does the same.
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
