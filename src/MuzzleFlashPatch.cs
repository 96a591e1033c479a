using HarmonyLib;
using UnityEngine;

namespace M16A4
{
    /// Optional: keeps the muzzle flash off (config MuzzleFlash=false).
    /// Other guns are never affected.
    internal static class MuzzleFlashPatch
    {
        private static bool Prefix(ItemGun __instance)
        {
            if (__instance == null)
                return true;
            // If the setting is missing, or is set to true, the original runs as usual.
            if (Plugin.MuzzleFlash == null || Plugin.MuzzleFlash.Value)
                return true;
            // Returning false skips the original, and this happens only for this mod's gun.
            return !BurstPatch.IsOurs(__instance);
        }
    }
}
