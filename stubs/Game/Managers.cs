/*
 * Stand-in for the game's managers, written from how the plug-in and its host use them: the item
 * table that StatsManager loads (the game's own items as blank placeholders, each prefab an asset
 * under Resources "Items/<name>"), the shop's pools, the item spawn, and the locale the game runs in.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;

    public Dictionary<string, Item> itemDictionary = new Dictionary<string, Item>();

    void Awake() => instance = this;

    /// <summary>Fills the item table with the game's own items: a handgun, a shotgun, a sword.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadItemsFromFolder()
    {
        itemDictionary.Clear();
        Add("Item Gun Handgun", "Handgun", SemiFunc.itemType.gun, new Vector3(0.05f, 0.12f, 0.3f));
        Add("Item Gun Shotgun", "Shotgun", SemiFunc.itemType.gun, new Vector3(0.08f, 0.12f, 0.8f));
        Add("Item Melee Sword", "Sword", SemiFunc.itemType.melee, new Vector3(0.04f, 0.9f, 0.12f));
    }

    void Add(string key, string itemName, SemiFunc.itemType type, Vector3 size)
    {
        string path = "Items/" + key;
        GameObject prefab = Resources.Load<GameObject>(path);
        Item item = prefab != null ? prefab.GetComponent<ItemAttributes>().item : null;
        if (item == null)
        {
            item = ScriptableObject.CreateInstance<Item>();
            item.name = key;
            item.itemName = itemName;
            item.itemType = type;
            item.value = ScriptableObject.CreateInstance<Value>();
            item.value.valueMin = 20f;
            item.value.valueMax = 60f;
            item.prefab = new PrefabRef();
            prefab = BuildPrefab(key, item, size);
            item.prefab.SetPrefab(prefab, path);
            // Unity's Resources has no Add; it loads only assets built into the game. This stub
            // registers the freshly built prefab under its path, so that later Resources.Load
            // calls with the same path find it.
            Resources.Add(path, prefab);
        }
        itemDictionary[key] = item;
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        go.transform.localPosition = localPosition;
        return go;
    }

    static GameObject BuildPrefab(string key, Item item, Vector3 size)
    {
        var root = new GameObject(key);
        root.AddComponent<ItemAttributes>().item = item;
        root.AddComponent<Rigidbody>().mass = 2f;
        root.AddComponent<PhysGrabObject>().massOriginal = 2f;
        root.AddComponent<PhotonView>();

        // Unity has no Shader.Create. There, Shader.Find for an unknown name just gives null. Here
        // a missing "Fresnel Opaque" shader is made on the spot from the listed property names, so
        // the SetColor and SetFloat calls below have properties to write.
        var shader = Shader.Find("Fresnel Opaque") ?? Shader.Create("Fresnel Opaque", "_BaseColor", "_BaseTexture",
            "_FresnelColor", "_FresnelScale", "_Metallic", "_MetallicTexture", "_Smoothness", "_NormalTexture", "_EmissionColor");
        var material = new Material(shader) { name = item.itemName };
        material.SetColor("_BaseColor", new Color(0.4f, 0.35f, 0.3f));
        material.SetColor("_FresnelColor", new Color(0.2f, 0.2f, 0.2f));
        material.SetFloat("_FresnelScale", 0.3f);
        material.SetFloat("_Metallic", 0.4f);
        material.SetFloat("_Smoothness", 0.5f);

        var visual = Child(Child(root, "Mesh", Vector3.zero), item.itemType == SemiFunc.itemType.gun ? "Gun" : "Blade", Vector3.zero);
        visual.AddComponent<MeshFilter>().sharedMesh = Box(item.itemName, size);
        visual.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };
        Child(root, "Force Grab Point", new Vector3(0f, -0.04f, -size.z * 0.25f));
        Child(root, "Impact Detector", Vector3.zero).AddComponent<PhysGrabObjectImpactDetector>();

        if (item.itemType == SemiFunc.itemType.melee)
        {
            root.AddComponent<ItemMelee>();
            return root;
        }
        var gun = root.AddComponent<ItemGun>();
        gun.gunMuzzle = Child(root, "Muzzle", new Vector3(0f, 0.02f, size.z * 0.5f)).transform;
        gun.muzzleFlashPrefab = Effect("Muzzle Flash");
        gun.bulletPrefab = Effect("Bullet");
        gun.soundShoot = new Sound { Sounds = new[] { new AudioClip { name = item.itemName + " Shot" } } };
        root.AddComponent<ItemBattery>();
        return root;
    }

    static GameObject Effect(string name)
    {
        var go = Resources.Load<GameObject>("Effects/" + name);
        if (go != null) return go;
        go = new GameObject(name);
        Resources.Add("Effects/" + name, go);
        return go;
    }

    /// <summary>A box of the given size centred on the origin, one submesh.</summary>
    static Mesh Box(string name, Vector3 size)
    {
        var h = size * 0.5f;
        var v = new List<Vector3>();
        for (int i = 0; i < 8; i++)
            v.Add(new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
        var mesh = new Mesh { name = name };
        mesh.SetVertices(v);
        mesh.SetTriangles(new List<int> { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 }, 0);
        mesh.RecalculateBounds();
        return mesh;
    }
}

public class ShopManager : MonoBehaviour
{
    public static ShopManager instance;

    public List<Item> potentialItems = new List<Item>();
    public List<Item> potentialItemConsumables = new List<Item>();
    public List<Item> potentialItemUpgrades = new List<Item>();
    public List<Item> potentialItemHealthPacks = new List<Item>();
    public Dictionary<SemiFunc.itemSecretShopType, List<Item>> potentialSecretItems = new Dictionary<SemiFunc.itemSecretShopType, List<Item>>();

    void Awake() => instance = this;

    /// <summary>Rolls the pools from the item table: every enabled item is on offer.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetAllItemsFromStatsManager()
    {
        potentialItems.Clear();
        potentialItemConsumables.Clear();
        potentialItemUpgrades.Clear();
        potentialItemHealthPacks.Clear();
        potentialSecretItems.Clear();
        foreach (var item in StatsManager.instance.itemDictionary.Values)
            if (!item.disabled && item.maxAmountInShop > 0) potentialItems.Add(item);
    }
}

/// <summary>What the game hands its spawn: the item's prefab.</summary>
public class ItemSpawn
{
    public PrefabRef prefab;
}

public class PunManager : MonoBehaviour
{
    public static PunManager instance;

    void Awake() => instance = this;

    /// <summary>Spawns the prefab as a scene object that this client owns.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject ItemSpawnApply(ItemSpawn spawn)
    {
        GameObject go = Object.Instantiate(spawn.prefab.Prefab);
        go.SetActive(true);
        var view = go.GetComponent<PhotonView>();
        // In PUN, IsMine has no public setter; ownership comes from the network. Here the spawn
        // simply marks the new object's view as owned by this client.
        if (view != null) view.IsMine = true;
        return go;
    }
}

/// <summary>The game's locale: instance, ActiveLocale, LocaleReference, Identifier, Code.</summary>
public class LocalizationManager
{
    public class LocaleIdentifier { public string Code { get; set; } = "en"; }
    public class LocaleRef { public LocaleIdentifier Identifier { get; } = new LocaleIdentifier(); }
    public class Locale { public LocaleRef LocaleReference { get; } = new LocaleRef(); }

    public static LocalizationManager instance { get; } = new LocalizationManager();
    public Locale ActiveLocale { get; } = new Locale();
}
