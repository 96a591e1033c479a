using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Photon.Pun;
using UnityEngine;

namespace M16A4
{
    /// <summary>
    /// Registers the spawnable weapon with the game at runtime.
    ///
    /// TEMPLATE CLONE
    /// --------------
    /// Every item that ends up in StatsManager.itemDictionary has to be resolvable by
    /// the spawn RPC: the host sends the item NAME, each client looks the item up in
    /// its OWN dictionary and instantiates item.prefab.Prefab by resource path. So a
    /// weapon that is only in the dictionary on the host is spawned as a null prefab on
    /// every client.
    ///
    /// Rather than hand-assembling a prefab (transforms, colliders, grab points,
    /// level exclusion), we deep-clone a VANILLA item's prefab captured from the
    /// loaded game and swap its mesh, material and tuning. That keeps the game's grab
    /// logic, physics, audio and render pipeline intact.
    ///
    /// Template choice depends on the pass: the rifle clones a vanilla gun (preferring
    /// the shotgun), the microwave hammer a non-whip melee item (preferring a sword).
    /// </summary>
    internal static class WeaponRegistrar
    {
        // True for the rifle registration, false for the microwave-hammer one.
        public static bool IsRifle => true;

        public static string ItemKey => IsRifle ? "Item M16A4" : "Item Microwave Hammer";
        public static string ItemResourcePath => "Items/" + ItemKey;

        private static Item _item;
        private static GameObject _prefab;
        private static bool _buildFailed;

        public static bool Ready => _prefab != null && _item != null;

        // _item is created lazily inside Build(). A bundle-owned registration can be
        // the first caller, before any weapon spawns, which would otherwise hand
        // Build()'s static field out as null.
        private static Item ResolveItem()
        {
            if (_item != null) return _item;

            // The bundle's item survives only through the item dictionary.
            try
            {
                StatsManager s = StatsManager.instance;
                Item i;
                if (s != null && s.itemDictionary != null
                    && s.itemDictionary.TryGetValue(ItemKey, out i) && i != null)
                    return i;
            }
            catch { }
            return null;
        }

        // ----------------------------------------------------------------
        // debug log
        // ----------------------------------------------------------------

        private static readonly string DebugPath = Path.Combine(BepInEx.Paths.BepInExRootPath, "M16A4.debug.log");

        public static void Dbg(string message)
        {
            // The config entry is re-read on every call, so logging can be toggled at runtime.
            if (Plugin.DebugLog == null || !Plugin.DebugLog.Value) return;
            try
            {
                // Lines are only ever appended. Write errors are swallowed so that logging never
                // interrupts registration.
                File.AppendAllText(DebugPath, DateTime.Now.ToString("HH:mm:ss.fff") + "  " + message + Environment.NewLine);
            }
            catch { }
        }

        // ----------------------------------------------------------------

        /// <summary>Called once the game's stats are ready.</summary>
        public static void Install(StatsManager stats)
        {
            Dbg("Install() called, stats=" + (stats == null ? "null" : "ok") + ", rifle=" + IsRifle + ", bundle=" + Plugin.BundleMode);
            // _buildFailed is never reset. After one failed build, every later Install returns
            // here for the rest of the process.
            if (stats == null || _buildFailed) return;
            // When the bundle is present its Content pack owns registration. Running the
            // clone path here would add `prefab` to a handler after bundle content already
            // registered it, and REPOLib rejects that with item_attributes_already_exists.
            if (Plugin.BundleMode)
            {
                Dbg("bundle owns registration - runtime clone disabled");
                return;
            }
            try
            {
                // 1 means rifle and 0 means hammer. _builtKind starts at -1, so the first call
                // always builds.
                int wantKind = IsRifle ? 1 : 0;
                bool built = false;
                // Rebuild if either is gone or the requested weapon kind changes.
                if (_item == null || _prefab == null || _builtKind != wantKind)
                {
                    _item = null;
                    _prefab = null;
                    if (!Build(stats)) return;
                    _builtKind = wantKind;
                    built = true;
                }

                // Written on every call, replacing any entry under this key. The key equals
                // item.name, which the item's equality compares.
                stats.itemDictionary[ItemKey] = _item;
                Dbg("itemDictionary['" + ItemKey + "'] = " + _item.itemName);

                // On a later call this item is already registered: its PrefabRef.Register
                // handler exists and adding `prefab` to any handler throws REPOLib's
                // item_attributes_already_exists. A fresh Build's ref is only our own clone's.
                if (!built && _item.prefab != null && _item.prefab.IsValid())
                {
                    Dbg("bundle content already registered this item - leaving REPOLib's PrefabRef alone");
                    return;
                }

                _item.prefab.SetPrefab(_prefab, ItemResourcePath);
                Dbg("prefab ref set -> '" + ItemResourcePath + "' valid=" + _item.prefab.IsValid());

                // The clone's item attribute already describes our item, so RegisterItem(attrs)
                // is the path the mod registry blesses. If REPOLib rejects that overload we fall
                // back to the ref we just set.
                TryRepolibRegister(_item);

                // If REPOLib replaced/cleared the ref during its own registration, put ours back.
                if (!_item.prefab.IsValid())
                    _item.prefab.SetPrefab(_prefab, ItemResourcePath);
            }
            catch (Exception e)
            {
                // This covers failures after Build too, so _item may already be set when
                // registration stops.
                _buildFailed = true;
                Dbg("FAILED: " + e);
                Plugin.Log?.LogError("[M16A4] registration failed: " + e);
            }
        }

