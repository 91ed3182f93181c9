// Stand-in for BepInEx, the mod loader that hosts TabStyle; not rebuilt here. Plain: settings are
// held in memory and log lines are printed. Chainloader.Load is what the host calls to load plug-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public string DependencyGUID { get; }
        /// <summary>
        /// Only a hard dependency can be given here: a plug-in waits for every one it names,
        /// whereas BepInEx also has soft dependencies, which affect only the load order.
        /// </summary>
        public BepInDependency(string dependencyGUID) { DependencyGUID = dependencyGUID; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public string ProcessName { get; }
        public BepInProcess(string processName) { ProcessName = processName; }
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

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static readonly Dictionary<string, BaseUnityPlugin> Plugins = new Dictionary<string, BaseUnityPlugin>();

        // Adds the plug-ins to one manager object, each after the plug-ins it depends on (its Awake runs
        // at once, its Start on the next frame). One whose dependencies are missing is not loaded.
        public static void Load(params Type[] pluginTypes)
        {
            Plugins.Clear();
            var manager = new GameObject("BepInEx_Manager");
            var pending = pluginTypes.ToList();
            while (pending.Count > 0)
            {
                // BepInProcess is not looked at here; BepInEx skips a plug-in whose listed
                // processes don't include the running game.
                Type next = pending.FirstOrDefault(t => t.GetCustomAttributes<BepInDependency>().All(d => Plugins.ContainsKey(d.DependencyGUID)));
                if (next == null) break;
                pending.Remove(next);
                Plugins[next.GetCustomAttribute<BepInPlugin>().GUID] = (BaseUnityPlugin)manager.AddComponent(next);
            }
            foreach (Type t in pending)
                new ManualLogSource("BepInEx").LogError("Could not load " + t.Name + ": a dependency is missing");
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public string Description { get; internal set; }
        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }
        public override object BoxedValue => Value;
    }

    public class ConfigFile : IEnumerable<ConfigEntryBase>
    {
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.FirstOrDefault(e => e.Section == section && e.Key == key) is ConfigEntry<T> known) return known;
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, Value = defaultValue };
            entries.Add(entry);
            return entry;
        }

        public IEnumerator<ConfigEntryBase> GetEnumerator() => entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
    }
}
