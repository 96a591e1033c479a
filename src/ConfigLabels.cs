using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace M16A4
{
    /// Translates the Configuration Manager labels (setting names, section
    /// headers, enum value names), so the whole Settings panel follows the
    /// Language picker.
    ///
    /// The panel may already be built when the Language setting is changed,
    /// so the labels already on screen are registered and their text is
    /// re-applied whenever the language changes.
    internal static class ConfigLabels
    {
        /// English label -> Chinese label. More entries: one AddPair(...) line
        /// each.
        private static readonly Dictionary<string, string> EnToCn = new Dictionary<string, string>(System.StringComparer.Ordinal)
        {
            { "General", "通用" },
            { "Language", "语言" },
            { "Gun", "枪" },
            { "Burst", "三连发" },
            { "MuzzleFlash", "枪口火光" },
            { "Muzzle Flash", "枪口火光" },
            { "Debug", "调试模式" },
            { "DebugLog", "调试日志" },
            { "Debug Log", "调试日志" },
            { "Auto", "自动" },
            { "Chinese", "中文" },
            { "English", "英文" },
        };

        /// <summary>
        /// Filled only by AddPair with bothWays set. The initial EnToCn entries above get no
        /// reverse entry here, so their Chinese text is not recognised as incoming text.
        /// </summary>
        private static readonly Dictionary<string, string> CnToEn = new Dictionary<string, string>(System.StringComparer.Ordinal);

        /// <summary>
        /// Upper bound on tracked labels. When it is reached, dead entries are purged first, and
        /// then the oldest entry is evicted.
        /// </summary>
        private const int MaxTracked = 512;

        /// Label components currently alive, with the English text each one is
        /// supposed to show. Dead references are dropped on every refresh.
        private sealed class TrackedLabel
        {
            internal System.WeakReference Target;
            internal string English;
        }
        private static readonly List<TrackedLabel> Tracked = new List<TrackedLabel>();

        private static readonly Dictionary<System.Type, PropertyInfo> TextSetters = new Dictionary<System.Type, PropertyInfo>();

        /// <summary>
        /// Empty strings and identical pairs are ignored. A later call for the same key overwrites
        /// the earlier one.
        /// </summary>
        internal static void AddPair(string english, string chinese, bool bothWays)
        {
            if (string.IsNullOrEmpty(english) || string.IsNullOrEmpty(chinese))
                return;
            if (string.Equals(english, chinese, System.StringComparison.Ordinal))
                return;
            EnToCn[english] = chinese;
            if (bothWays)
                CnToEn[chinese] = english;
        }

        /// Prefix for a text setter: remember which instance shows which
        /// English text, then show the right language.
        private static void Translate(ref string __0, object __instance)
        {
            if (string.IsNullOrEmpty(__0))
                return;

            string incoming = __0, english, chinese;
            if (EnToCn.TryGetValue(incoming, out chinese))
                english = incoming;
            else if (CnToEn.TryGetValue(incoming, out english))
                chinese = incoming;
            else
                return;

            // RefreshAll writes through this same prefix. In that case the instance is already
            // tracked, so Track only updates it in place and the refresh loop's indices stay
            // valid.
            Track(__instance, english);
            __0 = Plugin.Chinese ? chinese : english;
        }

        /// Fallback prefix without the instance: it only translates, nothing
        /// is tracked.
        private static void TranslateOnly(ref string __0)
        {
            if (string.IsNullOrEmpty(__0))
                return;

            string english;
            if (!EnToCn.TryGetValue(__0, out english))
                return;

            if (Plugin.Chinese)
                __0 = english;
        }

        /// Finds every text setter on the UI label components and patches each
        /// one once. The prefix only runs while a label is set, so outside the
        /// config menu it costs nothing.
        internal static void Install(Harmony harmony)
        {
            // The tracking prefix is tried first. The instance-free prefix is tried only when
            // nothing was patched.
            int patched = PatchEverything(harmony, "Translate");
            if (patched == 0)
                patched = PatchEverything(harmony, "TranslateOnly");

            if (Plugin.Log == null)
                return;
            if (patched == 0)
                Plugin.Log.LogWarning("[M16A4] no text setter found - config labels stay English.");
            else
                Plugin.Log.LogInfo("[M16A4] config labels: " + patched + " text setter(s) patched.");
        }

        private static int PatchEverything(Harmony harmony, string prefixName)
        {
            MethodInfo prefixMethod = typeof(ConfigLabels).GetMethod(prefixName, BindingFlags.NonPublic | BindingFlags.Static);
            if (prefixMethod == null)
                return 0;

            HarmonyMethod prefix = new HarmonyMethod(prefixMethod);
            // Shared across every type in one run. A subclass setter can resolve to a base
            // declaration that is already patched, and this set keeps each method patched once.
            HashSet<MethodInfo> seen = new HashSet<MethodInfo>();
            int patched = 0;

            // TMP labels, plus the old UGUI Text component.
            patched += PatchSetter(harmony, prefix, seen, "TMPro.TMP_Text", "Unity.TextMeshPro");
            patched += PatchSetter(harmony, prefix, seen, "TMPro.TextMeshProUGUI", "Unity.TextMeshPro");
            patched += PatchSetter(harmony, prefix, seen, "TMPro.TextMeshPro", "Unity.TextMeshPro");
            patched += PatchSetter(harmony, prefix, seen, "UnityEngine.UI.Text", "UnityEngine.UI");
            return patched;
        }

        private static int PatchSetter(Harmony harmony, HarmonyMethod prefix, HashSet<MethodInfo> seen, string typeName, string assemblyName)
        {
            int patched = 0;
            // Any failure on one type only skips that type. The count so far is still returned.
            try
            {
                System.Type type = FindType(typeName, assemblyName);
                if (type == null)
                    return 0;

                PropertyInfo text = type.GetProperty("text", BindingFlags.Instance | BindingFlags.Public);
                if (text != null)
                {
                    MethodInfo setter = Declared(text.GetSetMethod());
                    // Only a one-argument setter is accepted. seen.Add also returns false for a
                    // method patched earlier in this run.
                    if (setter != null && setter.GetParameters().Length == 1 && seen.Add(setter))
                    {
                        harmony.Patch(setter, prefix: prefix);
                        patched++;
                    }
                }

                // The SetText(string) overloads are patched as well.
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (method.Name != "SetText")
                        continue;
                    ParameterInfo[] args = method.GetParameters();
                    if (args.Length != 1 || args[0].ParameterType != typeof(string))
                        continue;
                    MethodInfo setText = Declared(method);
                    if (setText == null || !seen.Add(setText))
                        continue;
                    harmony.Patch(setText, prefix: prefix);
                    patched++;
                }
            }
            catch (System.Exception ex)
            {
                WeaponRegistrar.Dbg("label patch skipped for " + typeName + ": " + ex.Message);
            }

            return patched;
        }

        /// Resolves the method on the type that really declares it, because
        /// Harmony refuses to patch inherited members.
        private static MethodInfo Declared(MethodInfo m)
        {
            // A method that is already looked up on its declaring type is returned unchanged.
            if (m == null || m.DeclaringType == null || m.DeclaringType == m.ReflectedType)
                return m;

            ParameterInfo[] pars = m.GetParameters();
            System.Type[] sig = new System.Type[pars.Length];
            for (int i = 0; i < pars.Length; i++)
                sig[i] = pars[i].ParameterType;
            // If no method with the same name and parameter types is found on the declaring type,
            // the original is kept.
            return m.DeclaringType.GetMethod(m.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, sig, null) ?? m;
        }

        private static System.Type FindType(string typeName, string assemblyName)
        {
            System.Type t = System.Type.GetType(typeName + ", " + assemblyName, false);
            if (t != null)
                return t;
            // Fallback for when the assembly-qualified lookup fails. Loaded assemblies are matched
            // by simple name only.
            foreach (System.Reflection.Assembly asm in System.AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.GetName().Name != assemblyName)
                    continue;
                t = asm.GetType(typeName, false);
                if (t != null)
                    return t;
            }
            return null;
        }

        /// Remembers a label component and its English text so a language
        /// change can rewrite it afterwards.
        private static void Track(object instance, string english)
        {
            if (instance == null)
                return;
            // The same component is never added twice; its English text is just updated.
            for (int i = 0; i < Tracked.Count; i++)
            {
                object target = Tracked[i].Target.Target;
                if (target != null && target == instance)
                {
                    Tracked[i].English = english;
                    return;
                }
            }
            if (Tracked.Count >= MaxTracked)
            {
                for (int i = Tracked.Count - 1; i >= 0; i--)
                {
                    if (!Tracked[i].Target.IsAlive)
                        Tracked.RemoveAt(i);
                }
                if (Tracked.Count >= MaxTracked)
                    Tracked.RemoveAt(0);
            }
            Tracked.Add(new TrackedLabel { Target = new System.WeakReference(instance), English = english });
        }

        /// Rewrites every live label in the right language. Called when the
        /// Language setting changes, because the labels already on screen were
        /// set while the other language was active.
        internal static void RefreshAll()
        {
            int refreshed = 0;
            // The loop runs backwards so RemoveAt does not shift entries still to be visited.
            for (int i = Tracked.Count - 1; i >= 0; i--)
            {
                TrackedLabel label = Tracked[i];
                object target = label.Target.Target;
                if (target == null)
                {
                    Tracked.RemoveAt(i);
                    continue;
                }
                try
                {
                    // English is written on purpose, because the patched setter turns it into the
                    // active language.
                    if (SetText(target, label.English))
                        refreshed++;
                }
                catch (System.Exception ex)
                {
                    // A target that throws is dropped, so it is not retried on every language
                    // change.
                    Tracked.RemoveAt(i);
                    WeaponRegistrar.Dbg("label refresh dropped: " + ex.GetType().Name);
                }
            }

            if (Plugin.Log != null)
                Plugin.Log.LogInfo("[M16A4] config labels re-applied on " + refreshed + " component(s).");
        }

        /// Writes text through the object's own text setter, which is the
        /// same member the patch translates.
        private static bool SetText(object target, string english)
        {
            System.Type type = target.GetType();
            // A null result is cached too, so a type without a text property is looked up only
            // once.
            if (!TextSetters.TryGetValue(type, out PropertyInfo text))
            {
                text = type.GetProperty("text", BindingFlags.Instance | BindingFlags.Public);
                TextSetters[type] = text;
            }
            if (text == null || !text.CanWrite)
                return false;
            text.SetValue(target, english, null);
            return true;
        }
    }
}