        // ----------------------------------------------------------------
        // Explicit registration through REPOLib, looked up by reflection so the
        // mod still runs without it. We hand it our own clone via its
        // (ItemAttributes) overload.
        // ----------------------------------------------------------------

        private static bool TryRepolibRegister(Item item)
        {
            try
            {
                // Type.GetType with an assembly-qualified name returns null when REPOLib's
                // assembly is not loaded, so the mod runs without a compile-time reference.
                Type items = Type.GetType("REPOLib.Modules.Items, REPOLib");
                if (items == null) { Dbg("REPOLib not installed - using built-in registration"); return false; }

                MethodInfo register = null;
                foreach (MethodInfo m in items.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if (m.Name != "RegisterItem") continue;
                    ParameterInfo[] p = m.GetParameters();
                    // Only the exact single-parameter ItemAttributes overload is accepted. Other
                    // RegisterItem overloads are skipped.
                    if (p.Length == 1 && p[0].ParameterType == typeof(ItemAttributes)) { register = m; break; }
                }
                if (register == null) { Dbg("REPOLib: no RegisterItem(ItemAttributes) overload"); return false; }

                // The attributes are taken from the built clone in _prefab, not from the item
                // argument. The item is filled in only where the clone's attributes lack one.
                ItemAttributes attrs = _prefab != null ? _prefab.GetComponent<ItemAttributes>() : null;
                if (attrs == null) { Dbg("REPOLib: clone has no ItemAttributes"); return false; }
                if (attrs.item == null) attrs.item = item;

                // Any exception from the call lands in the catch below and is reported as a false
                // return.
                object custom = register.Invoke(null, new object[] { attrs });
                if (custom == null) { Dbg("REPOLib: RegisterItem returned null - see REPOLib's own log for the reason"); return false; }
                Dbg("REPOLib: RegisterItem(ItemAttributes) -> " + custom.GetType().FullName);
                return true;
            }
            catch (Exception e)
            {
                Dbg("REPOLib register threw: " + e.Message);
                return false;
            }
        }

        // ----------------------------------------------------------------
        // Template selection + clone build
        // ----------------------------------------------------------------

        private static bool Build(StatsManager stats)
        {
            GameObject templatePrefab;
            Item template = FindTemplate(out templatePrefab);
            if (template == null)
            {
                Dbg("no suitable template found - aborting");
                Plugin.Log?.LogWarning("[M16A4] no suitable template prefab found - aborting");
                _buildFailed = true;
                return false;
            }
            // templatePrefab is non-null here, because both finders return an item only together
            // with its prefab.
            Dbg("template = '" + template.name + "' / " + templatePrefab.name);

            Item item = CreateItem(template);
            GameObject clone = ClonePrefab(templatePrefab, item);
            if (clone == null) { _buildFailed = true; return false; }

            // safe to mutate: this is our own deep clone, never the shared original
            ApplyModel(clone);
            // rifle: firearm tuning; hammer: melee physics tuning
            if (IsRifle) TuneGun(clone, item); else TunePhysics(clone);
            // marks this clone as ours to the patch's fire dispatcher
            if (clone.GetComponent<WeaponTag>() == null) clone.AddComponent<WeaponTag>();

            // Both fields are set only after every step succeeded. An early return leaves them
            // null, so Ready stays false.
            _item = item;
            _prefab = clone;
            Dbg("build complete: item + prefab ready");
            DumpHierarchy(clone.transform, 0, 2);
            return true;
        }

