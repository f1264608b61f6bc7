// Stand-in for BepInEx: plug-in attributes, paths, the plug-in base class with its config file and
// log, and the chainloader that loads the plug-in DLLs under plugins/, orders them by their
// dependencies and adds each to one manager object.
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
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is dropped in this stub, whereas BepInEx keeps it as the
        /// attribute's Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public static class Paths
    {
        /// <summary>
        /// These have public setters in this stub so the host can point them at the game folder,
        /// whereas in BepInEx they are set by BepInEx itself.
        /// </summary>
        public static string PluginPath { get; set; }
        public static string ConfigPath { get; set; }
    }

    public sealed class PluginInfo
    {
        /// <summary>
        /// Only Instance is kept here, whereas BepInEx's PluginInfo also holds the plug-in's
        /// metadata, dependencies and location.
        /// </summary>
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
            Logger = new ManualLogSource(metadata.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>
        /// Loads every DLL under Paths.PluginPath and starts its plug-ins, each after the plug-ins it
        /// depends on. A plug-in whose hard dependency is missing is not started; a second plug-in
        /// with a GUID already found is skipped.
        /// </summary>
        public static void Start()
        {
            var log = new ManualLogSource("BepInEx");
            var found = new Dictionary<string, Type>();
            foreach (var file in Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
            {
                try
                {
                    foreach (var type in Assembly.LoadFrom(file).GetTypes().Where(x => typeof(BaseUnityPlugin).IsAssignableFrom(x) && !x.IsAbstract))
                    {
                        var metadata = type.GetCustomAttribute<BepInPlugin>();
                        if (metadata == null) continue;
                        if (found.ContainsKey(metadata.GUID)) log.LogWarning("Skipping " + file + ": plug-in " + metadata.GUID + " is already loaded");
                        else found.Add(metadata.GUID, type);
                    }
                }
                catch (Exception error) { log.LogError("Could not load " + file + ": " + error.Message); }
            }
            var manager = new GameObject("BepInEx_Manager");
            var pending = found.ToList();
            while (pending.Count > 0)
            {
                var next = pending.FirstOrDefault(x => x.Value.GetCustomAttributes<BepInDependency>().All(d =>
                    PluginInfos.ContainsKey(d.DependencyGUID) || d.Flags == BepInDependency.DependencyFlags.SoftDependency && !found.ContainsKey(d.DependencyGUID)));
                if (next.Value == null)
                {
                    foreach (var left in pending) log.LogError("Could not load " + left.Key + ": a dependency is missing");
                    return;
                }
                pending.Remove(next);
                try { PluginInfos[next.Key] = new PluginInfo { Instance = (BaseUnityPlugin)manager.AddComponent(next.Value) }; }
                catch (Exception error) { log.LogError("Error loading " + next.Key + ": " + (error.InnerException ?? error)); found.Remove(next.Key); }
            }
        }
    }
}
