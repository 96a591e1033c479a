/*
 * Keeps one rifle item out of shops and network spawns while a player without the add-on is in the
 * room, and also handles label translation, material repair, muzzle flash and hold height for that
 * gun. Each modded client publishes a player property through Advertise. On the master client,
 * Suppress checks those properties, and the Harmony patches from Install act on the result: a
 * postfix prunes the shop pools and a prefix cancels matching item spawns. ConfigLabels patches
 * the text setters, keeps weak handles to the labels it translates, and RefreshAll writes them
 * again when the language changes. The other patches work on each of our gun instances: they tune
 * it, swap its materials onto a borrowed shader, optionally skip its flash and apply a hold offset
 * that can be read from a file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx;
using BepInEx.Logging;
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Object = UnityEngine.Object;

namespace M16A4
{
    /// <summary>
    /// Keeps the M16A4 away from clients that do not have the mod.
    /// Every modded client advertises a custom player property; while the master
    /// client sees a player without it, the item is dropped from the shop pools
    /// and PunManager.ItemSpawnApply() skips spawns of our prefab.
    /// </summary>
    internal static class ClientCompat
    {
        /// <summary>
        /// Key of the player property that marks a modded client; EveryoneHasMod tests only that
        /// the key exists, so any value counts.
        /// </summary>
        internal const string PropertyKey = "M16A4";
        /// <summary>
        /// Matched as a case-insensitive substring of a prefab's resource path, so any path that
        /// contains it counts as ours.
        /// </summary>
        private const string PrefabMarker = "Item M16A4";
        /// <summary>
        /// Value this client publishes under PropertyKey; Advertise compares against it so an
        /// unchanged value is not sent again.
        /// </summary>
        private const string AdvertisedVersion = Plugin.Version;
        /// <summary>
        /// Cached reflection handle for the spawn argument's "prefab" field; it is fetched again
        /// whenever its declaring type differs from the spawn's runtime type.
        /// </summary>
        private static FieldInfo _spawnPrefabField;

        /// <summary>
        /// A config entry that does not exist counts as disabled, so Suppress stays false until the
        /// setting exists and is on.
        /// </summary>
        internal static bool Enabled => Plugin.BlockWhenClientMissing != null
                                        && Plugin.BlockWhenClientMissing.Value;

        /// <summary>
        /// Returns false as soon as one remote player lacks PropertyKey; with no room or no player
        /// list there is nobody to check, so the answer is true.
        /// </summary>
        internal static bool EveryoneHasMod()
        {
            if (!PhotonNetwork.InRoom)
                return true; // offline / local
            var players = PhotonNetwork.PlayerList;
            if (players == null)
                return true;
            for (int i = 0; i < players.Length; i++)
            {
                var p = players[i];
                // The local player is skipped, since it runs this code and its own property may
                // not have arrived yet.
                if (p == null || p.IsLocal)
                    continue;
                // Only presence is tested: with three remote players where one lacks the key, the
                // loop returns false at that player.
                if (!p.CustomProperties.ContainsKey(PropertyKey))
                    return false;
            }
            return true;
        }

        /// <summary>Only the master client runs item spawns, so suppressing applies
        /// only there, and only while some player lacks the mod.</summary>
        internal static bool Suppress =>
            Enabled
            && PhotonNetwork.InRoom
            && PhotonNetwork.IsMasterClient
            && !EveryoneHasMod();

        /// <summary>
        /// Publishes PropertyKey on the local player so other clients' EveryoneHasMod can see it;
        /// it does nothing outside a room, so it only takes effect when called while in one.
        /// </summary>
        internal static void Advertise()
        {
            if (!PhotonNetwork.InRoom)
                return;
            Player local = PhotonNetwork.LocalPlayer;
            if (local == null)
                return;
            // The network update is skipped when the same string is already set, so repeated calls
            // cost only a lookup.
            var existing = local.CustomProperties;
            if (existing != null
                && existing.TryGetValue(PropertyKey, out object cur)
                && cur is string s && s == AdvertisedVersion)
                return;
            try
            {
                // SetCustomProperties adds this one key to the player's properties and shares it
                // with the room; failures reach only the debug log.
                local.SetCustomProperties(
                    new Hashtable
                    {
                        { PropertyKey, AdvertisedVersion },
                    });
                WeaponRegistrar.Dbg("advertised " + PropertyKey + "=" + AdvertisedVersion);
            }
            catch (Exception e)
            {
                WeaponRegistrar.Dbg("advertise failed: " + e.Message);
            }
        }

        /// <summary>True for OUR asset-bundle pickup, matched by its resource path.</summary>
        internal static bool IsOurPrefab(PrefabRef prefab)
        {
            if (prefab == null)
                return false;
            string path = prefab.ResourcePath;
            // An empty or missing path never matches; otherwise the marker may appear anywhere in
            // the path, in any letter case.
            return !string.IsNullOrEmpty(path)
                   && path.IndexOf(PrefabMarker, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Matches by exact, case-sensitive name equal to WeaponRegistrar.ItemKey first, then falls
        /// back to the prefab path test.
        /// </summary>
        private static bool IsOurItem(Item item)
        {
            if (item == null)
                return false;
            if (string.Equals(item.name, WeaponRegistrar.ItemKey, StringComparison.Ordinal))
                return true;
            return IsOurPrefab(item.prefab);
        }

        /// <summary>
        /// Pools are edited in place, including every list inside the secret item dictionary, so
        /// the shop draws from the pruned lists directly.
        /// </summary>
        internal static void DropFromPools(ShopManager shop)
        {
            if (shop == null)
                return;
            Prune(shop.potentialItems);
            Prune(shop.potentialItemConsumables);
            Prune(shop.potentialItemUpgrades);
            Prune(shop.potentialItemHealthPacks);
            var secret = shop.potentialSecretItems;
            if (secret != null)
                foreach (var kv in secret)
                    Prune(kv.Value);
        }

        private static void Prune(List<Item> list)
        {
            if (list == null || list.Count == 0)
                return;
            // RemoveAll drops every matching entry, so duplicates of our item in one pool all go
            // in a single pass.
            int removed = list.RemoveAll(i => IsOurItem(i));
            if (removed > 0)
                WeaponRegistrar.Dbg("shop pool: dropped " + removed + " M16A4");
        }

        /// <summary>
        /// Network-destroys each copy of our item that this client controls and nobody is holding,
        /// and returns the count; copies owned by others or being grabbed stay.
        /// </summary>
        internal static int DestroyExisting()
        {
            // Order does not matter here, so no sorting is requested.
            ItemAttributes[] all = Object.FindObjectsByType<ItemAttributes>(FindObjectsSortMode.None);
            int n = 0;
            for (int i = 0; i < all.Length; i++)
            {
                ItemAttributes ia = all[i];
                if (ia == null || !IsOurItem(ia.item))
                    continue;
                GameObject go = ia.gameObject;
                // The view may sit on a parent rather than on the object that holds
                // ItemAttributes, hence the parent search as a fallback.
                PhotonView pv = PhotonView.Get(go);
                if (pv == null)
                    pv = ia.GetComponentInParent<PhotonView>();
                // Only objects whose view this client controls are passed to
                // PhotonNetwork.Destroy; all others are skipped rather than attempted.
                if (pv == null || !pv.IsMine)
                    continue;
                PhysGrabObject phys = go.GetComponent<PhysGrabObject>();
                // An item being held is kept so it does not vanish from a player's hands.
                if (phys != null && phys.grabbed)
                    continue;
                PhotonNetwork.Destroy(go);
                n++;
            }
            if (n > 0)
                WeaponRegistrar.Dbg("destroyed " + n + " leftover M16A4");
            return n;
        }

        /// <summary>
        /// Returns null when the argument, the field or its value is missing, or when the value is
        /// not a PrefabRef, so callers treat that as not ours.
        /// </summary>
        internal static PrefabRef PrefabOfSpawn(object spawn)
        {
            if (spawn == null)
                return null;
            try
            {
                Type t = spawn.GetType();
                // The cached handle is reused only while the spawn type matches, so a different
                // runtime type triggers a new GetField.
                if (_spawnPrefabField == null || _spawnPrefabField.DeclaringType != t)
                    _spawnPrefabField = t.GetField("prefab",
                        BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                return _spawnPrefabField == null ? null : _spawnPrefabField.GetValue(spawn) as PrefabRef;
            }
            catch (Exception e)
            {
                WeaponRegistrar.Dbg("ItemSpawn prefab probe failed: " + e.Message);
                return null;
            }
        }

        internal static void Install(Harmony harmony)
        {
            // The shop filter is a postfix so it prunes after the game fills the pools; the spawn
            // guard is a prefix so it can cancel the spawn before it runs. The success line is
            // logged only if both patches succeed.
            bool okPool  = Patch(harmony, typeof(ShopManager), "GetAllItemsFromStatsManager", typeof(ShopPoolPatch),  "Postfix", false);
            bool okSpawn = Patch(harmony, typeof(PunManager),  "ItemSpawnApply",              typeof(SpawnGuardPatch), "Prefix",  true);
            if (okPool && okSpawn)
                Plugin.Log.LogInfo("[M16A4] client compat armed (shop filter + spawn guard).");
        }

        private static bool Patch(Harmony harmony, Type owner, string method, Type patchType,
                                  string patchName, bool prefix)
        {
            // A null result means the type has no method of that name; then only warnings are
            // logged and this part of the protection is missing.
            MethodInfo original = AccessTools.Method(owner, method);
            if (original == null)
            {
                WeaponRegistrar.Dbg(owner.Name + "." + method + " not found - client compat is partial");
                Plugin.Log.LogWarning("[M16A4] " + owner.Name + "." + method + " not found - a client without the mod can still be kicked.");
                return false;
            }
            try
            {
                // The patch is looked up as a private static method, which is how ShopPoolPatch
                // and SpawnGuardPatch declare theirs.
                var hm = new HarmonyMethod(patchType.GetMethod(patchName, BindingFlags.Static | BindingFlags.NonPublic));
                if (prefix)
                    harmony.Patch(original, prefix: hm);
                else
                    harmony.Patch(original, postfix: hm);
                WeaponRegistrar.Dbg("patched " + owner.Name + "." + method + " for client compat");
                return true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("[M16A4] patching " + owner.Name + "." + method + " failed: " + e);
                return false;
            }
        }
    }

    internal static class ShopPoolPatch
    {
        /// <summary>
        /// Pruning happens on every pool rebuild while Suppress holds, so the item comes back on
        /// the next rebuild once everyone has the mod.
        /// </summary>
        private static void Postfix(ShopManager __instance)
        {
            if (ClientCompat.Suppress)
                ClientCompat.DropFromPools(__instance);
        }
    }

    internal static class SpawnGuardPatch
    {
        /// <summary>
        /// Harmony fills __args with the original call's arguments; returning false skips
        /// ItemSpawnApply and returning true lets it run.
        /// </summary>
        private static bool Prefix(object[] __args)
        {
            if (!ClientCompat.Suppress)
                return true;
            // A call this guard cannot inspect is allowed through rather than blocked.
            if (__args == null || __args.Length == 0 || __args[0] == null)
                return true;
            PrefabRef prefab = ClientCompat.PrefabOfSpawn(__args[0]);
            // Spawns of other prefabs, or spawns whose prefab cannot be read, always go ahead.
            if (!ClientCompat.IsOurPrefab(prefab))
                return true;
            WeaponRegistrar.Dbg("skipped an item spawn: a client without M16A4 is in the room");
            return false;
        }
    }

    /// <summary>Translates our config labels between English and Chinese where the
    /// game writes its UI text. Every translated component is remembered, so flipping
    /// the setting re-writes what is already on screen.</summary>
    internal static class ConfigLabels
    {
        /// <summary>The English label -> its Chinese counterpart.</summary>
        private static readonly Dictionary<string, string> EnToCn =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                { "General",             "通用" },
                { "Language",            "语言" },
                { "Gun",                 "枪" },
                { "Burst",               "三连发" },
                { "MuzzleFlash",         "枪口火光" },
                { "Muzzle Flash",        "枪口火光" },
                { "Debug",               "调试模式" },
                { "DebugLog",            "调试日志" },
                { "Debug Log",           "调试日志" },
                { "Compat",              "联机兼容" },
                { "BlockWhenClientMissing", "缺模组时屏蔽" },
                { "Block When Client Missing", "缺模组时屏蔽" },
                { "Auto",                "自动" },
                { "Chinese",             "中文" },
                { "English",             "英文" },
            };

        /// <summary>
        /// Reverse lookup, filled only by AddPair with bothWays set; the built-in table above adds
        /// no reverse entries, so a label already in Chinese is recognised only after such a pair
        /// is registered.
        /// </summary>
        private static readonly Dictionary<string, string> CnToEn =
            new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>Every translated component, so flipping the setting re-writes what
        /// is already on screen. Weak references: a menu that rebuilds must not be kept
        /// alive for the whole session.</summary>
        private static readonly List<TrackedLabel> Tracked = new List<TrackedLabel>();

        /// <summary>
        /// One remembered component: a weak handle to it plus the English text to write back when
        /// the language changes.
        /// </summary>
        private sealed class TrackedLabel
        {
            internal WeakReference Target;
            internal string English;
        }

        /// <summary>Upper bound on the number of tracked components.</summary>
        private const int MaxTracked = 512;

        /// <summary>Registers a label pair; the reverse lookup is only added when
        /// bothWays is set.</summary>
        internal static void AddPair(string english, string chinese, bool bothWays)
        {
            // Empty strings on either side are ignored, and so is a pair whose two sides are
            // equal, since it would translate to itself.
            if (string.IsNullOrEmpty(english) || string.IsNullOrEmpty(chinese))
                return;
            if (string.Equals(english, chinese, StringComparison.Ordinal))
                return;
            // Assigning through the indexer overwrites, so a later pair for the same English label
            // replaces the earlier one.
            EnToCn[english] = chinese;
            if (bothWays)
                CnToEn[chinese] = english;
        }

        /// <summary>
        /// Harmony prefix for text setters: __0 is the incoming string, passed by ref so it can be
        /// replaced before the component stores it, and __instance is the component being written.
        /// </summary>
        private static void Translate(ref string __0, object __instance)
        {
            if (string.IsNullOrEmpty(__0))
                return;
            string written = __0;
            string english;
            string chinese;
            // English keys are tried first, so a string that is both an English key and a Chinese
            // value is treated as English.
            if (EnToCn.TryGetValue(written, out chinese))
                english = written;
            else if (CnToEn.TryGetValue(written, out english))
                chinese = written;
            else
                return;

            // The component is stored with its English form whichever language the text arrived
            // in, so RefreshAll can replay it later.
            Track(__instance, english);
            // Example: with Plugin.Chinese true, writing "Gun" finds its Chinese entry, tracks the
            // component with "Gun" and stores the Chinese text; with it false, "Gun" is written
            // unchanged.
            __0 = Plugin.Chinese ? chinese : english;
        }

        /// <summary>Fallback prefix without the instance: English to Chinese only,
        /// nothing is tracked.</summary>
        private static void TranslateOnly(ref string __0)
        {
            // Strings missing from the English table pass through, and nothing changes while
            // Plugin.Chinese is false.
            if (string.IsNullOrEmpty(__0))
                return;
            string chinese;
            if (!EnToCn.TryGetValue(__0, out chinese))
                return;
            if (Plugin.Chinese)
                __0 = chinese;
        }

        internal static void Install(Harmony harmony)
        {
            // The fallback prefix is installed only if the tracking prefix patched nothing at all.
            int patched = PatchEverything(harmony, "Translate");
            if (patched == 0)
                patched = PatchEverything(harmony, "TranslateOnly");

            // The patches stay in place even without a logger; only the report is skipped.
            if (Plugin.Log == null)
                return;
            if (patched == 0)
            {
                Plugin.Log.LogWarning("[M16A4] no text setter found - config labels stay English.");
                return;
            }
            Plugin.Log.LogInfo("[M16A4] config labels: " + patched + " text setter(s) patched.");
        }

        /// <summary>Covers the whole TextMeshPro family and UnityEngine.UI.Text, both
        /// setters and the SetText overloads.</summary>
        private static int PatchEverything(Harmony harmony, string prefixName)
        {
            MethodInfo prefix = typeof(ConfigLabels).GetMethod(prefixName, BindingFlags.Static | BindingFlags.NonPublic);
            if (prefix == null)
                return 0;
            var hm = new HarmonyMethod(prefix);
            // Shared across all four types so that a setter reached through several of them is
            // patched once.
            var seen = new HashSet<MethodInfo>();
            int n = 0;
            // TMP_Text is scanned first; when TextMeshProUGUI exposes the same inherited setter,
            // Declared resolves it to TMP_Text's method, seen.Add returns false and the count does
            // not grow.
            n += PatchSetter(harmony, hm, seen, "TMPro.TMP_Text",      "Unity.TextMeshPro");
            n += PatchSetter(harmony, hm, seen, "TMPro.TextMeshProUGUI","Unity.TextMeshPro");
            n += PatchSetter(harmony, hm, seen, "TMPro.TextMeshPro",   "Unity.TextMeshPro");
            n += PatchSetter(harmony, hm, seen, "UnityEngine.UI.Text", "UnityEngine.UI");
            return n;
        }

        private static int PatchSetter(Harmony harmony, HarmonyMethod prefix, HashSet<MethodInfo> seen,
                                       string typeName, string assemblyName)
        {
            int n = 0;
            try
            {
                Type t = FindType(typeName, assemblyName);
                if (t == null)
                    return 0;
                // Only the public instance text property is used, and its setter is patched only
                // when it takes exactly one parameter.
                PropertyInfo p = t.GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
                MethodInfo setter = Declared(p == null ? null : p.GetSetMethod());
                if (setter != null && setter.GetParameters().Length == 1 && seen.Add(setter))
                {
                    harmony.Patch(setter, prefix: prefix);
                    n++;
                }
                // Only single-string SetText overloads are patched, since the prefix rewrites a
                // string first argument.
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (m.Name != "SetText")
                        continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != 1 || ps[0].ParameterType != typeof(string))
                        continue;
                    MethodInfo actual = Declared(m);
                    if (actual != null && seen.Add(actual))
                    {
                        harmony.Patch(actual, prefix: prefix);
                        n++;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure skips the rest of this type, but setters already patched for it stay
                // counted.
                WeaponRegistrar.Dbg("label patch skipped for " + typeName + ": " + e.Message);
            }
            return n;
        }

        /// <summary>Resolves an inherited method to the one on its declaring type, so
        /// the same method reached through several subclasses is patched once.</summary>
        private static MethodInfo Declared(MethodInfo m)
        {
            // A method already reflected from its declaring type is returned unchanged.
            if (m == null || m.DeclaringType == null || m.DeclaringType == m.ReflectedType)
                return m;
            ParameterInfo[] parms = m.GetParameters();
            var types = new Type[parms.Length];
            for (int i = 0; i < parms.Length; i++)
                types[i] = parms[i].ParameterType;
            // Queries the declaring type again with the same name and parameter types, and keeps
            // the original handle if that finds nothing.
            return m.DeclaringType.GetMethod(m.Name,
                       BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                       null, types, null)
                   ?? m;
        }

        private static Type FindType(string typeName, string assemblyName)
        {
            // Tries the assembly-qualified name first; the loaded-assembly scan covers cases where
            // that lookup returns null.
            Type t = Type.GetType(typeName + ", " + assemblyName);
            if (t != null)
                return t;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.GetName().Name != assemblyName)
                    continue;
                t = a.GetType(typeName);
                if (t != null)
                    return t;
            }
            return null;
        }

        /// <summary>
        /// Keeps one entry per component, matched by reference, and updates its English text when
        /// the same component is translated again.
        /// </summary>
        private static void Track(object instance, string english)
        {
            if (instance == null)
                return;
            for (int i = 0; i < Tracked.Count; i++)
            {
                object target = Tracked[i].Target.Target;
                if (target != null && ReferenceEquals(target, instance))
                {
                    Tracked[i].English = english;
                    return;
                }
            }
            // When the list is full, dead references are cleared first; if it is still full the
            // oldest entry is removed, so the list never grows beyond MaxTracked.
            if (Tracked.Count >= MaxTracked)
            {
                for (int i = Tracked.Count - 1; i >= 0; i--)
                    if (!Tracked[i].Target.IsAlive)
                        Tracked.RemoveAt(i);
                if (Tracked.Count >= MaxTracked)
                    Tracked.RemoveAt(0);
            }
            Tracked.Add(new TrackedLabel { Target = new WeakReference(instance), English = english });
        }

        /// <summary>Re-writes every tracked component with its English label; the
        /// patched setter then translates it for the current language.</summary>
        internal static void RefreshAll()
        {
            // The loop walks backwards so RemoveAt does not shift entries that are still to be
            // visited.
            int changed = 0;
            for (int i = Tracked.Count - 1; i >= 0; i--)
            {
                TrackedLabel t = Tracked[i];
                object instance = t.Target.Target;
                if (instance == null)
                {
                    Tracked.RemoveAt(i);
                    continue;
                }
                try
                {
                    // The English text goes through the patched setter, so Translate converts it
                    // when Chinese is on; a tracked "Debug" label shown in Chinese reads "Debug"
                    // again after switching to English.
                    if (SetText(instance, t.English))
                        changed++;
                }
                catch (Exception e)
                {
                    Tracked.RemoveAt(i); // stop retrying something that cannot be written
                    WeaponRegistrar.Dbg("label refresh dropped: " + e.GetType().Name);
                }
            }
            if (Plugin.Log != null)
                Plugin.Log.LogInfo("[M16A4] config labels re-applied on " + changed + " component(s).");
        }

        /// <summary>
        /// Caches the public text property for each component type, including null results, so
        /// reflection runs once per type.
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo> TextSetters =
            new Dictionary<Type, PropertyInfo>();

        private static bool SetText(object target, string english)
        {
            Type t = target.GetType();
            PropertyInfo p;
            if (!TextSetters.TryGetValue(t, out p))
            {
                p = t.GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
                TextSetters[t] = p;
            }
            // A type without a writable text property counts as unchanged instead of throwing.
            if (p == null || !p.CanWrite)
                return false;
            p.SetValue(target, english, null);
            return true;
        }
    }

    /// <summary>Tunes our gun when it starts and moves its materials onto a real
    /// 'Fresnel' shader borrowed from a base game item.</summary>
    internal static class GunTunePatch
    {
        /// <summary>
        /// Acts only in bundle mode, and only on objects whose name contains M16A4 in any letter
        /// case.
        /// </summary>
        internal static void Postfix(ItemGun __instance)
        {
            if (__instance == null)
                return;
            if (!Plugin.BundleMode)
                return;

            GameObject go = __instance.gameObject;
            if (go == null)
                return;
            if (go.name.IndexOf("M16A4", StringComparison.OrdinalIgnoreCase) < 0)
                return;
            ItemAttributes attrs = go.GetComponent<ItemAttributes>();
            // Tuning receives the item definition when ItemAttributes is present, otherwise null.
            WeaponRegistrar.TuneGun(go, attrs != null ? attrs.item : null);
            FixMaterials(go);
        }

        /// <summary>Replaces every material that does not already use the donor shader
        /// with a new one on that shader, keeping the plain colour, metallic,
        /// smoothness and fresnel values and clearing all textures and emission.</summary>
        private static void FixMaterials(GameObject go)
        {
            // Without a donor shader no material is touched, so the bundle's own shaders stay.
            Shader donor = FindRealShader();
            if (donor == null)
            {
                WeaponRegistrar.Dbg("[MAT] no real 'Fresnel Opaque' found - bundle shader left as is");
                return;
            }
            // Used only in the summary log line below.
            bool fresnel = donor.name.IndexOf("Fresnel", StringComparison.OrdinalIgnoreCase) >= 0;

            int n = 0;
            foreach (var mr in go.GetComponentsInChildren<MeshRenderer>(true))
            {
                // Renderers that are turned off are skipped and keep their bundle materials.
                if (!mr.enabled)
                    continue;
                Material[] mats = mr.sharedMaterials;
                bool changed = false;
                for (int i = 0; i < mats.Length; i++)
                {
                    Material m = mats[i];
                    // Materials already on the donor shader are skipped, so a second run on the
                    // same gun replaces nothing.
                    if (m == null || m.shader == donor)
                        continue;

                    // Colour is taken from _BaseColor, else _Color, else white; a material whose
                    // shader has only _Color keeps that colour on the new material.
                    Color colour = Prop(m, "_BaseColor") ? m.GetColor("_BaseColor")
                                 : Prop(m, "_Color")     ? m.GetColor("_Color")
                                 :                         Color.white;
                    Color fresnelColour = Prop(m, "_FresnelColor") ? m.GetColor("_FresnelColor") : Color.black;
                    // These fallbacks apply when the old shader lacks the property: fresnel scale
                    // 0.12, metallic 0.15, smoothness 0.35.
                    float fresnelScale  = Prop(m, "_FresnelScale") ? m.GetFloat("_FresnelScale") : 0.12f;
                    float metallic      = Prop(m, "_Metallic")     ? m.GetFloat("_Metallic")     : 0.15f;
                    float smoothness    = Prop(m, "_Smoothness")   ? m.GetFloat("_Smoothness")   : 0.35f;

                    // The new material starts from the donor shader's defaults; each setter below
                    // writes only properties that shader declares.
                    Material repaired = new Material(donor);
                    repaired.name = m.name;
                    SetTex(repaired, "_BaseTexture", null);
                    SetTex(repaired, "_MainTex", null);
                    SetTex(repaired, "_MetallicTexture", null);
                    SetTex(repaired, "_MetallicGlossMap", null);
                    SetTex(repaired, "_SmoothnessTexture", null);
                    SetTex(repaired, "_NormalTexture", null);
                    SetTex(repaired, "_BumpMap", null);
                    SetTex(repaired, "_EmissionTexture", null);
                    SetTex(repaired, "_EmissionMap", null);
                    SetCol(repaired, "_BaseColor", colour);
                    SetCol(repaired, "_Color",     colour);
                    SetCol(repaired, "_EmissionColor",        Color.black);
                    SetCol(repaired, "_FresnelEmissionColor", Color.black);
                    SetCol(repaired, "_FresnelColor", fresnelColour);
                    SetFlt(repaired, "_Metallic", metallic);
                    SetFlt(repaired, "_Smoothness", smoothness);
                    SetFlt(repaired, "_Glossiness", smoothness);
                    SetFlt(repaired, "_NormalStrength", 0f);
                    SetFlt(repaired, "_FresnelBias", 0f);
                    SetFlt(repaired, "_FresnelPower", 4f);
                    SetFlt(repaired, "_FresnelScale", fresnelScale);
                    mats[i] = repaired;
                    changed = true;
                    n++;
                }
                // Writing the array back is what applies the swapped slots to the renderer.
                if (changed)
                    mr.sharedMaterials = mats;
            }
            WeaponRegistrar.Dbg("[MAT] shader repaired on " + n + " material(s) -> '" + donor.name
                + "' (fresnel=" + fresnel + ")");
            DumpMaterials(go);
        }

        /// <summary>
        /// Returns the first shader whose name contains Fresnel, looking at a fixed resource path
        /// first and then at base items in dictionary order; returns null if none is found.
        /// </summary>
        private static Shader FindRealShader()
        {
            // A plain base game pickup first, then any other base game item.
            Shader s = ShaderFrom(Resources.Load<GameObject>("Items/Item Gun Shotgun"));
            if (s != null)
                return s;

            StatsManager sm = StatsManager.instance;
            if (sm != null && sm.itemDictionary != null)
            {
                foreach (var kv in sm.itemDictionary)
                {
                    Item it = kv.Value;
                    if (it == null || it.prefab == null)
                        continue;
                    // Items named like our gun are skipped so its own bundle shader is never
                    // picked as the donor.
                    if (it.itemName != null && it.itemName.IndexOf("M16A4", StringComparison.OrdinalIgnoreCase) >= 0)
                        continue;
                    s = ShaderFrom(it.prefab.Prefab);
                    if (s != null)
                        return s;
                }
            }
            return null;
        }

        private static Shader ShaderFrom(GameObject go)
        {
            if (go == null)
                return null;
            // The renderer at Mesh/Gun is checked first; after that, every renderer, inactive ones
            // included, is scanned.
            Transform mesh = go.transform.Find("Mesh/Gun");
            if (mesh != null)
            {
                MeshRenderer mr = mesh.GetComponent<MeshRenderer>();
                if (mr != null)
                {
                    Material[] mats = mr.sharedMaterials;
                    for (int i = 0; i < mats.Length; i++)
                        if (mats[i] != null && mats[i].shader != null
                            && mats[i].shader.name.IndexOf("Fresnel", StringComparison.OrdinalIgnoreCase) >= 0)
                            return mats[i].shader;
                }
            }
            foreach (var mr in go.GetComponentsInChildren<MeshRenderer>(true))
            {
                Material[] mats = mr.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                    if (mats[i] != null && mats[i].shader != null
                        && mats[i].shader.name.IndexOf("Fresnel", StringComparison.OrdinalIgnoreCase) >= 0)
                        return mats[i].shader;
            }
            return null;
        }

        private static bool Prop(Material m, string name)
        {
            return Prop(m.shader, name);
        }

        /// <summary>
        /// Scans the shader's declared property names; a null shader has none.
        /// </summary>
        private static bool Prop(Shader s, string name)
        {
            if (s == null)
                return false;
            int count = s.GetPropertyCount();
            for (int i = 0; i < count; i++)
                if (s.GetPropertyName(i) == name)
                    return true;
            return false;
        }

        /// <summary>
        /// Each helper writes only when the shader declares the name, so missing properties leave
        /// the material as it is.
        /// </summary>
        private static void SetTex(Material m, string n, Texture t)   { if (Prop(m, n)) m.SetTexture(n, t); }
        private static void SetCol(Material m, string n, Color c)    { if (Prop(m, n)) m.SetColor(n, c); }
        private static void SetFlt(Material m, string n, float v)     { if (Prop(m, n)) m.SetFloat(n, v); }

        /// <summary>
        /// Builds one debug entry with a line per enabled renderer, listing each material's name,
        /// its shader and its colour to two decimals.
        /// </summary>
        private static void DumpMaterials(GameObject go)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var mr in go.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (!mr.enabled) continue;
                sb.Append("[MAT] ").Append(mr.transform.name).Append(" n=").Append(mr.sharedMaterials.Length);
                foreach (Material m in mr.sharedMaterials)
                {
                    if (m == null) { sb.Append(" <null>"); continue; }
                    sb.Append(" | '").Append(m.name).Append("' shader=")
                      .Append(m.shader != null ? m.shader.name : "<null>");
                    if (Prop(m, "_BaseColor"))
                    {
                        Color c = m.GetColor("_BaseColor");
                        sb.Append(" base=(" ).Append(c.r.ToString("F2")).Append(',')
                          .Append(c.g.ToString("F2")).Append(',').Append(c.b.ToString("F2")).Append(')');
                    }
                    else if (Prop(m, "_Color"))
                    {
                        Color c = m.GetColor("_Color");
                        sb.Append(" color=(" ).Append(c.r.ToString("F2")).Append(',')
                          .Append(c.g.ToString("F2")).Append(',').Append(c.b.ToString("F2")).Append(')');
                    }
                }
                sb.AppendLine();
            }
            WeaponRegistrar.Dbg(sb.ToString());
        }
    }

    internal static class MuzzleFlashPatch
    {
        /// <summary>
        /// Returning false skips the patched gun method; that happens only when the muzzle flash
        /// setting exists, is off and the gun is ours.
        /// </summary>
        internal static bool Prefix(ItemGun __instance)
        {
            if (__instance == null)
                return true;
            if (Plugin.MuzzleFlash == null || Plugin.MuzzleFlash.Value)
                return true;
            return !BurstPatch.IsOurs(__instance);
        }
    }

    /// <summary>
    /// How far below the hand our guns are held, in metres.
    /// While debug logging is on it can be tuned live through holddrop.txt in the
    /// mod's plugin folder, read at most four times a second; values outside
    /// 0.05 - 1 are ignored.
    /// </summary>
    internal static class HoldPose
    {
        /// <summary>
        /// Starts at 0.2 and changes only when Tick reads an accepted value from the file.
        /// </summary>
        internal static float Drop = Plugin.HoldDrop;

        /// <summary>
        /// Built once; an empty string marks a path that could not be built, and that stops all
        /// later reads.
        /// </summary>
        private static string path;
        /// <summary>
        /// Unscaled time before which Tick returns at once.
        /// </summary>
        private static float nextScan;
        /// <summary>
        /// Ensures the missing-file message is logged only once.
        /// </summary>
        private static bool missingLogged;

        internal static void Tick()
        {
            // holddrop.txt is only read while debug logging is on
            if (Plugin.DebugLog == null || !Plugin.DebugLog.Value)
                return;

            // Unscaled time keeps the throttle running while the game's time scale is slowed or
            // paused.
            float now = Time.unscaledTime;
            if (now < nextScan)
                return;
            // The next read is allowed 0.25 s later, which caps reads at four per second.
            nextScan = now + 0.25f;
            if (path == null)
            {
                try { path = Path.Combine(Paths.PluginPath, "M16A4", "holddrop.txt"); }
                catch { path = ""; }
            }
            if (string.IsNullOrEmpty(path))
                return;
            try
            {
                if (!File.Exists(path))
                {
                    if (!missingLogged && Plugin.Log != null)
                    {
                        missingLogged = true;
                        Plugin.Log.LogInfo("[M16A4] no holddrop.txt, held pose uses the build value "
                            + Drop.ToString("F3", CultureInfo.InvariantCulture));
                    }
                    return;
                }
                float v;
                // Parsed with the invariant culture, so the file must use a dot as the decimal
                // separator, as in "0.3".
                if (!float.TryParse(File.ReadAllText(path).Trim(),
                        NumberStyles.Float,
                        CultureInfo.InvariantCulture, out v))
                    return;
                // 0.3 passes this check, while 0.02 or 1.5 are ignored and Drop keeps its value.
                if (v < 0.05f || v > 1f)
                    return;
                // Changes under half a millimetre are ignored, so rereading the same value does
                // not log each time; 0.3 against a Drop of 0.2 differs by 0.1 and is taken.
                if (Math.Abs(v - Drop) < 0.0005f)
                    return;
                Drop = v;
                if (Plugin.Log != null)
                    Plugin.Log.LogInfo("[M16A4] hold drop -> "
                        + v.ToString("F3", CultureInfo.InvariantCulture) + " m");
            }
            catch { }
        }
    }

    /// <summary>Applies the hold drop to our guns' grab vertical offset.</summary>
    internal static class HoldPosePatch
    {
        /// <summary>
        /// Runs before each call of the patched gun method, so the offset always follows the
        /// current Drop.
        /// </summary>
        internal static void Prefix(ItemGun __instance)
        {
            if (__instance == null)
                return;
            if (!BurstPatch.IsOurs(__instance))
                return; // only our guns - the shared hold value would skew anything else
            // Tick is throttled, so calling it here on every invocation still reads the file at
            // most four times a second.
            HoldPose.Tick();
            // Negated so a positive drop lowers the grip: a Drop of 0.3 gives a grabVerticalOffset
            // of -0.3.
            __instance.grabVerticalOffset = -HoldPose.Drop;
        }
    }
}
