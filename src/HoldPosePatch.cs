using HarmonyLib;
using UnityEngine;
using System;
using System.Globalization;
using System.IO;

namespace M16A4
{
    /// <summary>
    /// Raises the grip while this gun is held, by writing the negated
    /// HoldPose.Drop into grabVerticalOffset before every item update.
    /// </summary>
    internal static class HoldPosePatch
    {
        private static void Prefix(ItemGun __instance)
        {
            if (__instance == null || !BurstPatch.IsOurs(__instance))
                return;
            HoldPose.Tick();
            // With Drop at 0.2, the grip offset becomes -0.2. Writing it every update keeps it in
            // place even if something else changes it.
            __instance.grabVerticalOffset = -HoldPose.Drop;
        }
    }

    internal static class HoldPose
    {
        /// Grip offset, metres.
        internal static float Drop = Plugin.HoldDrop;

        private static string path;
        private static float nextScan;
        private static bool missingLogged;

        /// Picks up a tuned value without a config round-trip or restart.
        /// Only runs while debug logging is on, at most four times a second.
        /// One line in BepInEx/plugins/M16A4/holddrop.txt. Missing, unparsable
        /// or out-of-range keeps the last value.
        internal static void Tick()
        {
            if (Plugin.DebugLog == null || !Plugin.DebugLog.Value)
                return;
            float now = Time.unscaledTime;
            if (now < nextScan)
                return;
            nextScan = now + 0.25f;
            // The path is resolved once. If that fails, the path becomes empty and the file is
            // never read.
            if (path == null)
            {
                try
                {
                    path = Path.Combine(BepInEx.Paths.PluginPath, "M16A4", "holddrop.txt");
                }
                catch
                {
                    path = string.Empty;
                }
            }
            if (string.IsNullOrEmpty(path))
                return;
            try
            {
                if (!File.Exists(path))
                {
                    // The missing-file message is logged only once per session.
                    if (!missingLogged && Plugin.Log != null)
                    {
                        missingLogged = true;
                        Plugin.Log.LogInfo("[M16A4] no holddrop.txt, held pose uses the build value " + Drop.ToString("F3", CultureInfo.InvariantCulture));
                    }
                    return;
                }
                float v;
                // Parsing uses the invariant culture: "0.35" gives 0.35, while "0,35" fails and
                // the current value is kept.
                if (!float.TryParse(File.ReadAllText(path).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                    return;
                if (v < 0.05f || v > 1f)
                    return;
                // Changes smaller than 0.0005 are ignored, so an unchanged file does not log
                // again.
                if (Math.Abs(v - Drop) < 0.0005f)
                    return;
                Drop = v;
                if (Plugin.Log != null)
                    Plugin.Log.LogInfo("[M16A4] hold drop -> " + v.ToString("F3", CultureInfo.InvariantCulture) + " m");
            }
            catch
            {
                // Read errors are swallowed and Drop keeps its last value.
                return;
            }
        }
    }
}
