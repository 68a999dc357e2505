// A stand-in for BepInEx, written for this project: plugin base, attributes and loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    // Names a plugin: its unique id, its shown name and its version.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    // Another plugin that must load first, when it is present.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            SoftDependency = 2
        }

        public BepInDependency(string guid, DependencyFlags flags)
        {
            DependencyGUID = guid;
        }

        public string DependencyGUID { get; }
    }

    // The base of every plugin: a behaviour with its own config file and log source.
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // Both are set by the loader before Awake runs.
        public ConfigFile Config { get; internal set; }
        public ManualLogSource Logger { get; internal set; }
    }

    // Finds the plugins in the given assemblies and starts them, dependencies first.
    public static class Loader
    {
        private static readonly ManualLogSource log = new ManualLogSource("BepInEx");

        public static List<BaseUnityPlugin> Load(string configFolder, params Assembly[] assemblies)
        {
            var found = assemblies.SelectMany(a => a.GetTypes())
                .Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t) && Meta(t) != null)
                .ToList();

            // Dependencies first; otherwise the order they were found in. A cycle is cut.
            var order = new List<Type>();
            var seen = new HashSet<Type>();
            void Visit(Type type)
            {
                if (!seen.Add(type))
                {
                    return;
                }
                foreach (var dep in type.GetCustomAttributes<BepInDependency>(false))
                {
                    found.Where(t => t != type && Meta(t).GUID == dep.DependencyGUID).ToList().ForEach(Visit);
                }
                order.Add(type);
            }
            found.ForEach(Visit);

            var loaded = new List<BaseUnityPlugin>();
            foreach (var type in order)
            {
                var meta = Meta(type);
                log.LogInfo("loading " + meta.Name + " " + meta.Version);
                var go = new GameObject(meta.Name);
                UnityEngine.Object.DontDestroyOnLoad(go);
                // Inactive while Config and Logger are set, so Awake sees them.
                go.SetActive(false);
                var plugin = (BaseUnityPlugin)go.AddComponent(type);
                plugin.Config = new ConfigFile(Path.Combine(configFolder, meta.GUID + ".cfg"));
                plugin.Logger = new ManualLogSource(meta.Name);
                go.SetActive(true);
                loaded.Add(plugin);
            }
            return loaded;
        }

        private static BepInPlugin Meta(Type type) => type.GetCustomAttribute<BepInPlugin>(false);
    }
}
