// Stand-in for the game's own assembly (not to be had here), in the global namespace as the plugin
// uses it: plain bodies that do what their names say, holding only the members that are used.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public struct UID
{
    public string Value;
    public static implicit operator string(UID uid) => uid.Value;
}

public static class EnvironmentConditions
{
    public static double GameTime;
}

public static class PhotonNetwork
{
    /// <summary>
    /// A plain static field that stays false until something sets it, unlike PUN, where this is a
    /// read-only property that is true only when the client is in a room and is not its master
    /// client.
    /// </summary>
    public static bool isNonMasterClientInRoom;
}

// Holds the three Plate templates that the plugin names, and every item registered since.
public class ResourcesPrefabManager
{
    public static ResourcesPrefabManager Instance { get; } = new ResourcesPrefabManager();
    readonly Dictionary<int, Item> prefabs = new Dictionary<int, Item>();

    ResourcesPrefabManager()
    {
        Register(Plate(3100003, "PlateArmor", EquipmentSlot.EquipmentSlotIDs.Chest, 500));
        Register(Plate(3100004, "PlateHelm", EquipmentSlot.EquipmentSlotIDs.Helmet, 250));
        Register(Plate(3100005, "PlateBoots", EquipmentSlot.EquipmentSlotIDs.Foot, 250));
    }

    public Item GetItemPrefab(int id) => prefabs.TryGetValue(id, out Item item) ? item : null;
    public Sprite GetItemIcon(Item item) => item ? GetItemIcon(item.ItemID) : null;
    public Sprite GetItemIcon(int id) => GetItemPrefab(id)?.ItemIcon;
    internal void Register(Item item) => prefabs[item.ItemID] = item;

    // An item with its stats, a world visual and an equipped visual on the Plate armature.
    static Item Plate(int id, string name, EquipmentSlot.EquipmentSlotIDs slot, int value)
    {
        Item item = new GameObject(id + "_" + name).AddComponent<Item>();
        item.gameObject.AddComponent<EquipmentStats>();
        item.ItemID = id;
        item.EquipSlot = slot;
        item.Value = value;
        item.ItemIcon = new Sprite { name = name, texture = new Texture2D(32, 32, TextureFormat.RGBA32, false, false) };
        var material = new Material { name = "Plate" };
        material.SetTexture("_EmissionTex", new Texture2D(4, 4, TextureFormat.RGBA32, false, false));
        item.WorldVisual = new GameObject(id + "_" + name + "_v");
        item.WorldVisual.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
        item.WorldVisual.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };
        item.WorldVisual.AddComponent<ItemVisual>();
        var poses = new Matrix4x4[64];
        poses[18].m13 = -1.6727635f;
        item.EquippedVisual = new GameObject(id + "_" + name + "_e_v");
        SkinnedMeshRenderer skin = item.EquippedVisual.AddComponent<SkinnedMeshRenderer>();
        skin.sharedMesh = new Mesh { name = name + " Skinned", bindposes = poses };
        skin.sharedMaterials = new[] { material };
        item.EquippedVisual.AddComponent<ArmorVisuals>();
        return item;
    }
}

public class ItemManager
{
    public static ItemManager Instance { get; } = new ItemManager();

    public Item GenerateItemNetwork(int id) =>
        Object.Instantiate(ResourcesPrefabManager.Instance.GetItemPrefab(id).gameObject).GetComponent<Item>();
}

public class Item : MonoBehaviour
{
    public int ItemID;
    public bool IsPendingDestroy;
    public double RebuyLimitTime;
    public string PreviousOwnerUID;
    public int Value;
    public Sprite ItemIcon;
    public GameObject WorldVisual, EquippedVisual;
    public EquipmentSlot.EquipmentSlotIDs EquipSlot;
    public ItemContainer ParentContainer => transform.parent?.GetComponent<ItemContainer>();
    public void ChangeParent(Transform parent) => transform.parent = parent;
    public int GetBuyValue(Character character, Merchant merchant, bool checkRebuy) => Value;
}

public class ItemVisual : MonoBehaviour
{
    protected virtual void Awake() { }
    public int GetItemIDFromName() => int.Parse(gameObject.name.Split('_')[0]);
}

