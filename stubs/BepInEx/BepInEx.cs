// Stand-in for the BepInEx plug-in API: BepInPlugin, BepInDependency, BaseUnityPlugin and its ManualLogSource.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public string DependencyGUID { get; }
        public BepInDependency(string DependencyGUID) { this.DependencyGUID = DependencyGUID; }
    }

    /// <summary>A plug-in: a MonoBehaviour the loader puts on its manager object; its log source is named after the plug-in.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        private Logging.ManualLogSource logger;
        protected Logging.ManualLogSource Logger => logger ??= new Logging.ManualLogSource(GetType().Name);
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        /// <summary>Every line logged by any source, as "[Level:Source] text".</summary>
        public static readonly List<string> Lines = new List<string>();
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        private void Log(string level, object data)
        {
            string line = $"[{level}:{SourceName}] {data}";
            lock (Lines) Lines.Add(line);
            Console.WriteLine(line);
        }
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
    }
}
