/*
 * Checks that starting the plug-in left Harmony patches owned by its Guid on each listed game
 * method and some patch on the Text.text setter. It also checks that bundle mode is off and that
 * the runtime host's object is hidden and not saved.
 */
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace M16A4.Tests
{
    public class StartTests
    {
        [Fact]
        public void Awake_patches_the_game_and_creates_the_hidden_runtime_host()
        {
            Assert.NotNull(Host.Plugin);
            foreach (var (type, method) in new[] { (typeof(StatsManager), "LoadItemsFromFolder"), (typeof(ItemGun), "Shoot"),
                         (typeof(ItemGun), "Start"), (typeof(ItemGun), "MuzzleFlash"), (typeof(ItemGun), "UpdateMaster"),
                         (typeof(ShopManager), "GetAllItemsFromStatsManager"), (typeof(PunManager), "ItemSpawnApply") })
                Assert.Contains(Plugin.Guid, Harmony.GetPatchInfo(AccessTools.Method(type, method)).Owners);
            Assert.NotNull(Harmony.GetPatchInfo(AccessTools.PropertySetter(typeof(UnityEngine.UI.Text), "text")));
            Assert.False(Plugin.BundleMode);
            Assert.Equal(HideFlags.HideAndDontSave, M16A4Runtime.Instance.gameObject.hideFlags);
        }
    }
}
