using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace M16A4;

/// <summary>
/// Guid is also used as the Harmony id.
/// </summary>
[BepInPlugin(Guid, ModName, Version)]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "com.telviza.M16A4";
    public const string ModName = "M16A4";
    public const string Version = "0.1.2";

    internal static ManualLogSource Log;

    internal static ConfigEntry<UiLanguage> Language;
    internal static ConfigEntry<bool> Burst;
    internal static ConfigEntry<bool> MuzzleFlash;
    internal static ConfigEntry<bool> DebugLog;

    /// <summary>
    /// The English text of each pair is also passed to ConfigLabels.AddPair, so both uses change
    /// together.
    /// </summary>
    const string BurstCn = "每次扣动扳机打出三发。关闭后变成单发武器。";
    const string BurstEn = "Fire three rounds per trigger pull. Off turns the rifle into a single-shot weapon.";
    const string FlashCn = "显示枪口火光。觉得晃眼就关掉 —— 这把枪很长，火光 prefab 的黑烟会直接糊在脸上。";
    const string FlashEn = "Show the muzzle flash effect. Turn this off if it is distracting - the rifle is long enough that the flash prefab's smoke ends up right in front of your face.";
    const string DebugCn = "在插件目录写 M16A4.debug.log。默认关闭，只在报问题时打开。";
    const string DebugEn = "Write M16A4.debug.log next to the plugin. Off by default; only turn it on when reporting a problem.";

    /// <summary>
    /// The trigger pull fires round one, and Fire adds BurstShots - 1 more, BurstGap apart. With 3
    /// and 0.072 s, the follow-ups land at 0.072 and 0.144 s.
    /// </summary>
    internal const int BurstShots = 3;
    internal const float BurstGap = 0.072f;
    internal const string ItemName = "M16A4";
    internal const string ItemDescription = "Select fire, three-round burst, or a very loud argument. Military surplus, condition unknown.";
    internal const int ShopStock = 3;
    // 0.45 s between shots is ~2.2 rounds/s.
    internal const float ShootCooldown = 0.45f;
    internal const float RecoilForce = 3.5f;
    internal const float BatteryDrain = 3.3f;
    internal const float GunMass = 12f;
    internal const float PhysicsMass = 9f;
    internal const float HoldDrop = 0.20f;

    /// <summary>
    /// Whether the config text is shown in Chinese. Resolved at Awake and again whenever the
    /// Language setting changes.
    /// </summary>
    internal static bool Chinese { get; private set; }

    /// <summary>
    /// Reads Chinese at call time, so Chinese must be resolved before BindEntries runs.
    /// </summary>
    static string T(string cn, string en) => Chinese ? cn : en;

    /// <summary>
    /// True when a .repobundle whose file name contains M16A4 sits anywhere under the plugins folder.
    /// </summary>
    internal static bool BundleMode { get; private set; }

    /// <summary>
    /// A missing plugins folder or any exception yields false. The match is a case-insensitive
    /// substring of the file name.
    /// </summary>
    static bool DetectBundle()
    {
        try
        {
            string dir = BepInEx.Paths.PluginPath;
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return false;
            foreach (string file in Directory.GetFiles(dir, "*.repobundle", SearchOption.AllDirectories))
                if (Path.GetFileName(file).IndexOf("M16A4", StringComparison.OrdinalIgnoreCase) >= 0) return true;
        }
        catch (Exception e) { if (Log != null) Log.LogWarning("[M16A4] bundle detect failed: " + e.Message); }
        return false;
    }

    void BindEntries()
    {
        // On a language change these Binds return the entries already bound, keeping their values.
        // Only the descriptions need forcing.
        Burst = Config.Bind("Gun", "Burst", true, T(BurstCn, BurstEn));
        MuzzleFlash = Config.Bind("Gun", "MuzzleFlash", true, T(FlashCn, FlashEn));
        DebugLog = Config.Bind("Debug", "DebugLog", false, T(DebugCn, DebugEn));
        ForceDescription(Burst, T(BurstCn, BurstEn));
        ForceDescription(MuzzleFlash, T(FlashCn, FlashEn));
        ForceDescription(DebugLog, T(DebugCn, DebugEn));
        ConfigLabels.AddPair(BurstEn, BurstCn, true);
        ConfigLabels.AddPair(FlashEn, FlashCn, true);
        ConfigLabels.AddPair(DebugEn, DebugCn, true);
    }

    static void ForceDescription(ConfigEntryBase entry, string text)
    {
        // Bind() on an existing entry keeps the description it was first bound with, so a
        // language change would leave the old text. The description has no setter, so the text
        // is written straight into the backing fields.
        if (entry == null) return;
        // Any failure leaves the old text in place.
        try
        {
            // Both lookups are by field name. If either field is absent, the description stays as
            // it was and no error is raised.
            var descriptionField = typeof(ConfigEntryBase).GetField("<Description>k__BackingField",
                BindingFlags.Instance | BindingFlags.NonPublic);
            if (descriptionField == null) return;
            var desc = descriptionField.GetValue(entry);
            if (desc == null) return;
            var textField = desc.GetType().GetField("<Description>k__BackingField",
                BindingFlags.Instance | BindingFlags.NonPublic);
            if (textField == null) return;
            textField.SetValue(desc, text);
            descriptionField.SetValue(entry, desc);
        }
        catch { }
    }

    /// <summary>
    /// Auto, and any value outside the enum, defers to the game locale.
    /// </summary>
    static bool ResolveChinese(UiLanguage mode)
    {
        switch (mode)
        {
            case UiLanguage.Chinese: return true;
            case UiLanguage.English: return false;
            default: return IsGameLocaleChinese();
        }
    }

    /// <summary>
    /// Reads the game's own locale by name rather than referencing its assemblies. Unity's
    /// systemLanguage is the last resort when the game's locale cannot be read.
    /// </summary>
    static bool IsGameLocaleChinese()
    {
        try
        {
            Type managerType = null;
            // The first loaded assembly with a type named LocalizationManager, without a
            // namespace, wins.
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                managerType = asm.GetType("LocalizationManager");
                if (managerType != null) break;
            }
            if (managerType != null)
            {
                // Every hop is null-checked. A missing property or a null value falls through to
                // systemLanguage.
                var instance = managerType.GetProperty("instance",
                    BindingFlags.Static | BindingFlags.Public)?.GetValue(null);

                var locale = instance == null ? null : managerType.GetProperty("ActiveLocale")
                    ?.GetValue(instance);
                if (locale != null)
                {
                    var reference = locale.GetType().GetProperty("LocaleReference")?.GetValue(locale);
                    var identifier = reference == null ? null : reference.GetType()
                        .GetProperty("Identifier")?.GetValue(reference);
                    string code = identifier == null ? null : identifier.GetType()
                        .GetProperty("Code")?.GetValue(identifier) as string;
                    // Any code starting with "zh", such as zh-Hans or zh-TW, counts as Chinese. An
                    // empty code falls through.
                    if (!string.IsNullOrEmpty(code))
                        return code.StartsWith("zh", StringComparison.OrdinalIgnoreCase);
                }
            }
        }
        catch { }
        // Reached when the game's locale cannot be read or any reflection call threw.
        var sys = Application.systemLanguage;
        return sys == SystemLanguage.Chinese || sys == SystemLanguage.ChineseSimplified
            || sys == SystemLanguage.ChineseTraditional;
    }

    void Awake()
    {
        // Log is set first because DetectBundle and the later steps log through it.
        Log = Logger;
        WeaponRegistrar.Dbg("=== M16A4 0.1.2 awake ===");
        BundleMode = DetectBundle();
        Log.LogInfo("[M16A4] bundle mode = " + BundleMode);

        // This entry is bound before the language is known, so its text carries both languages
        // instead of going through T.
        Language = Config.Bind("General", "Language", UiLanguage.Auto,
            "Auto 跟随游戏语言；Chinese / English 强制指定。\nAuto follows the game language; Chinese / English force it.");
        // Must precede BindEntries, whose descriptions are chosen by T.
        Chinese = ResolveChinese(Language.Value);
        BindEntries();
        // Flip the flag and the config captions only.
        Language.SettingChanged += (_, _) =>
        {
            Chinese = ResolveChinese(Language.Value);
            BindEntries();
            // Runs after BindEntries, so the descriptions are already rewritten when labels
            // refresh.
            ConfigLabels.RefreshAll();
            Log.LogInfo("[M16A4] config language -> " + (Chinese ? "Chinese" : "English"));
        };

        // An exception here skips the remaining patches. The host below is still created in its
        // own try.
        try
        {
            var harmony = new Harmony(Guid);
            // The item is registered each time the game loads its item table.
            var load = AccessTools.Method(typeof(StatsManager), "LoadItemsFromFolder");
            if (load == null)
            {
                WeaponRegistrar.Dbg("StatsManager.LoadItemsFromFolder not found");
                Log.LogError("[M16A4] StatsManager.LoadItemsFromFolder not found - the mod cannot register its item.");
                // Returns from Awake, so no other patch is applied and the coroutine host is never
                // created.
                return;
            }
            harmony.Patch(load, postfix: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(OnItemsLoaded),
                BindingFlags.NonPublic | BindingFlags.Static)));
            WeaponRegistrar.Dbg("patched StatsManager.LoadItemsFromFolder");

            // The remaining patches are optional; a missing method disables only its own feature.
            var shoot = AccessTools.Method(typeof(ItemGun), "Shoot");
            if (shoot == null)
            {
                WeaponRegistrar.Dbg("ItemGun.Shoot not found - burst fire disabled");
                Log.LogWarning("[M16A4] ItemGun.Shoot not found - burst fire disabled.");
            }
            else
            {
                harmony.Patch(shoot, postfix: new HarmonyMethod(typeof(BurstPatch).GetMethod(
                    nameof(BurstPatch.Postfix), BindingFlags.NonPublic | BindingFlags.Static)));
                WeaponRegistrar.Dbg("patched ItemGun.Shoot for burst fire");
            }

            var gunStart = AccessTools.Method(typeof(ItemGun), "Start");
            if (gunStart == null)
            {
                WeaponRegistrar.Dbg("ItemGun.Start not found - bundle guns keep stock tuning");
            }
            else
            {
                harmony.Patch(gunStart, postfix: new HarmonyMethod(typeof(GunTunePatch).GetMethod(
                    "Postfix", BindingFlags.NonPublic | BindingFlags.Static)));
                WeaponRegistrar.Dbg("patched ItemGun.Start for bundle-gun tuning");
            }

            var flash = AccessTools.Method(typeof(ItemGun), "MuzzleFlash");
            if (flash == null)
            {
                WeaponRegistrar.Dbg("ItemGun.MuzzleFlash not found - flash toggle unavailable");
            }
            else
            {
                harmony.Patch(flash, prefix: new HarmonyMethod(typeof(MuzzleFlashPatch).GetMethod(
                    "Prefix", BindingFlags.NonPublic | BindingFlags.Static)));
                WeaponRegistrar.Dbg("patched ItemGun.MuzzleFlash for the flash toggle");
            }

            var master = AccessTools.Method(typeof(ItemGun), "UpdateMaster");
            if (master == null)
            {
                WeaponRegistrar.Dbg("ItemGun.UpdateMaster not found - held pose keeps the prefab value");
            }
            else
            {
                harmony.Patch(master, prefix: new HarmonyMethod(typeof(HoldPosePatch).GetMethod(
                    "Prefix", BindingFlags.NonPublic | BindingFlags.Static)));
                WeaponRegistrar.Dbg("patched ItemGun.UpdateMaster for the held pose");
            }

            ConfigLabels.Install(harmony);

            Log.LogInfo("[M16A4] 0.1.2 loaded, waiting for the item table.");
        }
        catch (Exception e)
        {
            WeaponRegistrar.Dbg("patch failed: " + e);
            Log.LogError("[M16A4] patching failed: " + e);
        }

        // Host for the coroutines: a hidden GameObject that survives scene loads.
        try
        {
            var host = new GameObject("M16A4Runtime");
            // The host is hidden and not saved with a scene, and it survives scene loads.
            // AddComponent runs M16A4Runtime.Awake, which sets Instance.
            host.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(host);
            host.AddComponent<M16A4Runtime>();
        }
        catch (Exception e)
        {
            WeaponRegistrar.Dbg("coroutine host attach failed: " + e);
        }
    }

    /// <summary>
    /// Harmony binds the patched instance by the parameter name __instance, so it must not be
    /// renamed.
    /// </summary>
    static void OnItemsLoaded(StatsManager __instance)
    {
        WeaponRegistrar.Dbg("LoadItemsFromFolder postfix fired");
        WeaponRegistrar.Install(__instance);
    }

    public enum UiLanguage
    {
        Auto = 0,
        Chinese = 1,
        English = 2,
    }
}

