// Stand-in for BepInEx's API: only what this project calls, written from those calls (not copied from anyone).
using System.IO;

namespace BepInEx
{
    /// <summary>The loader's folders; null until the host calls <see cref="SetPaths"/>.</summary>
    public static class Paths
    {
        public static string BepInExRootPath { get; private set; }
        public static string PluginPath { get; private set; }
        public static string ConfigPath { get; private set; }

        /// <summary>Called by the host before any plug-in starts.</summary>
        public static void SetPaths(string bepInExRoot)
        {
            BepInExRootPath = Path.GetFullPath(bepInExRoot);
            PluginPath = Path.Combine(BepInExRootPath, "plugins");
            ConfigPath = Path.Combine(BepInExRootPath, "config");
        }
    }
}
