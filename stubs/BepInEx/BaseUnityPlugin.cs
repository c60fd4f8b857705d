// Small working replacement for the BepInEx mod loader's plug-in base: the [BepInPlugin]
// attribute and BaseUnityPlugin, which sets up the plug-in's log and settings file from it.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BepInPlugin : Attribute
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
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"));
        }

        /// <summary>The settings file BepInEx/config/&lt;GUID&gt;.cfg under the working directory.</summary>
        public ConfigFile Config { get; }

        /// <summary>The log source, named after the plug-in.</summary>
        protected ManualLogSource Logger { get; }
    }
}