/// <summary>
/// Runs our coroutines. Created once at plugin Awake on a hidden GameObject that is kept
/// across scene loads.
/// </summary>
class M16A4Runtime : MonoBehaviour
{
    /// <summary>
    /// Null when no host exists, and BurstPatch then skips the burst.
    /// </summary>
    internal static M16A4Runtime Instance;
    void Awake() { Instance = this; }
    void OnDestroy() { if (Instance == this) Instance = null; }
}

/// <summary>
/// Marks a gun as this mod's rifle.
/// </summary>
class WeaponTag : MonoBehaviour
{
}

/// <summary>
/// Burst fire. After a successful shot on our rifle, the remaining rounds of the burst are
/// fired from a coroutine, one gap apart.
/// </summary>
static class BurstPatch
{
    // One burst per gun at a time; the slot is released in finally.
    static readonly HashSet<int> Running = new HashSet<int>();

    /// <summary>
    /// A gun carrying a WeaponTag is ours. In bundle mode a gun whose object name contains
    /// M16A4 counts too.
    /// </summary>
    internal static bool IsOurs(ItemGun gun)
    {
        if (gun == null) return false;
        if (gun.GetComponent<WeaponTag>() != null) return true;
        if (!Plugin.BundleMode) return false;
        return gun.gameObject.name.IndexOf("M16A4", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    internal static void Postfix(ItemGun __instance, bool __result)
    {
        // Harmony fills __result with what Shoot returned, so only a shot that went off starts a
        // burst.
        if (!__result || __instance == null) return;
        if (Plugin.Burst == null || !Plugin.Burst.Value) return;
        if (!IsOurs(__instance)) return;

        // Keyed by instance id, so separate rifles burst independently. A pull during a running
        // burst adds nothing.
        int id = __instance.GetInstanceID();
        if (!Running.Add(id)) return;

        // Applied before the first follow-up. The 0.22 s outlasts the 0.072 s gap and is set again
        // after each round.
        MuteImpact(__instance);

        var runtime = M16A4Runtime.Instance;
        if (runtime == null)
        {
            // Host missing: release the slot, or every later pull on this gun is blocked for
            // the rest of the game.
            Running.Remove(id);
            return;
        }
        // Runs on the persistent host rather than the gun, so Fire has to check for a destroyed
        // gun itself.
        runtime.StartCoroutine(Fire(__instance, id));
    }

    /// <summary>
    /// Silences the gun's impact sounds for a moment while the burst is fired.
    /// </summary>
    static void MuteImpact(ItemGun gun)
    {
        var det = gun.GetComponentInChildren<PhysGrabObjectImpactDetector>(true);
        if (det != null) det.OverrideImpactAudioDisable(0.22f);
    }

    static IEnumerator Fire(ItemGun gun, int id)
    {
        // The finally also runs on break, so every exit releases the slot.
        try
        {
            // Starts at 1 because the pull's own shot was round one.
            for (int i = 1; i < Plugin.BurstShots; i++)
            {
                yield return new WaitForSeconds(Plugin.BurstGap);
                // Unity's == null is also true for a destroyed object, which ends the burst.
                if (gun == null) break;
                var batt = gun.GetComponent<ItemBattery>();
                // An empty battery ends the burst. A gun without ItemBattery fires every round.
                if (batt != null && batt.batteryLife <= 0f) break;
                Pull(gun);
                MuteImpact(gun);
            }
        }
        finally { Running.Remove(id); }
    }

    static void Pull(ItemGun gun)
    {
        // In multiplayer the shot goes out as an RPC to everyone; otherwise it is fired locally.
        if (SemiFunc.IsMultiplayer())
        {
            var pv = gun.GetComponent<Photon.Pun.PhotonView>();
            // RpcTarget.All includes this client, so returning here keeps it from firing the round
            // a second time locally. Without a PhotonView the round is fired locally only.
            if (pv != null) { pv.RPC("ShootRPC", Photon.Pun.RpcTarget.All); return; }
        }
        gun.ShootRPC(default);
    }
}
