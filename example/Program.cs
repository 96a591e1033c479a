// The start: plays the host's part and no more. It sets BepInEx's folders under the game folder,
// creates the plug-in as the chainloader does, builds the settings panel's labels as a
// configuration manager would, then reads the game's and the player's commands from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

// The game folder is the only argument; without it the usage line goes to standard error and the
// run ends with 2, unlike the 0 returned once standard input ends.
if (args.Length < 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <game folder>   (commands on standard input)");
    return 2;
}
// This must come before the plug-in is created, because BaseUnityPlugin's constructor builds its
// .cfg path from Paths.ConfigPath. For a game folder G the plug-ins go under G/BepInEx/plugins and
// the settings under G/BepInEx/config.
Paths.SetPaths(Path.Combine(Path.GetFullPath(args[0]), "BepInEx"));
// Creating the plugins folder up front keeps the bundle search in "load" from failing on a fresh
// game folder, since Directory.GetFiles throws when the folder is missing.
Directory.CreateDirectory(Paths.PluginPath);

// The three managers share one GameObject. ShopManager.GetAllItemsFromStatsManager reads
// StatsManager.instance, which Awake sets when the component is added.
var game = new GameObject("Game");
var stats = game.AddComponent<StatsManager>();
var shop = game.AddComponent<ShopManager>();
var pun = game.AddComponent<PunManager>();
var plugin = new GameObject("BepInEx_Manager").AddComponent<M16A4.Plugin>();

// The settings panel: a label for each section name, key name and Language value name.
var labels = new List<KeyValuePair<string, Text>>();
var names = new List<string>();
// Config enumerates entries in the order they were bound. Each name is kept once, in first-seen
// order, so a section shared by several keys gets a single label.
foreach (var kv in plugin.Config)
{
    foreach (var n in new[] { kv.Key.Section, kv.Key.Key })
        if (!names.Contains(n)) names.Add(n);
    // Enum.GetNames needs an enum type, so a key named "Language" must be bound with an enum
    // setting type or this throws.
    if (kv.Key.Key == "Language") names.AddRange(Enum.GetNames(kv.Value.SettingType));
}
foreach (var n in names)
{
    var label = new GameObject("Label " + n).AddComponent<Text>();
    label.text = n;
    // Each label is paired with the name it was made from, so "show" can print both the name and
    // the label's current text side by side.
    labels.Add(new KeyValuePair<string, Text>(n, label));
}

const string Key = "Item M16A4";
ItemGun rifle = null;
// Prints up to three decimals in the invariant culture. For example, 1f prints "1", 0.15f prints
// "0.15" and 0.12345f prints "0.123".
string F(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);
string Entry(ConfigEntryBase e) => e.Definition.Section + "/" + e.Definition.Key + " = " + e.GetSerializedValue() + ": " + e.Description.Description;

