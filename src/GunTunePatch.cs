/*
 * Restyles the bundled M16A4 gun after an ItemGun method runs, but only in bundle mode and only
 * for objects whose name contains "M16A4". The gun goes to WeaponRegistrar.TuneGun, and then
 * FixMaterials looks for a shader whose name contains "Fresnel" on another item's prefab. Each
 * material on the gun's enabled mesh renderers is swapped for a new material on that shader,
 * carrying over the flat colour and surface values and clearing the texture slots. Every property
 * read or write first checks the shader's property list with Prop, so names a shader lacks are
 * skipped. DumpMaterials then logs the result through WeaponRegistrar.Dbg.
 */
using HarmonyLib;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

namespace M16A4
{
    /// Tunes the bundled gun when it spawns and moves its materials onto the
    /// game's own 'Fresnel' shader, copying the colours and clearing the
    /// texture slots.
    internal static class GunTunePatch
    {
        /// <summary>
        /// Harmony postfix. It returns early on a null instance, when Plugin.BundleMode is off, or
        /// when the object's name lacks "M16A4" (case is ignored), so other guns are never changed.
        /// </summary>
        private static void Postfix(ItemGun __instance)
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

            ItemAttributes ia = go.GetComponent<ItemAttributes>();
            // If the object has no ItemAttributes component, TuneGun is passed a null item.
            WeaponRegistrar.TuneGun(go, (ia != null) ? ia.item : null);
            FixMaterials(go);
        }

        private static void FixMaterials(GameObject go)
        {
            Shader real = FindRealShader();
            if (real == null)
            {
                WeaponRegistrar.Dbg("[MAT] no real 'Fresnel Opaque' found - bundle shader left as is");
                return;
            }
            // FindRealShader only returns shaders whose name contains "Fresnel", and this flag is
            // used only in the log line.
            bool fresnel = real.name.IndexOf("Fresnel", StringComparison.OrdinalIgnoreCase) >= 0;

            int fixedCount = 0;
            foreach (MeshRenderer mr in go.GetComponentsInChildren<MeshRenderer>(true))
            {
                // Disabled renderers are skipped here and again in DumpMaterials.
                if (!mr.enabled)
                    continue;
                // The renderer's sharedMaterials getter returns a copy, so the edited array has to
                // be assigned back when anyChange is set.
                Material[] mats = mr.sharedMaterials;
                bool anyChange = false;
                for (int i = 0; i < mats.Length; i++)
                {
                    Material m = mats[i];
                    // Null slots and materials already on the borrowed shader are left alone, so a
                    // second pass over the same gun builds no new materials.
                    if (m == null || m.shader == real)
                        continue;

                    // The base colour is taken from _BaseColor, then _Color, and is white if the
                    // shader has neither. For example, a material with only _Color set to red
                    // gives red, which is written to both _BaseColor and _Color on the new
                    // material wherever the borrowed shader has them.
                    Color baseCol = Prop(m, "_BaseColor") ? m.GetColor("_BaseColor")
                                  : Prop(m, "_Color") ? m.GetColor("_Color")
                                  : Color.white;
                    Color fresCol = Prop(m, "_FresnelColor") ? m.GetColor("_FresnelColor") : Color.black;
                    // When the source shader lacks these properties, the defaults are fresnel
                    // scale 0.12, metallic 0.15 and smoothness 0.35.
                    float fresScale = Prop(m, "_FresnelScale") ? m.GetFloat("_FresnelScale") : 0.12f;
                    float metallic = Prop(m, "_Metallic") ? m.GetFloat("_Metallic") : 0.15f;
                    float smooth = Prop(m, "_Smoothness") ? m.GetFloat("_Smoothness") : 0.35f;

                    // A new material is built from the borrowed shader and keeps the old
                    // material's name. The old material is only replaced in this renderer's array.
                    Material nm = new Material(real);
                    nm.name = m.name;

                    // Clear every texture slot before writing the flat colours.
                    SetTex(nm, "_BaseTexture", null);
                    SetTex(nm, "_MainTex", null);
                    SetTex(nm, "_MetallicTexture", null);
                    SetTex(nm, "_MetallicGlossMap", null);
                    SetTex(nm, "_SmoothnessTexture", null);
                    SetTex(nm, "_NormalTexture", null);
                    SetTex(nm, "_BumpMap", null);
                    SetTex(nm, "_EmissionTexture", null);
                    SetTex(nm, "_EmissionMap", null);

                    SetCol(nm, "_BaseColor", baseCol);
                    SetCol(nm, "_Color", baseCol);
                    SetCol(nm, "_EmissionColor", Color.black);
                    SetCol(nm, "_FresnelEmissionColor", Color.black);
                    SetCol(nm, "_FresnelColor", fresCol);

                    SetFlt(nm, "_Metallic", metallic);
                    SetFlt(nm, "_Smoothness", smooth);
                    SetFlt(nm, "_Glossiness", smooth);
                    // The normal-map slots were cleared above, so normal strength is set to 0. The
                    // fresnel bias and power are fixed at 0 and 4.
                    SetFlt(nm, "_NormalStrength", 0f);
                    SetFlt(nm, "_FresnelBias", 0f);
                    SetFlt(nm, "_FresnelPower", 4f);
                    SetFlt(nm, "_FresnelScale", fresScale);

                    mats[i] = nm;
                    anyChange = true;
                    fixedCount++;
                }
                if (anyChange)
                    mr.sharedMaterials = mats;
            }

            WeaponRegistrar.Dbg("[MAT] shader repaired on " + fixedCount + " material(s) -> '" + real.name + "' (fresnel=" + fresnel + ")");

            DumpMaterials(go);
        }