public class ArmorVisuals : ItemVisual
{
    public bool HideHair, HideFace;
    public void ApplyToCharacterVisuals(Character character) => transform.parent = character.transform;
    public void SkinnedMeshLateSettings() { }
}

public class VisualSlot : MonoBehaviour
{
    public ItemVisual CurrentVisual;
    public void PositionVisuals() => CurrentVisual.transform.parent = transform;

    public void PositionVisuals(Item item)
    {
        CurrentVisual = Object.Instantiate(item.EquippedVisual).GetComponent<ItemVisual>();
        PositionVisuals();
    }
}

public class ItemContainer : MonoBehaviour { }

public class MerchantPouch : ItemContainer
{
    double m_nextRefreshTime = EnvironmentConditions.GameTime + 24;
    public Merchant Merchant { get; internal set; }
    public List<Item> Items => transform.children.Select(t => t.GetComponent<Item>()).ToList();
    public List<Item> GetItemsFromID(int id) => Items.FindAll(i => i.ItemID == id);

    // When due, the stock is cleared and the next refresh is set a day later.
    public void RefreshInventory(Dropable dropable)
    {
        if (EnvironmentConditions.GameTime < m_nextRefreshTime) return;
        foreach (Item item in Items) item.ChangeParent(null);
        m_nextRefreshTime = EnvironmentConditions.GameTime + 24;
    }
}

public class Dropable : MonoBehaviour { }

public class Merchant : MonoBehaviour
{
    public UID HolderUID;
    public MerchantPouch MerchantPouch;

    public static Merchant Spawn(string scene, string holderUID)
    {
        Merchant merchant = new GameObject("Merchant") { scene = new Scene { name = scene } }.AddComponent<Merchant>();
        merchant.HolderUID = new UID { Value = holderUID };
        merchant.MerchantPouch = new GameObject("Pouch").AddComponent<MerchantPouch>();
        merchant.MerchantPouch.Merchant = merchant;
        return merchant;
    }

    public void OnReceiveConfirmStartShopping(bool confirmed, Character character) { }
}

public class CharacterManager
{
    public static CharacterManager Instance { get; } = new CharacterManager();
    readonly Character host = Character.Spawn("Host");
    public Character GetWorldHostCharacter() => host;
}

public class Character : MonoBehaviour
{
    public UID UID;
    public CharacterInventory Inventory => GetComponent<CharacterInventory>();
    public CharacterStats Stats => GetComponent<CharacterStats>();

    public static Character Spawn(string uid)
    {
        var obj = new GameObject(uid);
        Character character = obj.AddComponent<Character>();
        character.UID = new UID { Value = uid };
        obj.AddComponent<CharacterInventory>();
        obj.AddComponent<CharacterEquipment>();
        obj.AddComponent<CharacterStats>();
        return character;
    }
}

public class CharacterInventory : MonoBehaviour
{
    public CharacterEquipment Equipment => GetComponent<CharacterEquipment>();
}

public class CharacterEquipment : MonoBehaviour
{
    readonly Dictionary<EquipmentSlot.EquipmentSlotIDs, Item> equipped = new Dictionary<EquipmentSlot.EquipmentSlotIDs, Item>();
    internal IEnumerable<Item> Items => equipped.Values;
    public void EquipItem(Item item) => equipped[item.EquipSlot] = item;
    public Item GetEquippedItem(EquipmentSlot.EquipmentSlotIDs slot) => equipped.TryGetValue(slot, out Item item) ? item : null;
}

public static class EquipmentSlot
{
    public enum EquipmentSlotIDs { Helmet, Chest, Foot }
}

public class EquipmentStats : MonoBehaviour
{
    float m_corruptionProtection = 5f, m_pouchCapacityBonus = 0f;
    public float CorruptionProtection => m_corruptionProtection;
    public float PouchCapacityBonus => m_pouchCapacityBonus;
}

public class CharacterStats : MonoBehaviour
{
    Character m_character;
    float m_totalCorruptionResistance;
    public float TotalCorruptionResistance => m_totalCorruptionResistance;
    void Awake() => m_character = GetComponent<Character>();

    public void UpdateHazardStats() => m_totalCorruptionResistance =
        m_character.Inventory.Equipment.Items.Sum(i => i.GetComponent<EquipmentStats>().CorruptionProtection);
}