string line;
while ((line = Console.ReadLine()) != null)
{
    // Blank lines and repeated spaces are skipped, so "wait   2" reads the same as "wait 2".
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    switch (words[0])
    {
        case "load":
            // LoadItemsFromFolder clears the table first, so the rifle disappears from it on every
            // load until RegisterBundle below adds it back.
            stats.LoadItemsFromFolder();
            // Only the file name is checked, case-insensitively and in any subfolder. For example,
            // plugins/x/m16a4.repobundle matches, and the file's contents are never read.
            if (Directory.GetFiles(Paths.PluginPath, "*.repobundle", SearchOption.AllDirectories)
                    .Any(f => Path.GetFileName(f).IndexOf("M16A4", StringComparison.OrdinalIgnoreCase) >= 0))
                RegisterBundle();
            Console.WriteLine("table: " + string.Join(", ", stats.itemDictionary.Keys));
            if (stats.itemDictionary.TryGetValue(Key, out var item))
            {
                // "Mesh/Gun" is the child path that StatsManager builds for gun prefabs. The rifle
                // keeps this path because it is a copy of the shotgun.
                var visual = item.prefab.Prefab.transform.Find("Mesh/Gun");
                var mesh = visual.GetComponent<MeshFilter>().sharedMesh;
                var materials = visual.GetComponent<MeshRenderer>().sharedMaterials;
                Console.WriteLine(Key + ": " + item.itemName + ", " + mesh.vertexCount + " vertices, " + mesh.subMeshCount
                    + " submeshes, materials " + string.Join(", ", materials.Select(m => m.name)));
            }
            break;
        case "shop":
            shop.GetAllItemsFromStatsManager();
            Console.WriteLine("shop: " + string.Join(", ", shop.potentialItems.Select(i => i.name)));
            break;
        case "spawn":
            GameObject spawned = stats.itemDictionary.TryGetValue(Key, out var toSpawn)
                ? pun.ItemSpawnApply(new ItemSpawn { prefab = toSpawn.prefab }) : null;
            Engine.Frame();
            if (spawned == null)
            {
                Console.WriteLine("nothing spawned");
                break;
            }
            // rifle always holds the most recent copy, and both "shoot" and "wait" act on that
            // copy only. Before any spawn, "shoot" does nothing and "wait" reports zeros.
            rifle = spawned.GetComponent<ItemGun>();
            Console.WriteLine("spawned " + spawned.name + ": shootCooldown " + F(rifle.shootCooldown) + ", shader "
                + spawned.GetComponentInChildren<MeshRenderer>(true).sharedMaterial.shader.name);
            break;
        case "shoot":
            rifle?.Shoot();
            break;
        case "wait":
            // The duration is required and parsed in the invariant culture, for example "wait
            // 1.5".
            Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
            int copies = Object.FindObjectsByType<ItemAttributes>(FindObjectsSortMode.None).Count(a => a.item != null && a.item.name == Key);
            var battery = rifle?.GetComponent<ItemBattery>();
            Console.WriteLine("rounds " + (rifle?.roundsFired ?? 0) + ", flashes " + (rifle?.flashesShown ?? 0)
                + ", battery " + F(battery?.batteryLife ?? 0f) + ", grab offset " + F(rifle?.grabVerticalOffset ?? 0f) + ", copies " + copies);
            break;
        case "join":
            // A room is created only on the first join, so each later join adds another remote
            // player to that same room.
            if (!PhotonNetwork.InRoom) PhotonNetwork.CreateRoom("M16A4 room");
            var properties = new Hashtable();
            // "join name mod" gives the player an "M16A4" property holding the plug-in's version.
            // Without "mod" the properties are empty.
            if (words.Length > 2 && words[2] == "mod") properties["M16A4"] = M16A4.Plugin.Version;
            PhotonNetwork.JoinRemotePlayer(words[1], properties);
            break;
        case "set":
            // The section and key are single words. An unknown pair throws KeyNotFoundException
            // from the ConfigFile indexer.
            var entry = plugin.Config[words[1], words[2]];
            // Text that does not parse for the setting type is ignored, so the line printed next
            // shows the unchanged value.
            entry.SetSerializedValue(string.Join(" ", words.Skip(3)));
            Console.WriteLine(Entry(entry));
            break;
        case "show":
            foreach (var l in labels) Console.WriteLine("label " + l.Key + " -> " + l.Value.text);
            foreach (var kv in plugin.Config) Console.WriteLine(Entry(kv.Value));
            break;
        default:
            Console.WriteLine("unknown command: " + words[0]);
            break;
    }
}
return 0;

// Plays REPOLib's part for an M16A4 bundle: its rifle, built outside the game from a copy of the
// shotgun with the bundle's own shader, registered as an asset under "Item M16A4".
void RegisterBundle()
{
    // Looking in Resources first lets a later "load" reuse the rifle built earlier rather than
    // copying the shotgun again; only the last line then runs.
    var prefab = Resources.Load<GameObject>("Items/" + Key);
    if (prefab == null)
    {
        // The shotgun must already be in the table; "load" guarantees this by calling
        // LoadItemsFromFolder before this.
        var shotgun = stats.itemDictionary["Item Gun Shotgun"];
        prefab = Object.Instantiate(shotgun.prefab.Prefab);
        prefab.name = Key;
        var standard = Shader.Find("Standard") ?? Shader.Create("Standard", "_Color", "_MainTex", "_Metallic", "_Glossiness");
        var material = new Material(standard) { name = "M16A4_Body" };
        material.SetColor("_Color", new Color(0.2f, 0.21f, 0.22f));
        material.SetFloat("_Metallic", 0.6f);
        // Every renderer, including inactive ones, gets the single new material, replacing the
        // "Fresnel Opaque" material copied from the shotgun.
        foreach (var r in prefab.GetComponentsInChildren<MeshRenderer>(true)) r.sharedMaterials = new[] { material };
        var rifleItem = ScriptableObject.CreateInstance<Item>();
        rifleItem.name = Key;
        rifleItem.itemName = "M16A4";
        rifleItem.itemType = SemiFunc.itemType.gun;
        // The rifle shares the shotgun's Value asset rather than a copy.
        rifleItem.value = shotgun.value;
        rifleItem.prefab = new PrefabRef();
        rifleItem.prefab.SetPrefab(prefab, "Items/" + Key);
        // Instantiate leaves the copy pointing at the shotgun's Item. Without this line the table
        // would map "Item M16A4" to the shotgun.
        prefab.GetComponent<ItemAttributes>().item = rifleItem;
        Resources.Add("Items/" + Key, prefab);
    }
    // The entry is read from the prefab's ItemAttributes, so both the new path and the reuse path
    // store the same Item.
    stats.itemDictionary[Key] = prefab.GetComponent<ItemAttributes>().item;
}