        // Dumps the clone's transform tree so the fire point can be read straight off
        // the log instead of guessed.
        private static void DumpHierarchy(Transform t, int depth, int maxDepth)
        {
            // With depth 0 and maxDepth 2, the root and two levels of children are logged.
            if (t == null || depth > maxDepth) return;
            string indent = new string(' ', depth * 2);
            GameObject g = t.gameObject;
            string info = "";

            MeshFilter f = g.GetComponent<MeshFilter>();
            if (f != null && f.sharedMesh != null)
                info += " mesh='" + f.sharedMesh.name + "' v=" + f.sharedMesh.vertexCount
                      + " b=" + f.sharedMesh.bounds.size;

            MeshRenderer r = g.GetComponent<MeshRenderer>();
            if (r != null)
            {
                info += " MR(en=" + r.enabled + ",mats=" + (r.sharedMaterials == null ? 0 : r.sharedMaterials.Length) + ")";
                if (r.sharedMaterial != null && r.sharedMaterial.shader != null)
                    info += " shader='" + r.sharedMaterial.shader.name + "'";
            }

            foreach (Renderer other in g.GetComponents<Renderer>())
                if (other != null && !(other is MeshRenderer))
                    info += " [" + other.GetType().Name + " en=" + other.enabled + "]";

            Dbg(indent + "+ " + g.name
                + " self=" + g.activeSelf
                + " pos=" + t.localPosition.ToString("F3")
                + " rot=" + t.localEulerAngles.ToString("F1")
                + " scl=" + t.localScale.ToString("F3") + info);

            for (int i = 0; i < t.childCount; i++)
                DumpHierarchy(t.GetChild(i), depth + 1, maxDepth);
        }

        private static Item FindTemplate(out GameObject prefab)
        {
            prefab = null;
            var dict = StatsManager.instance?.itemDictionary;
            if (dict == null) { Dbg("itemDictionary is null"); return null; }

            // the microwave hammer is built on a melee template
            if (!IsRifle)
                return FindMeleeTemplate(dict, out prefab);

            // the rifle needs a real gun's muzzle/bullet prefabs and fire audio
            return FindGunTemplate(dict, out prefab);
        }