        /// Borrows a 'Fresnel' shader from the stock shotgun prefab, or else
        /// from any other item's prefab.
        private static Shader FindRealShader()
        {
            // The stock shotgun prefab is tried first. After that, each entry in StatsManager's
            // item dictionary that has a prefab is tried in turn.
            Shader s = ShaderFrom(Resources.Load<GameObject>("Items/Item Gun Shotgun"));
            if (s != null)
                return s;

            var dict = StatsManager.instance;
            if (dict != null && dict.itemDictionary != null)
            {
                foreach (KeyValuePair<string, Item> kv in dict.itemDictionary)
                {
                    Item it = kv.Value;
                    if (it == null || it.prefab == null)
                        continue;
                    // M16A4 items are skipped, so the shader is never taken from this gun's own
                    // bundle materials.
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
            // The "Mesh/Gun" child's renderer is checked first. After that, every renderer in the
            // prefab is searched, including inactive ones, and the first material whose shader
            // name contains "Fresnel" is used.
            Transform gunMesh = go.transform.Find("Mesh/Gun");
            if (gunMesh != null)
            {
                MeshRenderer mr = gunMesh.GetComponent<MeshRenderer>();
                if (mr != null)
                {
                    Material[] gm = mr.sharedMaterials;
                    for (int i = 0; i < gm.Length; i++)
                    {
                        Material m = gm[i];
                        if (m != null && m.shader != null && m.shader.name.IndexOf("Fresnel", StringComparison.OrdinalIgnoreCase) >= 0)
                            return m.shader;
                    }
                }
            }
            foreach (MeshRenderer mr in go.GetComponentsInChildren<MeshRenderer>(true))
            {
                Material[] mats = mr.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    Material m = mats[i];
                    if (m != null && m.shader != null && m.shader.name.IndexOf("Fresnel", StringComparison.OrdinalIgnoreCase) >= 0)
                        return m.shader;
                }
            }
            return null;
        }

        private static bool Prop(Material m, string name)
        {
            return Prop(m.shader, name);
        }

        /// <summary>
        /// A linear scan of the shader's property names with exact, case-sensitive matching. It
        /// returns false for a null shader.
        /// </summary>
        private static bool Prop(Shader s, string name)
        {
            if (s == null)
                return false;
            int n = s.GetPropertyCount();
            for (int i = 0; i < n; i++)
            {
                if (s.GetPropertyName(i) == name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// These setters do nothing when the property is absent, so one fixed list of names works
        /// on whichever shader was borrowed.
        /// </summary>
        private static void SetTex(Material m, string n, Texture t)
        {
            if (Prop(m, n))
                m.SetTexture(n, t);
        }
        private static void SetCol(Material m, string n, Color c)
        {
            if (Prop(m, n))
                m.SetColor(n, c);
        }
        private static void SetFlt(Material m, string n, float v)
        {
            if (Prop(m, n))
                m.SetFloat(n, v);
        }

        /// <summary>
        /// Builds one log line per enabled renderer: the renderer name, its material count, and
        /// each material's name and shader. It also adds the _BaseColor RGB, or the _Color RGB if
        /// there is no _BaseColor, to two decimals.
        /// </summary>
        private static void DumpMaterials(GameObject go)
        {
            StringBuilder sb = new StringBuilder();
            foreach (MeshRenderer mr in go.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (!mr.enabled)
                    continue;
                sb.Append("[MAT] ").Append(mr.transform.name).Append(" n=").Append(mr.sharedMaterials.Length);
                foreach (Material m in mr.sharedMaterials)
                {
                    if (m == null)
                    {
                        sb.Append(" <null>");
                        continue;
                    }
                    sb.Append(" | '").Append(m.name).Append("' shader=").Append((m.shader != null) ? m.shader.name : "<null>");
                    if (Prop(m, "_BaseColor"))
                    {
                        Color c = m.GetColor("_BaseColor");
                        sb.Append(" base=(").Append(c.r.ToString("F2")).Append(',').Append(c.g.ToString("F2")).Append(',').Append(c.b.ToString("F2")).Append(')');
                    }
                    else if (Prop(m, "_Color"))
                    {
                        Color c = m.GetColor("_Color");
                        sb.Append(" color=(").Append(c.r.ToString("F2")).Append(',').Append(c.g.ToString("F2")).Append(',').Append(c.b.ToString("F2")).Append(')');
                    }
                }
                sb.AppendLine();
            }
            WeaponRegistrar.Dbg(sb.ToString());
        }
    }
}
