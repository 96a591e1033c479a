// Stand-in for BepInEx's API: only what this project calls, written from those calls (not copied from anyone).
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))
                ?? throw new InvalidOperationException(GetType().FullName + " has no [BepInPlugin] attribute.");
            var configDir = Paths.ConfigPath
                ?? throw new InvalidOperationException("Paths.SetPaths must be called before a plug-in starts.");
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(configDir, info.GUID + ".cfg"), true);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}
