/*
 * Checks what loading the item table registers: a rifle item copied from the shotgun entry with
 * its own name, shop limit and resource path. It has a hidden prefab carrying a seven-part mesh
 * fitted to the shotgun's size, retuned gun, battery and mass settings, and debug log lines, while
 * the shotgun's own prefab stays untouched. It also covers a repeated load and the mesh builder on
 * its own.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace M16A4.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void Load_registers_the_built_and_tuned_rifle_and_leaves_the_shotgun_as_it_was()
        {
            Item rifle = Host.Rifle, shotgun = Host.Stats.itemDictionary["Item Gun Shotgun"];
            Assert.Equal("M16A4", rifle.itemName);
            Assert.Equal(3, rifle.maxAmountInShop);
            // Same instance, not a copy: the rifle shares the shotgun's value object.
            Assert.Same(shotgun.value, rifle.value);
            Assert.Equal("Items/Item M16A4", rifle.prefab.ResourcePath);

            GameObject prefab = rifle.prefab.Prefab;
            Assert.Equal(HideFlags.HideAndDontSave, prefab.hideFlags);
            Assert.Same(rifle, prefab.GetComponent<ItemAttributes>().item);
            Assert.NotNull(prefab.GetComponent<WeaponTag>());
            var visual = prefab.transform.Find("Mesh/Gun");
            Mesh mesh = visual.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal("M16A4", mesh.name);
            Assert.Equal(7, mesh.subMeshCount);
            // One material per submesh, in MaterialNames order with an M16A4_ prefix.
            Assert.Equal(M16Builder.MaterialNames.Select(n => "M16A4_" + n), visual.GetComponent<MeshRenderer>().sharedMaterials.Select(m => m.name));
            // Scaled to the shotgun's longest side, its grip on the shotgun's Force Grab Point.
            Mesh built = M16Builder.BuildMesh();
            // With the built rifle 1.04 long, as the BuildMesh test shows, the scale is 0.8 / 1.04
            // ≈ 0.77.
            float scale = 0.8f / built.bounds.size.z;
            // The grip point is moved to the origin before scaling, and then the whole mesh is
            // shifted by the grab-point offset; only y and z are compared.
            Vector3 centre = (built.bounds.center - M16Builder.GripPoint) * scale + new Vector3(0f, -0.04f, -0.2f);
            Assert.Equal(0.8f, mesh.bounds.size.z, 3);
            Assert.Equal(centre.y, mesh.bounds.center.y, 3);
            Assert.Equal(centre.z, mesh.bounds.center.z, 3);

            var gun = prefab.GetComponent<ItemGun>();
            Assert.True(gun.hasOneShot);
            Assert.Equal(0.45f, gun.shootCooldown);
            Assert.Equal(3.3f, gun.batteryDrain);
            Assert.Equal(35f, gun.gunRange);
            // The muzzle sits 0.004 behind the front of the scaled mesh.
            Assert.Equal(mesh.bounds.max.z - 0.004f, gun.gunMuzzle.localPosition.z, 4);
            var battery = prefab.GetComponent<ItemBattery>();
            Assert.Equal((10, 100f, false), (battery.batteryBars, battery.batteryLife, battery.autoDrain));
            Assert.Equal(12f, prefab.GetComponent<Rigidbody>().mass);
            Assert.Equal(12f, prefab.GetComponent<PhysGrabObject>().massOriginal);

            GameObject original = shotgun.prefab.Prefab;
            Assert.Same(shotgun, original.GetComponent<ItemAttributes>().item);
            Assert.Null(original.GetComponent<WeaponTag>());
            Assert.Equal(8, original.transform.Find("Mesh/Gun").GetComponent<MeshFilter>().sharedMesh.vertexCount);
            Assert.Equal(1f, original.GetComponent<ItemGun>().shootCooldown);

            // The log exists because Host loads the table with DebugLog on.
            string log = File.ReadAllText(Path.Combine(Host.Root, "BepInEx", "M16A4.debug.log"));
            Assert.Contains("template = 'Item Gun Shotgun'", log);
            Assert.Contains("build complete", log);
            Assert.Contains("itemDictionary['Item M16A4'] = M16A4", log);
            Assert.Contains("REPOLib not installed", log);
        }

        [Fact]
        public void A_second_load_puts_the_same_rifle_back_without_building_again()
        {
            Item first = Host.Rifle;
            Host.Stats.LoadItemsFromFolder();
            Assert.Same(first, Host.Rifle);
            Assert.Equal(4, Host.Stats.itemDictionary.Count);
        }

        [Fact]
        public void BuildMesh_gives_seven_submeshes_and_a_rifle_along_Z()
        {
            Mesh mesh = M16Builder.BuildMesh();
            Assert.Equal(7, mesh.subMeshCount);
            // The built rifle is 1.04 long and centred on z = 0, running from -0.52 to 0.52 before
            // any scaling.
            Assert.Equal(1.04f, mesh.bounds.size.z, 2);
            Assert.Equal(0.52f, mesh.bounds.max.z, 2);
            Assert.Equal(-0.52f, mesh.bounds.min.z, 2);
        }

        [Fact]
        public void A_cone_keeps_its_side_faces()
        {
            // 8 side quads of 2 triangles and the 8-triangle base; the tip's cap has no area.
            var cone = new MeshBuilder();
            cone.AddCylinder(0f, 0.01f, 0.02f, 8, 0);
            Assert.Equal(24, cone.TriangleCount);
        }
    }
}
