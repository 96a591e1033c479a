/*
 * Keeps one item definition in the game's item table only while every other player in the Photon
 * room carries a marker key in their player properties. Advertise sets that marker on the local
 * player, and EveryoneHasMod reads it from everyone else. Apply compares the room check with the
 * last known state and acts only on a change: it either puts the cached definition back or removes
 * it and strips it from the current shop lists. Install hooks a shop-roll method so that Apply
 * runs before every roll. The cached item and the last state are static and shared by all of these
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;

namespace M16A4
{
    // If every human in the room has the mod, the M16A4 is on sale; while anyone without it is
    // in the room, the item is taken out of the definition table and the shop shelves.
    internal static class RoomGate
    {
        internal const string PropertyKey = "M16A4";

        /// <summary>
        /// Starts true, matching what EveryoneHasMod returns outside a room, so an unforced Apply
        /// outside a room changes nothing.
        /// </summary>
        private static bool _lastAllowed = true;
        /// <summary>
        /// Filled by Cache the first time the item is found in the table. It is never cleared, so
        /// it outlives removals and is the only source used to re-add the item.
        /// </summary>
        private static Item _item;

        // True when we are not in a room at all, or everyone else there advertised the mod.
        internal static bool EveryoneHasMod()
        {
            if (!PhotonNetwork.InRoom)
            {
                return true;
            }

            Player[] players = PhotonNetwork.PlayerList;
            // A missing list or a room with only the local player counts as allowed, since there
            // is nobody else to check.
            if (players == null || players.Length <= 1)
            {
                return true;
            }

            for (int i = 0; i < players.Length; i++)
            {
                Player p = players[i];
                if (p == null || p.IsLocal)
                {
                    continue;
                }
                // Only the presence of the key matters; its value is never read. Null entries and
                // the local player are skipped above.
                if (p.CustomProperties == null || !p.CustomProperties.ContainsKey(PropertyKey))
                {
                    return false;
                }
            }
            return true;
        }

        // Advertise the mod in our Photon player properties (skipped once it is already set).
        internal static void Advertise()
        {
            if (!PhotonNetwork.InRoom)
            {
                return;
            }
            try
            {
                Player local = PhotonNetwork.LocalPlayer;
                if (local == null)
                {
                    return;
                }
                // Returning early avoids sending a new property update on every call once the
                // marker is already set.
                if (local.CustomProperties != null && local.CustomProperties.ContainsKey(PropertyKey))
                {
                    return;
                }
                var props = new Hashtable();
                props.Add(PropertyKey, "0.1.4");
                local.SetCustomProperties(props);
            }
            catch (Exception e)
            {
                WeaponRegistrar.Dbg("room gate advertise failed: " + e.Message);
            }
        }

        // Add or remove the item from the live definition table on availability flips. The EQUIP
        // logic itself is untouched; this only drives whether the M16A4 is purchasable by anyone.
        internal static void Apply(bool force = false)
        {
            try
            {
                StatsManager sm = StatsManager.instance;
                if (sm == null || sm.itemDictionary == null)
                {
                    return;
                }

                bool allowed = EveryoneHasMod();
                // For example, two checks in a row that both return false leave the table alone,
                // and the second call exits here. Passing force skips this shortcut and re-applies
                // the current state.
                if (!force && allowed == _lastAllowed)
                {
                    if (allowed)
                    {
                        Cache(sm); // keep the cache warm even on steady frames
                    }
                    return;
                }
                _lastAllowed = allowed;

                if (allowed)
                {
                    Cache(sm);
                    // Nothing can be restored if no definition was ever cached. The ContainsKey
                    // check keeps an entry that is already present from being replaced.
                    if (_item != null && !sm.itemDictionary.ContainsKey(WeaponRegistrar.ItemKey))
                    {
                        sm.itemDictionary[WeaponRegistrar.ItemKey] = _item;
                        Plugin.Log.LogInfo("[M16A4] everyone here has the mod - item registered.");
                    }
                }
                else
                {
                    // Shelves are purged only when Remove actually took an entry out, so repeated
                    // denials do no extra work.
                    if (sm.itemDictionary.Remove(WeaponRegistrar.ItemKey))
                    {
                        PurgeShelves();
                        Plugin.Log.LogInfo("[M16A4] someone here is missing the mod - item unregistered for this run.");
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("[M16A4] room gate failed: " + e.Message);
            }
        }

        // Remember the exact definition while it is registered so it can be handed back.
        private static void Cache(StatsManager sm)
        {
            if (_item != null)
            {
                return;
            }
            // On a miss TryGetValue leaves _item null, so a later call looks again.
            sm.itemDictionary.TryGetValue(WeaponRegistrar.ItemKey, out _item);
        }

        // Strip the item out of the current shopkeeper's shelves right away, so the next reopen rolls
        // already-filtered lists (the GetAllItemsFromStatsManager prefix fixes every future roll too).
        private static void PurgeShelves()
        {
            ShopManager shop = ShopManager.instance;
            if (shop == null)
            {
                return;
            }
            Purge(shop.potentialItems);
            Purge(shop.potentialItemConsumables);
            Purge(shop.potentialItemUpgrades);
            Purge(shop.potentialItemHealthPacks);
            if (shop.potentialSecretItems != null)
            {
                foreach (var list in shop.potentialSecretItems.Values)
                {
                    Purge(list);
                }
            }
        }

        private static void Purge(List<Item> list)
        {
            if (list == null)
            {
                return;
            }
            // Entries are matched by their name against the table key, so list items and
            // dictionary entries are identified the same way.
            list.RemoveAll(i => i != null && i.name == WeaponRegistrar.ItemKey);
        }

        // ---- the filter ----------------------------------------------------------------------

        internal static void Install(Harmony harmony)
        {
            try
            {
                // A prefix on ShopManager.GetAllItemsFromStatsManager re-checks the room before
                // every shop roll, so the item pools built from the live itemDictionary always
                // match who is in the room (join, leave, master takeover...).
                MethodInfo target = AccessTools.Method(typeof(ShopManager), "GetAllItemsFromStatsManager");
                if (target == null)
                {
                    Plugin.Log.LogWarning("[M16A4] ShopManager.GetAllItemsFromStatsManager not found - the room gate only polls.");
                    return;
                }
                // The prefix takes no parameters and returns void, so it never skips the original
                // method; it only runs first.
                harmony.Patch(target,
                    prefix: new HarmonyMethod(typeof(RoomGate).GetMethod("ShopRollPrefix", BindingFlags.NonPublic | BindingFlags.Static)));
                WeaponRegistrar.Dbg("room gate armed (shelves re-checked before every roll)");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("[M16A4] room gate patch failed: " + e.Message);
            }
        }

        // Before every shop roll: make sure the definition table matches the room, so the
        // lists built next already match.
        private static void ShopRollPrefix()
        {
            // Runs without force, so rolls where the room has not changed take the steady-state
            // branch and only refresh the cache.
            Apply();
        }
    }
}
