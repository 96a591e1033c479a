/*
 * Stand-in for the game's item classes, written from how the plug-in and its host use them: the
 * item definition and its prefab reference, and the components that the game's item prefabs carry.
 * A gun fires by counting rounds and flashes and draining its battery; nothing is simulated.
 */
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public static class SemiFunc
{
    public enum itemType { gun, melee }
    public enum emojiIcon { gunPistol, melee }
    public enum itemVolume { small }
    public enum itemSecretShopType { none }

    public static bool IsMultiplayer() => PhotonNetwork.InRoom;
}

public class Value : ScriptableObject
{
    public float valueMin;
    public float valueMax;
}

public class Item : ScriptableObject
{
    public enum Status { Enabled, Disabled }

    public Status status;
    public bool disabled;
    public string itemName;
    public string itemNameLocalized;
    public string description;
    public SemiFunc.itemType itemType;
    public SemiFunc.emojiIcon emojiIcon;
    public SemiFunc.itemVolume itemVolume;
    public SemiFunc.itemSecretShopType itemSecretShopType;
    public Object colorPreset;
    public PrefabRef prefab;
    public Value value;
    public int maxAmount = 1;
    public int maxAmountInShop = 1;
    public int minPlayerCount = 1;
    public bool maxPurchase;
    public int maxPurchaseAmount = 1;
    public Quaternion spawnRotationOffset = Quaternion.identity;
    public bool physicalItem = true;
}

/// <summary>A prefab by its Resources path; a prefab set directly wins over the path.</summary>
public class PrefabRef
{
    GameObject _prefab;

    public string ResourcePath { get; private set; }
    public GameObject Prefab => _prefab != null ? _prefab : Resources.Load<GameObject>(ResourcePath);

    public void SetPrefab(GameObject prefab, string resourcePath)
    {
        _prefab = prefab;
        ResourcePath = resourcePath;
    }

    public bool IsValid() => !string.IsNullOrEmpty(ResourcePath) && Prefab != null;
}

public class ItemAttributes : MonoBehaviour
{
    public Item item;
}

public class ItemBattery : MonoBehaviour
{
    public int batteryBars = 6;
    public float batteryLife = 100f;
    public bool autoDrain = true;
    public float batteryDrainRate = 1f;
}

public class PhysGrabObject : MonoBehaviour
{
    public float massOriginal = 1f;
    public bool grabbed;
}

public class PhysGrabObjectImpactDetector : MonoBehaviour
{
    /// <summary>Game time until which impacts make no sound.</summary>
    public float impactAudioDisabledUntil;

    public void OverrideImpactAudioDisable(float time) => impactAudioDisabledUntil = Time.time + time;
}

public class Sound
{
    public AudioClip[] Sounds = new AudioClip[0];
    public float Volume = 1f;
    public float Pitch = 1f;
    public float SpatialBlend = 1f;
}

public class ItemMelee : MonoBehaviour
{
    public float torqueStrength = 20f;
    public float scrollSwingForce = 10f;
    public float hitFreeze = 0.1f;
    public float forwardTilt;
    public bool usesForceRotation;
    public bool turnWeapon;
}

public class ItemGun : MonoBehaviour
{
    public bool hasOneShot;
    public bool hasBuildUp;
    public float shootCooldown = 1f;
    public float shootTime = 0.1f;
    public int numberOfBullets = 6;
    public float grabVerticalOffset;
    public float batteryDrain = 10f;
    public bool batteryDrainFullBar = true;
    public float gunRange = 20f;
    public float gunRecoilForce = 6f;
    public float cameraShakeMultiplier = 1f;
    public float cameraImpactMultiplier = 1f;
    public float gunRandomSpread = 10f;
    public float distanceKeep = 0.6f;
    public Transform gunMuzzle;
    public GameObject bulletPrefab;
    public GameObject muzzleFlashPrefab;
    public Sound soundShoot;
    public Sound soundShootGlobal;

    /// <summary>What the host reads: rounds this gun fired and muzzle flashes it showed.</summary>
    public int roundsFired;
    public int flashesShown;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { }

    void Update() => UpdateMaster();

    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateMaster() { }

    /// <summary>The trigger: fires a round, or nothing with an empty battery.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Shoot()
    {
        var battery = GetComponent<ItemBattery>();
        if (battery != null && battery.batteryLife <= 0f) return false;
        ShootRPC();
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShootRPC()
    {
        roundsFired++;
        MuzzleFlash();
        var battery = GetComponent<ItemBattery>();
        if (battery != null) battery.batteryLife = Mathf.Max(0f, battery.batteryLife - batteryDrain);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void MuzzleFlash() => flashesShown++;
}
