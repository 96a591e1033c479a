/*
 * Registers a plugin that binds localized config entries, checks the plugins folder for a bundle,
 * patches several game methods with Harmony and creates a hidden persistent object that runs
 * coroutines and per-frame checks. After a successful shot from a gun identified as this item, the
 * shoot postfix starts a coroutine on that object, which fires the remaining burst rounds at a
 * fixed gap over a Photon RPC or a local call. A shared set of instance ids allows one burst per
 * gun at a time. Each frame the runtime object polls ClientCompat and, while suppression holds,
 * periodically removes existing copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using Object = UnityEngine.Object;

namespace M16A4
{
    [BepInPlugin(Plugin.Guid, Plugin.ModName, Plugin.Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.telviza.M16A4";
        public const string ModName = "M16A4";
        public const string Version = "0.1.3";

        /// <summary>
        /// Set first thing in Awake; DetectBundle and the runtime object's Update log through it.
        /// </summary>
        internal static ManualLogSource Log;

        /// <summary>
        /// Read in Awake and on every change; its value goes through ResolveChinese to set Chinese.
        /// </summary>
        internal static ConfigEntry<UiLanguage> Language;

        public enum UiLanguage
        {
            Auto,
            Chinese,
            English
        }

        internal static ConfigEntry<bool> Burst;
        internal static ConfigEntry<bool> MuzzleFlash;
        internal static ConfigEntry<bool> DebugLog;
        internal static ConfigEntry<bool> BlockWhenClientMissing;

        const string BurstCn = "每次扣动扳机打出三发。关闭后变成单发武器。";
        const string BurstEn = "Fire three rounds per trigger pull. Off turns the rifle into a single-shot weapon.";
        const string FlashCn = "显示枪口火光。觉得晃眼就关掉 —— 这把枪很长，火光 prefab 的黑烟会直接糊在脸上。";
        const string FlashEn = "Show the muzzle flash effect. Turn this off if it is distracting - the rifle is long enough that the flash prefab's smoke ends up right in front of your face.";
        const string DebugCn = "在插件目录写 M16A4.debug.log。默认关闭，只在报问题时打开。";
        const string DebugEn = "Write M16A4.debug.log next to the plugin. Off by default; only turn it on when reporting a problem.";
        const string CompatCn = "房间里有人没装 M16A4 时，房主不把枪放上货架、不往关卡里生成，已经存在的也销毁。关掉这项，没装模组的客机在关卡生成期间收到这把枪就会被踢回主菜单。";
        const string CompatEn = "When someone in the room does not have M16A4, the host keeps the rifle out of the shop and out of levels, and removes any that already exist. Turn this off and a client without the mod gets sent back to the menu as soon as it is handed that rifle.";

        /// <summary>
        /// Counts the shot from the trigger pull itself, so Fire adds two more; with BurstGap at
        /// 0.072 s they land 0.072 s and 0.144 s after the first.
        /// </summary>
        internal const int BurstShots = 3;
        internal const float BurstGap = 0.072f;

        internal const string ItemName = "M16A4";
        internal const string ItemDescription = "Select fire, three-round burst, or a very loud argument. Military surplus, condition unknown.";
        internal const int ShopStock = 3;
        internal const float ShootCooldown = 0.45f;
        internal const float RecoilForce = 3.5f;
        internal const float BatteryDrain = 3.3f;
        internal const float GunMass = 12f;
        internal const float PhysicsMass = 9f;
        internal const float HoldDrop = 0.2f;
        /// <summary>
        /// Chosen by ResolveChinese in Awake and again whenever Language changes; T and the runtime
        /// notice read it to pick text.
        /// </summary>
        internal static bool Chinese { get; private set; }

        static string T(string cn, string en) => Chinese ? cn : en;

        /// <summary>
        /// Fixed once in Awake by DetectBundle; when true, BurstPatch.IsOurs also accepts guns by
        /// object name, not only by WeaponTag.
        /// </summary>
        internal static bool BundleMode { get; private set; }

        // Detect whether a repobundle of this item is installed, by its file name.
        static bool DetectBundle()
        {
            // Searches the plugins folder and all subfolders, and the first file whose name
            // contains M16A4 in any letter case, such as m16a4_weapon.repobundle, gives true. A
            // missing folder gives false, and any I/O error is logged and also gives false.
            try
            {
                var plugins = Paths.PluginPath;
                if (string.IsNullOrEmpty(plugins) || !Directory.Exists(plugins)) return false;
                foreach (var file in Directory.GetFiles(plugins, "*.repobundle", SearchOption.AllDirectories))
                {
                    var name = Path.GetFileName(file);
                    if (name.IndexOf("M16A4", StringComparison.OrdinalIgnoreCase) >= 0) return true;
                }
            }
            catch (Exception e)
            {
                if (Log != null) Log.LogWarning("[M16A4] bundle detect failed: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Runs from Awake and again from the Language change handler. Bind only creates an entry
        /// the first time, so the later call gets the existing entries back, with their first
        /// descriptions, which is why they are rewritten below. Each English and Chinese pair is
        /// also handed to ConfigLabels on every run.
        /// </summary>
        void BindEntries()
        {
            Burst = Config.Bind("Gun", "Burst", true, T(BurstCn, BurstEn));
            MuzzleFlash = Config.Bind("Gun", "MuzzleFlash", true, T(FlashCn, FlashEn));
            DebugLog = Config.Bind("Debug", "DebugLog", false, T(DebugCn, DebugEn));
            BlockWhenClientMissing = Config.Bind("Compat", "BlockWhenClientMissing", true, T(CompatCn, CompatEn));

            // Push the description in the wanted language into the already bound entries.
            ForceDescription(Burst, T(BurstCn, BurstEn));
            ForceDescription(MuzzleFlash, T(FlashCn, FlashEn));
            ForceDescription(DebugLog, T(DebugCn, DebugEn));
            ForceDescription(BlockWhenClientMissing, T(CompatCn, CompatEn));

            ConfigLabels.AddPair(BurstEn, BurstCn, true);
            ConfigLabels.AddPair(FlashEn, FlashCn, true);
            ConfigLabels.AddPair(DebugEn, DebugCn, true);
            ConfigLabels.AddPair(CompatEn, CompatCn, true);
        }

        /// <summary>
        /// Reads the entry's private Description field, overwrites the private text field inside
        /// that description object, and stores the object back on the entry. A missing field or a
        /// null description returns without any change.
        /// </summary>
        static void ForceDescription(ConfigEntryBase entry, string text)
        {
            if (entry == null) return;
            try
            {
                // ConfigDescription is read-only, so rebind its backing record.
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
            catch
            {
                // Internal layout changed; keep the default description.
            }
        }

        /// <summary>
        /// Only Auto, or any other enum value, reaches the locale check; Chinese and English give
        /// fixed answers.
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

        // Check the game's own localization manager first and only fall back to
        // Unity's setting.
        static bool IsGameLocaleChinese()
        {
            try
            {
                // Takes the first loaded assembly that has a type named LocalizationManager with
                // no namespace, then follows instance, ActiveLocale, LocaleReference, Identifier
                // and Code by reflection. A null at any step skips ahead to Unity's system
                // language.
                Type managerType = null;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    managerType = asm.GetType("LocalizationManager");
                    if (managerType != null) break;
                }
                if (managerType != null)
                {
                    var instance = managerType.GetProperty("instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                    var locale = instance == null ? null : managerType.GetProperty("ActiveLocale")?.GetValue(instance);
                    if (locale != null)
                    {
                        var reference = locale.GetType().GetProperty("LocaleReference")?.GetValue(locale);
                        var identifier = reference == null ? null : reference.GetType().GetProperty("Identifier")?.GetValue(reference);
                        var code = (identifier == null ? null : identifier.GetType().GetProperty("Code")?.GetValue(identifier)) as string;
                        // A code such as zh-Hans or zh-TW gives true and en gives false; an empty
                        // code falls through to the system language.
                        if (!string.IsNullOrEmpty(code)) return code.StartsWith("zh", StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
            catch { /* fall through to Unity's value */ }

            // Reached when the reflection chain finds no code or throws; any of the three Chinese
            // system languages counts.
            var sys = Application.systemLanguage;
            return sys == SystemLanguage.ChineseSimplified || sys == SystemLanguage.ChineseTraditional || sys == SystemLanguage.Chinese;
        }

        void Awake()
        {
            // Must come before DetectBundle so a scan failure can be logged.
            Log = Logger;
            WeaponRegistrar.Dbg("=== M16A4 0.1.3 awake ===");

            BundleMode = DetectBundle();
            Log.LogInfo("[M16A4] bundle mode = " + BundleMode);

            Language = Config.Bind("General", "Language", UiLanguage.Auto,
                "Auto 跟随游戏语言；Chinese / English 强制指定。\nAuto follows the game language; Chinese / English force it.");
            // Resolved before BindEntries so the first descriptions are already in the chosen
            // language.
            Chinese = ResolveChinese(Language.Value);

            BindEntries();
            // Whenever Language changes at runtime, the handler re-resolves the language, rebinds
            // the descriptions and asks ConfigLabels to refresh.
            Language.SettingChanged += (sender, args) =>
            {
                Chinese = ResolveChinese(Language.Value);
                BindEntries();
                ConfigLabels.RefreshAll();
                Log.LogInfo("[M16A4] config language -> " + (Chinese ? "Chinese" : "English"));
            };

            try
            {
                var harmony = new Harmony(Guid);
                var load = AccessTools.Method(typeof(StatsManager), "LoadItemsFromFolder");
                // This return leaves Awake entirely. Besides skipping item registration, it skips
                // the remaining patches and the runtime object, so there is no burst coroutine
                // host and no per-frame compat check.
                if (load == null)
                {
                    WeaponRegistrar.Dbg("StatsManager.LoadItemsFromFolder not found");
                    Log.LogError("[M16A4] StatsManager.LoadItemsFromFolder not found - the mod cannot register its item.");
                    return;
                }
                harmony.Patch(load, postfix: new HarmonyMethod(typeof(Plugin).GetMethod(
                    nameof(OnItemsLoaded), BindingFlags.Static | BindingFlags.NonPublic)));
                WeaponRegistrar.Dbg("patched StatsManager.LoadItemsFromFolder");

                // Each of the following targets is optional: a missing method only turns off its
                // one feature, and patching goes on.
                var shoot = AccessTools.Method(typeof(ItemGun), "Shoot");
                if (shoot == null)
                {
                    WeaponRegistrar.Dbg("ItemGun.Shoot not found - burst fire disabled");
                    Log.LogWarning("[M16A4] ItemGun.Shoot not found - burst fire disabled.");
                }
                else
                {
                    harmony.Patch(shoot, postfix: new HarmonyMethod(typeof(BurstPatch).GetMethod(
                        nameof(BurstPatch.Postfix), BindingFlags.Static | BindingFlags.NonPublic)));
                    WeaponRegistrar.Dbg("patched ItemGun.Shoot for burst fire");
                }

                var start = AccessTools.Method(typeof(ItemGun), "Start");
                if (start == null)
                {
                    WeaponRegistrar.Dbg("ItemGun.Start not found - bundle guns keep stock tuning");
                }
                else
                {
                    harmony.Patch(start, postfix: new HarmonyMethod(typeof(GunTunePatch).GetMethod(
                        nameof(GunTunePatch.Postfix), BindingFlags.Static | BindingFlags.NonPublic)));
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
                        nameof(MuzzleFlashPatch.Prefix), BindingFlags.Static | BindingFlags.NonPublic)));
                    WeaponRegistrar.Dbg("patched ItemGun.MuzzleFlash for the flash toggle");
                }

                var update = AccessTools.Method(typeof(ItemGun), "UpdateMaster");
                if (update == null)
                {
                    WeaponRegistrar.Dbg("ItemGun.UpdateMaster not found - held pose keeps the prefab value");
                }
                else
                {
                    harmony.Patch(update, prefix: new HarmonyMethod(typeof(HoldPosePatch).GetMethod(
                        nameof(HoldPosePatch.Prefix), BindingFlags.Static | BindingFlags.NonPublic)));
                    WeaponRegistrar.Dbg("patched ItemGun.UpdateMaster for the held pose");
                }

                // An exception from any patch step above lands in the catch below and skips these
                // two installs, but the runtime object is still created afterwards.
                ConfigLabels.Install(harmony);
                ClientCompat.Install(harmony);
                Log.LogInfo("[M16A4] " + Version + " loaded, waiting for the item table.");
            }
            catch (Exception e)
            {
                WeaponRegistrar.Dbg("patch failed: " + e);
                Log.LogError("[M16A4] patching failed: " + e);
            }

            // The burst coroutine needs a MonoBehaviour to run on.
            try
            {
                var host = new GameObject("M16A4Runtime");
                // Hidden and kept across scene loads so the coroutines and Update polling survive
                // level changes; the component's Awake publishes itself as M16A4Runtime.Instance.
                host.hideFlags = HideFlags.HideAndDontSave;
                Object.DontDestroyOnLoad(host);
                host.AddComponent<M16A4Runtime>();
            }
            catch (Exception e)
            {
                WeaponRegistrar.Dbg("coroutine host attach failed: " + e);
            }
        }

        /// <summary>
        /// Harmony postfix on StatsManager.LoadItemsFromFolder, which hands the loaded StatsManager
        /// on so the item gets registered after the game's item table loads.
        /// </summary>
        static void OnItemsLoaded(StatsManager __instance)
        {
            WeaponRegistrar.Dbg("LoadItemsFromFolder postfix fired");
            WeaponRegistrar.Install(__instance);
        }
    }

    /// <summary>
    /// Single persistent host created by Plugin.Awake: BurstPatch starts its coroutines here, and
    /// Update drives the client compat checks every frame.
    /// </summary>
    internal class M16A4Runtime : MonoBehaviour
    {
        internal static M16A4Runtime Instance;
        const string NoticeCn = "[M16A4] 房间里有玩家没装本模组：本局不生成 M16A4，避免把对方踢回主菜单。";
        const string NoticeEn = "[M16A4] someone in the room does not have this mod: no M16A4 will spawn this run, so they are not kicked to the menu.";

        /// <summary>
        /// True while a suppression period is active, so the notice is logged once per period
        /// rather than every frame.
        /// </summary>
        bool _suppressing;
        /// <summary>
        /// realtimeSinceStartup value of the next sweep; zero when not suppressing.
        /// </summary>
        float _sweepAt;

        void Awake() { Instance = this; }

        /// <summary>
        /// ClientCompat.Advertise runs every frame regardless of suppression. When Suppress turns
        /// on, the first frame logs the notice and schedules the first sweep one second later. When
        /// it turns off, both fields reset so a later period logs again.
        /// </summary>
        void Update()
        {
            ClientCompat.Advertise();

            if (!ClientCompat.Suppress)
            {
                _suppressing = false;
                _sweepAt = 0f;
                return;
            }
            if (!_suppressing)
            {
                _suppressing = true;
                _sweepAt = Time.realtimeSinceStartup + 1f;
                Plugin.Log.LogWarning(Plugin.Chinese ? NoticeCn : NoticeEn);
            }
            // Real time keeps the schedule independent of Time.timeScale.
            if (_sweepAt <= 0f || Time.realtimeSinceStartup < _sweepAt) return;
            bool removed = ClientCompat.DestroyExisting() > 0;

            // Sweep again soon while copies keep turning up, otherwise every few seconds.
            _sweepAt = Time.realtimeSinceStartup + (removed ? 1f : 5f);
        }

        void OnDestroy()
        {
            // Clears the static only if it still points here, so an instance set later is not
            // wiped.
            if (Instance == this) Instance = null;
        }
    }

    /// <summary>
    /// Empty marker component; BurstPatch.IsOurs treats any gun carrying it as this item.
    /// </summary>
    internal class WeaponTag : MonoBehaviour
    {
    }

    static class BurstPatch
    {
        /// <summary>
        /// Tagged guns always count. Untagged ones count only in bundle mode and only if the object
        /// name contains M16A4 in any case, so a clone named M16A4(Clone) matches.
        /// </summary>
        internal static bool IsOurs(ItemGun gun)
        {
            if (gun == null) return false;
            if (gun.GetComponent<WeaponTag>() != null) return true;
            if (!Plugin.BundleMode) return false;
            return gun.gameObject.name.IndexOf("M16A4", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Instance ids of guns with a burst in progress; Postfix adds an id and Fire removes it
        /// when the burst ends.
        /// </summary>
        static readonly HashSet<int> Running = new HashSet<int>();

        /// <summary>
        /// Harmony postfix on ItemGun.Shoot that acts only when Shoot returned true, bursts are on
        /// and the gun is ours. Burst is null before config binding, which also skips. A gun whose
        /// id is already in Running gets no second burst.
        /// </summary>
        internal static void Postfix(ItemGun __instance, bool __result)
        {
            if (!__result || __instance == null) return;
            if (Plugin.Burst == null || !Plugin.Burst.Value) return;
            if (!IsOurs(__instance)) return;

            int id = __instance.GetInstanceID();
            if (!Running.Add(id)) return;

            // Runs for the first shot here, and again after each extra shot in Fire.
            MuteImpact(__instance);

            var host = M16A4Runtime.Instance;
            if (host == null)
            {
                // Without a host no coroutine would ever remove the id, so it is removed here to
                // keep later shots from being ignored.
                Running.Remove(id);
                return;
            }
            host.StartCoroutine(Fire(__instance, id));
        }

        static void MuteImpact(ItemGun gun)
        {
            // Searches inactive children too and uses only the first detector found.
            var d = gun.GetComponentInChildren<PhysGrabObjectImpactDetector>(true);
            if (d != null) d.OverrideImpactAudioDisable(0.22f);
        }

        /// <summary>
        /// Waits BurstGap before each extra shot, so the loop fires BurstShots minus one rounds. It
        /// stops early when the gun has been destroyed or its battery is at or below zero; a gun
        /// without ItemBattery keeps firing. The finally block frees the id on both normal exit and
        /// yield break.
        /// </summary>
        static IEnumerator Fire(ItemGun gun, int id)
        {
            try
            {
                for (int i = 1; i < Plugin.BurstShots; i++)
                {
                    yield return new WaitForSeconds(Plugin.BurstGap);
                    if (gun == null) yield break;
                    var battery = gun.GetComponent<ItemBattery>();
                    if (battery != null && battery.batteryLife <= 0f) yield break;
                    Pull(gun);
                    MuteImpact(gun);
                }
            }
            finally
            {
                Running.Remove(id);
            }
        }

        /// <summary>
        /// In multiplayer with a PhotonView, ShootRPC is sent to all clients including this one.
        /// Single player, or a multiplayer gun without a view, calls ShootRPC locally instead.
        /// </summary>
        static void Pull(ItemGun gun)
        {
            if (SemiFunc.IsMultiplayer())
            {
                var view = gun.GetComponent<PhotonView>();
                if (view != null)
                {
                    view.RPC("ShootRPC", RpcTarget.All);
                    return;
                }
            }
            gun.ShootRPC();
        }
    }
}
