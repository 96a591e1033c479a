using System;
using System.IO;
using BepInEx;
using M16A4;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace M16A4.Tests
{
    /// <summary>
    /// The one started plug-in of this process, joined as the example joins it: BepInEx's folders
    /// under a fresh game folder, the game's managers, the plug-in, and the item table loaded once
    /// with DebugLog on.
    /// </summary>
    static class Host
    {
        internal static readonly string Root = Path.Combine(Path.GetTempPath(), "M16A4.Tests." + Guid.NewGuid().ToString("N"));
        internal static readonly StatsManager Stats;
        internal static readonly ShopManager Shop;
        internal static readonly PunManager Pun;
        internal static readonly Plugin Plugin;

        static Host()
        {
            Paths.SetPaths(Path.Combine(Root, "BepInEx"));
            Directory.CreateDirectory(Paths.PluginPath);
            var game = new GameObject("Game");
            Stats = game.AddComponent<StatsManager>();
            Shop = game.AddComponent<ShopManager>();
            Pun = game.AddComponent<PunManager>();
            Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            M16A4.Plugin.DebugLog.Value = true;
            Stats.LoadItemsFromFolder();
            M16A4.Plugin.DebugLog.Value = false;
        }

        internal static Item Rifle => Stats.itemDictionary["Item M16A4"];

        /// <summary>Spawns the item as the game does and runs one frame, so its Start has run.</summary>
        internal static ItemGun Spawn(string key = "Item M16A4")
        {
            var go = Pun.ItemSpawnApply(new ItemSpawn { prefab = Stats.itemDictionary[key].prefab });
            Engine.Frame();
            return go == null ? null : go.GetComponent<ItemGun>();
        }

        /// <summary>Sets a config entry for the length of one test and puts it back.</summary>
        internal static void With<T>(BepInEx.Configuration.ConfigEntry<T> entry, T value, Action body)
        {
            T old = entry.Value;
            entry.Value = value;
            try { body(); }
            finally { entry.Value = old; }
        }
    }
}
