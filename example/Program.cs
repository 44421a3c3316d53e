// The start: plays the host's part once, BepInEx loading the plugin, SideLoader making the items and
// the game calling what the plugin patches, and prints what comes back. The config folder is the
// first argument, else a new temporary folder.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using SideLoader;
using UnityEngine;

// Adds the plugin, has SideLoader build the set from the XML definitions beside the plugin's
// assembly, then prints icons, stats, corruption resistance as pieces are put on, equipped and
// world visuals, the alchemist's stock across a day, prices, and an icon after unloading. The
// config folder has to be set before the plugin is added, because its base constructor builds the
// config path from it. One host, one alchemist and the static game clock run through all the
// steps, so each step sees what the earlier ones left.
Paths.ConfigPath = args.Length > 0 ? args[0] : Directory.CreateTempSubdirectory("punishedset").FullName;
string config = Path.Combine(Paths.ConfigPath, "ralnelin.punishedset.cfg");
PunishedSet plugin = new GameObject("BepInEx").AddComponent<PunishedSet>();
ItemLoader.Load(Path.GetDirectoryName(typeof(PunishedSet).Assembly.Location));
ResourcesPrefabManager prefabs = ResourcesPrefabManager.Instance;
// The set's four IDs; 3100003 to 3100005 used beside them are the Plate chest, helm and boots
// templates.
int[] ids = { -849770, -849771, -849772, -849773 };

foreach (int id in ids.Append(3100003))
    Console.WriteLine($"Icon of {id}: {Describe(prefabs.GetItemIcon(id))}, of its item: {Describe(prefabs.GetItemIcon(prefabs.GetItemPrefab(id)))}");
foreach (int id in ids.Concat(new[] { 3100003, 3100004, 3100005 }))
{
    EquipmentStats stats = prefabs.GetItemPrefab(id).GetComponent<EquipmentStats>();
    Console.WriteLine($"Stats of {id}: corruption protection {stats.CorruptionProtection}, pouch capacity bonus {stats.PouchCapacityBonus}");
}

// Nothing is taken off: equipment is kept per slot, so a new piece replaces only one already worn
// in its own slot.
Character host = CharacterManager.Instance.GetWorldHostCharacter();
foreach (int id in new[] { 3100003, -849773, -849772 })
{
    host.Inventory.Equipment.EquipItem(ItemManager.Instance.GenerateItemNetwork(id));
    // The total is only recomputed here, so this call has to follow each equip.
    host.Stats.UpdateHazardStats();
    Console.WriteLine($"Wearing {id} too: corruption resistance {host.Stats.TotalCorruptionResistance}");
}

VisualSlot slot = new GameObject("VisualSlot").AddComponent<VisualSlot>();
foreach (int id in new[] { -849770, -849771, 3100003 })
{
    slot.PositionVisuals(ItemManager.Instance.GenerateItemNetwork(id));
    var visual = (ArmorVisuals)slot.CurrentVisual;
    SkinnedMeshRenderer skin = visual.gameObject.GetComponent<SkinnedMeshRenderer>();
    GameObject world = prefabs.GetItemPrefab(id).WorldVisual;
    Console.WriteLine($"Visual of {id}: {visual.gameObject.name}, hides hair {visual.HideHair}, hides face {visual.HideFace}");
    Console.WriteLine($"  equipped: {Dressing(skin.sharedMesh, skin.sharedMaterials)}");
    Console.WriteLine($"  world {world.name}: {Dressing(world.GetComponent<MeshFilter>().sharedMesh, world.GetComponent<MeshRenderer>().sharedMaterials)}");
}

Merchant alchemist = Merchant.Spawn("CierzoNewTerrain", "OjRsqb0O4E2ACtSIFLgTPg");
alchemist.OnReceiveConfirmStartShopping(true, host);
Console.WriteLine("The alchemist's stock after the visit: " + Stock());
// First throws if the file has no SeededWorlds line.
Console.WriteLine(config + ": " + File.ReadLines(config).First(l => l.StartsWith("SeededWorlds")));
// The pouch's refresh falls due 24 hours after the pouch was made, so this lets the refresh below
// take effect.
EnvironmentConditions.GameTime += 24;
alchemist.MerchantPouch.RefreshInventory(null);
Console.WriteLine("The alchemist's stock after a refresh: " + Stock());
Item armour = ItemManager.Instance.GenerateItemNetwork(-849770);
Console.WriteLine("-849770 at another merchant: " + armour.GetBuyValue(host, Merchant.Spawn("Berg", "OtherHolder"), true));
// Makes it the host's own item within its rebuy window, so the price below is a buy-back.
armour.PreviousOwnerUID = host.UID;
armour.RebuyLimitTime = EnvironmentConditions.GameTime + 1;
Console.WriteLine("-849770 bought back from the alchemist: " + armour.GetBuyValue(host, alchemist, false));

UnityEngine.Object.Destroy(plugin);
Console.WriteLine($"After unloading, icon of -849770: {Describe(prefabs.GetItemIcon(-849770))}");

string Stock() => string.Join(", ", alchemist.MerchantPouch.Items.Select(i => i.ItemID + " for " + i.GetBuyValue(host, alchemist, true)));

static string Describe(Sprite icon) => $"{icon.name} {icon.texture.width}x{icon.texture.height}";

static string Dressing(Mesh mesh, Material[] materials) => mesh.name + " with " + string.Join(", ", materials.Select(m =>
    m.name + " (" + string.Join(" ", new[] { "_MainTex", "_GenTex", "_NormTex" }.Select(t => m.GetTexture(t)?.name)) + ")"));