        private static Item FindMeleeTemplate(Dictionary<string, Item> dict, out GameObject prefab)
        {
            prefab = null;
            Item fallback = null;
            GameObject fallbackPrefab = null;
            foreach (var kv in dict)
            {
                Item it = kv.Value;
                if (it == null || it.itemType != SemiFunc.itemType.melee) continue;
                GameObject pre;
                try { pre = it.prefab != null ? it.prefab.Prefab : null; } catch { continue; }
                if (pre == null || pre.GetComponent<ItemMelee>() == null) continue;

                // whip excluded from clone-mode: its extra ItemMelee component
                // wedges the state machine
                if (pre.GetComponent("ItemMeleeWhip") != null)
                {
                    Dbg("skipping whip template '" + it.name + "'");
                    continue;
                }
                // prefer a sword for the microwave-hammer pass
                if (it.name.IndexOf("Sword", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    prefab = pre;
                    return it;
                }
                if (fallback == null) { fallback = it; fallbackPrefab = pre; }
            }
            prefab = fallbackPrefab;
            return fallback;
        }

        private static Item FindGunTemplate(Dictionary<string, Item> dict, out GameObject prefab)
        {
            prefab = null;
            Item fallback = null;
            GameObject fallbackPrefab = null;
            foreach (var kv in dict)
            {
                Item it = kv.Value;
                if (it == null || it.itemType != SemiFunc.itemType.gun) continue;
                GameObject pre;
                // Items whose prefab reference throws on access are skipped rather than aborting
                // the search.
                try { pre = it.prefab != null ? it.prefab.Prefab : null; } catch { continue; }
                if (pre == null || pre.GetComponent<ItemGun>() == null) continue;
                // Variants are excluded by component name string, so those types need not be
                // referenced directly.
                if (pre.GetComponent("ItemGunRevolver") != null) continue;
                if (pre.GetComponent("ItemGunLaser") != null) continue;
                if (pre.GetComponent("ItemGunTranq") != null) continue;
                // Prefer the shotgun for the M16 pass.
                if (it.name.IndexOf("Shotgun", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    prefab = pre;
                    return it;
                }
                if (fallback == null) { fallback = it; fallbackPrefab = pre; }
            }
            prefab = fallbackPrefab;
            return fallback;
        }

        private static Item CreateItem(Item template)
        {
            Item item = ScriptableObject.CreateInstance<Item>();
            item.name = ItemKey;                                  // IEquatable compares .name
            item.hideFlags = HideFlags.DontUnloadUnusedAsset;
            item.status = Item.Status.Enabled;
            item.disabled = false;
            item.itemName = Plugin.ItemName;
            item.itemNameLocalized = null;
            item.description = Plugin.ItemDescription;
            // gun for the rifle, melee for the hammer. Chosen per registration pass.
            item.itemType = IsRifle ? SemiFunc.itemType.gun : SemiFunc.itemType.melee;
            item.emojiIcon = IsRifle ? SemiFunc.emojiIcon.gunPistol : SemiFunc.emojiIcon.melee;
            item.itemVolume = SemiFunc.itemVolume.small;
            item.itemSecretShopType = SemiFunc.itemSecretShopType.none;
            item.colorPreset = template.colorPreset;
            item.prefab = new PrefabRef();
            if (template.value != null)
            {
                // The template's Value is a shared reference, not a copy, so both items read the
                // same range.
                item.value = template.value;
            }
            else
            {
                // the shop's value paths need a real value range on the item
                Value v = ScriptableObject.CreateInstance<Value>();
                // Used only when the template has no Value: a range of 40 to 120.
                v.valueMin = 40f;
                v.valueMax = 120f;
                v.hideFlags = HideFlags.DontUnloadUnusedAsset;
                item.value = v;
            }
            // Only one may be held at a time, and up to three may appear in the shop.
            item.maxAmount = 1;
            item.maxAmountInShop = Plugin.ShopStock;
            item.minPlayerCount = 1;
            item.maxPurchase = false;
            item.maxPurchaseAmount = 1;
            item.spawnRotationOffset = template.spawnRotationOffset;
            item.physicalItem = true;
            return item;
        }

        private static GameObject ClonePrefab(GameObject templatePrefab, Item item)
        {
            // The clone's ItemAttributes must reference OUR item, never the template's:
            // vanilla's RegisterItem(attrs) overwrites itemDictionary[attrs.item.name],
            // which would steal the template's own slot.
            ItemAttributes[] attrs = templatePrefab.GetComponentsInChildren<ItemAttributes>(true);
            // The template's attributes are pointed at our item before Instantiate so that any
            // Awake or OnEnable the clone runs inside Instantiate already sees our item. The
            // finally block below puts the originals back even if Instantiate throws.
            Item[] originals = new Item[attrs.Length];
            for (int i = 0; i < attrs.Length; i++)
            {
                originals[i] = attrs[i].item;
                attrs[i].item = item;
            }

            GameObject clone = null;
            try
            {
                clone = UnityEngine.Object.Instantiate(templatePrefab);
                clone.name = ItemKey;
                // Instantiate without a parent yields a root object, which DontDestroyOnLoad
                // requires.
                clone.hideFlags = HideFlags.HideAndDontSave;
                clone.SetActive(true);
                // the prefab object has to outlive the current scene
                UnityEngine.Object.DontDestroyOnLoad(clone);
            }
            finally
            {
                // restore the template so the live game object is never left rewired
                for (int i = 0; i < attrs.Length; i++)
                    if (attrs[i] != null) attrs[i].item = originals[i];
            }

            if (clone == null) return null;
            item.prefab.SetPrefab(clone, ItemResourcePath);
            // re-point every attribute clone-side so loot/shop reads stay self-consistent
            foreach (var a in clone.GetComponentsInChildren<ItemAttributes>(true))
                a.item = item;
            Dbg("prefab cloned -> '" + clone.name + "', ResourcePath='" + item.prefab.ResourcePath + "'");
            return clone;
        }

        // ----------------------------------------------------------------
        // Model: pick the template's main mesh, swap in our own
        // ----------------------------------------------------------------

        private static void ApplyModel(GameObject clone)
        {
            MeshRenderer renderer;
            Bounds oldBounds;
            MeshFilter host = FindMainMeshFilter(clone, out renderer, out oldBounds);
            if (host == null) { Dbg("template has no usable MeshFilter - keeping original model"); return; }

            Mesh mesh = IsRifle ? M16Builder.BuildMesh() : MicrowaveHammerBuilder.BuildMesh();
            if (mesh == null) return;

            // orientation first: turn our long axis onto the template mesh's long axis
            Vector3 oldSize = oldBounds.size;
            Bounds ourBounds = mesh.bounds;
            Vector3 ours = ourBounds.size;
            // Ties favour Y. A mesh sized (0.05, 0.9, 0.1) is treated as Y-long and is turned only
            // when the template's longest axis is Z or X.
            bool handleIsY = ours.y >= ours.z && ours.y >= ours.x;
            Quaternion q = Quaternion.identity;
            if (handleIsY)
            {
                if (oldSize.z > oldSize.y && oldSize.z >= oldSize.x)
                    q = Quaternion.Euler(-90f, 0f, 0f);                    // handle +Y -> forward, head -> top
                else if (oldSize.x > oldSize.y && oldSize.x >= oldSize.z)
                    q = Quaternion.Euler(0f, 0f, 90f);                     // handle +Y -> forward, head -> side
            }
            else
            {
                if (oldSize.y > oldSize.z && oldSize.y >= oldSize.x)
                    q = Quaternion.Euler(90f, 0f, 0f);                     // handle +Z -> forward, head -> top
                else if (oldSize.x > oldSize.z && oldSize.x >= oldSize.y)
                    q = Quaternion.Euler(0f, 90f, 0f);                     // handle +Z -> forward, head -> side
            }

            // a host mesh turned about 180° on Y would point our model the wrong
            // way, so turn the model with it
            float hostYaw = Mathf.Repeat(host.transform.localEulerAngles.y, 360f);
            bool mirrored = hostYaw > 135f && hostYaw < 225f;
            if (mirrored) q = q * Quaternion.Euler(0f, 180f, 0f);

            Dbg("orientation: ours0=" + ours + " oldSize=" + oldSize + " rot=" + q.eulerAngles + " hostFlipped=" + mirrored);
            // TransformMesh scales, then rotates, then translates. The grip point below is mapped
            // with q * (gripPt * scale) for that reason, so it lands exactly where the same
            // builder vertex ends up.
            TransformMesh(mesh, q);

            // scale to the template's original bounds so grab ranges stay sane
            Bounds after = mesh.bounds;
            float dim = Mathf.Max(after.size.x, Mathf.Max(after.size.y, after.size.z));
            float target = Mathf.Max(oldSize.x, Mathf.Max(oldSize.y, oldSize.z));
            // The longest side is matched, not the volume. For example, our 0.9 against a template
            // 0.6 gives scale 0.667. A mesh of near-zero size keeps scale 1 instead of dividing by
            // zero.
            float scale = dim > 0.0001f ? target / dim : 1f;
            if (!Mathf.Approximately(scale, 1f))
                TransformMesh(mesh, null, scale);

            // align to the template's GRAB POINT, not the mesh centre: vanilla items
            // mark their force-grab handle with an empty "Force Grab Point". Fall back
            // to centring when the template has no such point.
            Vector3 gripPt = IsRifle ? M16Builder.GripPoint : MicrowaveHammerBuilder.GripPoint;
            Vector3 gripInMesh = q * (gripPt * scale);
            // The target is read in the host transform's local space because the mesh vertices
            // live in that space. The shift can then be applied to the vertices directly.
            Vector3? grip = GetGripTarget(clone, host);
            Vector3 shift;
            if (grip.HasValue)
            {
                shift = grip.Value - gripInMesh;
                Dbg("grip align: grip=" + gripPt + " gripInMesh=" + gripInMesh + " target=" + grip.Value);
            }
            else
            {
                // Centre alignment uses the bounds after rotation and scaling, so the whole new
                // mesh sits on the old mesh's centre.
                shift = oldBounds.center - mesh.bounds.center;
                Dbg("grip align: no Force Grab Point, centring instead");
            }
            TransformMesh(mesh, null, 1f, shift);

            host.sharedMesh = mesh;
            renderer.sharedMaterials = BuildMaterials(renderer);

            Dbg("model swapped on '" + host.transform.name + "': verts=" + mesh.vertexCount
                + " tris=" + (mesh.triangles.Length / 3) + " scale=" + scale.ToString("F3")
                + " oldSize=" + oldSize + " newBounds=" + mesh.bounds + " hostActive=" + host.gameObject.activeSelf);

            // Some templates carry more than one visual mesh: put the same mesh and
            // materials on every other enabled "Mesh..." visual so every pose shows
            // the same model.
            foreach (MeshFilter f in clone.GetComponentsInChildren<MeshFilter>(true))
            {
                if (f == host || f.sharedMesh == null) continue;
                // Only enabled renderers on objects whose names start with "Mesh" are swapped.
                // Other mesh filters keep the template's geometry.
                if (!f.gameObject.name.StartsWith("Mesh", StringComparison.OrdinalIgnoreCase)) continue;
                MeshRenderer r = f.GetComponent<MeshRenderer>();
                if (r == null || !r.enabled) continue;
                f.sharedMesh = mesh;
                r.sharedMaterials = BuildMaterials(r);
                Dbg("also swapped secondary visual '" + f.gameObject.name + "'");
            }

            // shader audit: log which properties each material's shader carries
            foreach (MeshRenderer r in clone.GetComponentsInChildren<MeshRenderer>(true))
                DumpMaterial(r);
        }

        private static void DumpMaterial(MeshRenderer r)
        {
            Material m = r.sharedMaterial;
            if (m == null) { Dbg("  mat dump: '" + r.gameObject.name + "' has no material"); return; }
            Shader sh = m.shader;
            string props = "";
            if (sh != null)
            {
                int n = sh.GetPropertyCount();
                // At most the first 40 property names are listed.
                for (int i = 0; i < n && i < 40; i++)
                    props += sh.GetPropertyName(i) + " ";
            }
            Dbg("  mat dump: '" + r.gameObject.name + "' mat='" + m.name + "' shader='"
                + (sh != null ? sh.name : "null") + "' props: " + props);
        }

        private static bool IsMeshCandidate(MeshFilter f)
        {
            if (f.sharedMesh == null) return false;
            MeshRenderer r = f.GetComponent<MeshRenderer>();
            if (r == null || !r.enabled) return false;
            string nm = f.gameObject.name;
            if (nm.IndexOf("Collider", StringComparison.OrdinalIgnoreCase) >= 0) return false;
            if (nm.IndexOf("Volume", StringComparison.OrdinalIgnoreCase) >= 0) return false;
            if (nm.IndexOf("Icon", StringComparison.OrdinalIgnoreCase) >= 0) return false;
            Vector3 s = f.sharedMesh.bounds.size;
            // skip 1 m unit cubes (markers, not visuals)
            if (Mathf.Abs(s.x - 1f) < 0.001f && Mathf.Abs(s.y - 1f) < 0.001f && Mathf.Abs(s.z - 1f) < 0.001f)
                return false;
            return true;
        }

        private static MeshFilter FindMainMeshFilter(GameObject root, out MeshRenderer renderer, out Bounds bounds)
        {
            renderer = null;
            bounds = new Bounds(Vector3.zero, Vector3.one * 0.5f);
            MeshFilter[] all = root.GetComponentsInChildren<MeshFilter>(true);

            bool anyVisibleActive = false;
            foreach (MeshFilter f in all)
                if (IsMeshCandidate(f) && f.gameObject.activeInHierarchy) { anyVisibleActive = true; break; }

            MeshFilter best = null;
            float bestScore = -1f;
            foreach (MeshFilter f in all)
            {
                if (!IsMeshCandidate(f)) continue;
                // Inactive meshes count only when no candidate is active in the hierarchy, so a
                // template whose visuals are all hidden still yields a host.
                if (!anyVisibleActive || f.gameObject.activeInHierarchy)
                {
                    Vector3 s = f.sharedMesh.bounds.size;
                    float vol = s.x * s.y * s.z;
                    string nm = f.gameObject.name;
                    // vanilla item visuals are meshes named "Mesh ..."; "Gun" is another
                    // name for the same thing.
                    if (nm.StartsWith("Mesh", StringComparison.OrdinalIgnoreCase)
                        || nm.Equals("Gun", StringComparison.OrdinalIgnoreCase))
                        vol *= 10f;
                    // Name and active-self bonuses multiply the volume. An inactive "Mesh Body" of
                    // 0.002 scores 0.02, which beats an active "Handle" of 0.003 scoring 0.015.
                    if (f.gameObject.activeSelf) vol *= 5f;
                    if (vol > bestScore)
                    { bestScore = vol; best = f; renderer = f.GetComponent<MeshRenderer>(); bounds = f.sharedMesh.bounds; }
                }
            }
            return best;
        }

        // Local position of the template's "Force Grab Point", expressed in the host
        // mesh's local space, or null if the template has none.
        private static Vector3? GetGripTarget(GameObject clone, MeshFilter host)
        {
            Transform gp = null;
            foreach (Transform t in clone.GetComponentsInChildren<Transform>(true))
                if (t.name == "Force Grab Point") { gp = t; break; }
            if (gp == null) return null;
            return host.transform.InverseTransformPoint(gp.position);
        }

        /// <summary>Rotate + scale (about the mesh origin) then translate in mesh space.</summary>
        private static void TransformMesh(Mesh mesh, Quaternion? rot, float scale = 1f, Vector3? shift = null)
        {
            Vector3[] v = mesh.vertices;
            Vector3[] n = mesh.normals;
            Quaternion q = rot ?? Quaternion.identity;
            Vector3 sh = shift ?? Vector3.zero;
            for (int i = 0; i < v.Length; i++)
            {
                v[i] = q * (v[i] * scale) + sh;
                // Normals are only rotated and renormalised. A uniform scale and a translation do
                // not change their direction.
                if (n != null && i < n.Length) n[i] = (q * n[i]).normalized;
            }
            mesh.vertices = v;
            if (n != null) mesh.normals = n;
            // Bounds are recalculated on every pass because ApplyModel reads mesh.bounds between
            // transforms.
            mesh.RecalculateBounds();
        }

        private static Material[] BuildMaterials(MeshRenderer renderer)
        {
            // Colors and MaterialNames must each hold at least this many entries, or indexing
            // throws. A new array of materials is built for every renderer passed in.
            int materialCount = IsRifle ? M16Builder.MaterialCount : MicrowaveHammerBuilder.MaterialCount;
            Color[] colors = IsRifle ? M16Builder.Colors : MicrowaveHammerBuilder.Colors;
            string[] names = IsRifle ? M16Builder.MaterialNames : MicrowaveHammerBuilder.MaterialNames;
            Material tpl = renderer.sharedMaterial;
            Material[] mats = new Material[materialCount];
            for (int i = 0; i < materialCount; i++)
            {
                // Clone the template's own material so shader/pipeline/property layout
                // match perfectly; only colours change
                Material m;
                if (tpl != null) m = new Material(tpl);
                else m = new Material(Shader.Find("Sprites/Default"));
                m.name = "M16A4_" + names[i];
                Color col = colors[i];
                if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", col);
                if (m.HasProperty("_Color")) m.SetColor("_Color", col);
                if (m.HasProperty("_TintColor")) m.SetColor("_TintColor", col);
                float metal;
                if (!IsRifle)
                {
                    switch (i)
                    {
                        case MicrowaveHammerBuilder.MatGlass: metal = 0.55f; break;
                        case MicrowaveHammerBuilder.MatChrome: metal = 0.7f; break;
                        case MicrowaveHammerBuilder.MatPipe: metal = 0.6f; break;
                        default: metal = 0.1f; break;
                    }
                }
                else metal = (i == M16Builder.MatSteel || i == M16Builder.MatBright || i == M16Builder.MatAlu) ? 0.55f : 0.1f;
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
                if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", 0.35f);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", 0.35f);
                mats[i] = m;
            }
            return mats;
        }

        // ----------------------------------------------------------------
        // Firearm feel: retune the cloned gun as a single-shot rifle, move its
        // fire origin onto the new model and set battery, mass and damping.
        // ----------------------------------------------------------------

        private static int _builtKind = -1; // Which spawn variant built _item/_prefab (rifle/hammer).

        internal static void TuneGun(GameObject clone, Item item)
        {
            ItemGun gun = clone.GetComponent<ItemGun>();
            if (gun == null) { Dbg("no ItemGun on the template root"); return; }

            Dbg("gun before: hasOneShot=" + gun.hasOneShot + " cooldown=" + gun.shootCooldown
                + " bullets=" + gun.numberOfBullets + " range=" + gun.gunRange
                + " recoil=" + gun.gunRecoilForce + " drain=" + gun.batteryDrain
                + " spread=" + gun.gunRandomSpread + " buildUp=" + gun.hasBuildUp);

            gun.hasOneShot = true;     // one shot per click
            gun.hasBuildUp = false;
            gun.shootCooldown = Plugin.ShootCooldown;
            gun.shootTime = 1f;
            gun.numberOfBullets = 1;
            // the grab point sits below the held position
            Dbg("grabVerticalOffset " + gun.grabVerticalOffset + " -> " + -Plugin.HoldDrop);
            gun.grabVerticalOffset = -Plugin.HoldDrop;
            gun.batteryDrain = Plugin.BatteryDrain;   // per shot
            gun.batteryDrainFullBar = false;
            gun.gunRange = 35f;
            gun.gunRecoilForce = Plugin.RecoilForce;
            gun.cameraShakeMultiplier = 1.3f;
            gun.cameraImpactMultiplier = 1.2f;
            gun.gunRandomSpread = 2f;
            gun.distanceKeep = 0.9f;


            Dbg("gun after: hasOneShot=" + gun.hasOneShot + " cooldown=" + gun.shootCooldown
                + " range=" + gun.gunRange + " recoil=" + gun.gunRecoilForce
                + " drain=" + gun.batteryDrain);

            Transform fire = gun.gunMuzzle;
            if (fire != null)
            {
                Dbg("gunMuzzle='" + fire.name + "' local=" + fire.localPosition + " parent="
                    + (fire.parent != null ? fire.parent.name : "null"));

                // Put the fire origin just ahead of the M16 body's front face.
                MeshFilter body = null;
                foreach (MeshFilter f in clone.GetComponentsInChildren<MeshFilter>(true))
                    if (f.sharedMesh != null && f.sharedMesh.name == "M16A4") { body = f; break; }
                if (body != null)
                {
                    Bounds bodyBounds = body.sharedMesh.bounds;
                    Vector3 bodyPos = body.transform.localPosition;
                    // X comes from the body's local x, y is kept and z goes to the body's front
                    // face. For example, mesh max.z 0.45 with body local z 0.02 puts the muzzle at
                    // z 0.466. This assumes the muzzle and the body share one parent space and the
                    // body has unit scale and no rotation. If no mesh named "M16A4" is found, the
                    // muzzle keeps the template's position.
                    fire.localPosition = new Vector3(bodyPos.x,
                        fire.localPosition.y,
                        bodyBounds.max.z + bodyPos.z - 0.004f);
                    Dbg("gunMuzzle -> " + fire.localPosition + " (mesh max.z=" + bodyBounds.max.z + ")");
                }
            }
            else Dbg("gunMuzzle is null");

            if (gun.bulletPrefab == null) Dbg("bulletPrefab is null");
            if (gun.muzzleFlashPrefab == null) Dbg("muzzleFlashPrefab is null");
            if (gun.soundShoot == null) Dbg("soundShoot is null");
            else
            {
                int n = gun.soundShoot.Sounds != null ? gun.soundShoot.Sounds.Length : 0;
                string name = n > 0 && gun.soundShoot.Sounds[0] != null ? gun.soundShoot.Sounds[0].name : "null";
                Dbg("soundShoot: clips=" + n + " first='" + name
                    + "' vol=" + gun.soundShoot.Volume + " pitch=" + gun.soundShoot.Pitch
                    + " spatial=" + gun.soundShoot.SpatialBlend);
            }
            // warn when the fire audio came back empty
            if (gun.soundShootGlobal != null && gun.soundShootGlobal.Sounds != null)
                Dbg("soundShootGlobal: clips=" + gun.soundShootGlobal.Sounds.Length);
            if (gun.soundShoot != null)
            {
                int clips = gun.soundShoot.Sounds != null ? gun.soundShoot.Sounds.Length : 0;
                AudioClip firstClip = clips > 0 ? gun.soundShoot.Sounds[0] : null;
                if (clips == 0 || firstClip == null)
                {
                    Dbg("WARNING: soundShoot carries no clips - the bundle lost its fire audio");
                    Plugin.Log?.LogWarning("[M16A4] fire audio missing from the bundle - rebuild it with FixAudio.");
                }
            }

            // battery: 10 bars, full life, no automatic drain over time so only
            // shots drain it.
            ItemBattery bat = clone.GetComponent<ItemBattery>();
            if (bat != null)
            {
                bat.batteryBars = 10;
                bat.batteryLife = 100f;
                bat.autoDrain = false;
                Dbg("battery: bars=" + bat.batteryBars + " life=" + bat.batteryLife
                    + " drainRate=" + bat.batteryDrainRate);
            }

            // Weight feel: a heavier, more damped rigidbody.
            Rigidbody rb = clone.GetComponent<Rigidbody>();
            if (rb != null)
            {
                // Mass is raised to at least 12 and never lowered; the same floor rule applies to
                // both damping values.
                float mass = Mathf.Max(rb.mass, Plugin.GunMass);
                rb.mass = mass;
                rb.angularDamping = Mathf.Max(rb.angularDamping, 4f);
                rb.linearDamping = Mathf.Max(rb.linearDamping, 0.1f);

                // keep the grab code's stored mass in step with the new weight
                PhysGrabObject pgo = clone.GetComponent<PhysGrabObject>();
                if (pgo == null) pgo = clone.GetComponentInChildren<PhysGrabObject>(true);
                if (pgo != null)
                {
                    // massOriginal receives the same value as rb.mass.
                    pgo.massOriginal = mass;
                    Dbg("physgrab massOriginal -> " + pgo.massOriginal);
                }
                else Dbg("no PhysGrabObject found - massOriginal was left untouched");
                Dbg("rigidbody mass -> " + rb.mass + " linDamp=" + rb.linearDamping + " angDamp=" + rb.angularDamping);
            }
        }

        // Microwave hammer: vanilla melee item (ItemMelee). Tone down its built-in
        // swing forces, make it heavier and more damped, and pitch its audio down.
        private static void TunePhysics(GameObject clone)
        {
            Rigidbody rb = clone.GetComponent<Rigidbody>();
            if (rb != null)
            {
                Dbg("rigidbody: mass=" + rb.mass + " linDamp=" + rb.linearDamping + " angDamp=" + rb.angularDamping);
                // Counterbalance the length with mass + damping so the item
                // decelerates fast instead of ringing.
                rb.mass = Plugin.PhysicsMass;
                rb.linearDamping = Mathf.Max(rb.linearDamping, 0.4f);
                rb.angularDamping = Mathf.Max(rb.angularDamping, 4f);
                Dbg("rigidbody -> mass=" + rb.mass + " linDamp=" + rb.linearDamping + " angDamp=" + rb.angularDamping);
            }
            else Dbg("no Rigidbody on the template root");

            ItemMelee melee = clone.GetComponent<ItemMelee>();
            if (melee != null)
            {
                Dbg("melee: torque=" + melee.torqueStrength + " scrollSwing=" + melee.scrollSwingForce
                    + " hitFreeze=" + melee.hitFreeze + " forwardTilt=" + melee.forwardTilt
                    + " forceRot=" + melee.usesForceRotation + " turnWeapon=" + melee.turnWeapon);
                // These scale the template's values. A torque of 20 becomes 9, and a swing force
                // of 10 becomes 6. Each build tunes a fresh clone, so the factors apply once.
                melee.torqueStrength *= 0.45f;
                melee.scrollSwingForce *= 0.6f;
                // Hit freeze is raised to at least 0.3 and kept if already longer.
                melee.hitFreeze = Mathf.Max(melee.hitFreeze, 0.3f);
                melee.forwardTilt = 45f;
                Dbg("melee -> torque=" + melee.torqueStrength + " scrollSwing=" + melee.scrollSwingForce + " hitFreeze=" + melee.hitFreeze);
            }
            else Dbg("no ItemMelee on the template root");

            foreach (AudioSource src in clone.GetComponentsInChildren<AudioSource>(true))
            {
                Dbg("audio on '" + src.gameObject.name + "' clip=" + (src.clip != null ? src.clip.name : "null") + " pitch=" + src.pitch);
                // lower pitch for a heavier sound, never below 0.3
                src.pitch *= 0.62f;
                if (src.pitch < 0.3f) src.pitch = 0.3f;
            }

            PhysGrabObjectImpactDetector det = clone.GetComponentInChildren<PhysGrabObjectImpactDetector>(true);
            if (det != null) Dbg("impact detector: " + det.name);
        }
    }
}
