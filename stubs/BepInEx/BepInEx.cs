/*
 * Stand-in for the plugin loader (BepInEx, BepInEx.Logging, BepInEx.Bootstrap): the plugin
 * attributes, BaseUnityPlugin with its Logger and Info, a log source that writes each line to the
 * console as the loader's console does, and the loader that starts a plugin from its dll.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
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
        /// <summary>
        /// Kept as the given string, whereas BepInEx parses the plugin's version into a version
        /// object.
        /// </summary>
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string dependencyGUID, DependencyFlags flags = DependencyFlags.HardDependency)
        {
            DependencyGUID = dependencyGUID;
            Flags = flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInProcess : Attribute
    {
        public BepInProcess(string processName)
        {
            ProcessName = processName;
        }

        public string ProcessName { get; }
    }

    public class PluginInfo
    {
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = Chainloader.PluginInfos[metadata.GUID];
            Logger = new ManualLogSource(metadata.Name);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { Fatal, Error, Warning, Message, Info, Debug }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        /// <summary>
        /// Writes straight to the console, whereas in BepInEx a log source only raises its log
        /// event and listeners such as the console log write it out.
        /// </summary>
        public void Log(LogLevel level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // The libraries that stand in here count as loaded plugins.
        private static readonly HashSet<string> s_present = new HashSet<string>
        {
            "com.willis.rounds.unbound", "io.olavim.rounds.mapsextended", "io.olavim.rounds.mapsextended.editor",
        };

        private static readonly ManualLogSource s_log = new ManualLogSource("BepInEx");

        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        // Starts each plugin class in the dll on an object of its own, once; a plugin whose hard
        // dependency is not loaded is skipped.
        public static List<BaseUnityPlugin> Load(string dllPath)
        {
            string path = Path.GetFullPath(dllPath);
            string assemblyName = AssemblyName.GetAssemblyName(path).Name;
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName)
                                ?? Assembly.LoadFrom(path);
            var loaded = new List<BaseUnityPlugin>();
            foreach (Type type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
            {
                BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                if (PluginInfos.TryGetValue(metadata.GUID, out PluginInfo known))
                {
                    loaded.Add(known.Instance);
                    continue;
                }

                // Only hard dependencies are checked, in the order the assembly lists its types;
                // BepInEx also sorts plugins by their dependencies and checks processes and
                // minimum versions, which this stub does not.
                string missing = type.GetCustomAttributes<BepInDependency>()
                    .Where(d => d.Flags.HasFlag(BepInDependency.DependencyFlags.HardDependency))
                    .Select(d => d.DependencyGUID)
                    .FirstOrDefault(guid => !s_present.Contains(guid) && !PluginInfos.ContainsKey(guid));
                if (missing != null)
                {
                    s_log.LogError($"Could not load [{metadata.Name} {metadata.Version}] because it has missing dependencies: {missing}");
                    continue;
                }

                s_log.LogInfo($"Loading [{metadata.Name} {metadata.Version}]");
                var info = new PluginInfo { Location = path };
                PluginInfos[metadata.GUID] = info;
                // Each plugin gets a game object of its own, whereas BepInEx adds every plugin to
                // one shared manager object.
                var holder = new GameObject(metadata.Name);
                UnityEngine.Object.DontDestroyOnLoad(holder);
                info.Instance = (BaseUnityPlugin)holder.AddComponent(type);
                loaded.Add(info.Instance);
            }

            return loaded;
        }
    }
}
