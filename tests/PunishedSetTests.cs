/*
 * Checks the plugin on the stubbed host: the static constructor sets a fresh config folder, adds
 * the plugin and loads the SideLoader items once, keeping what they log, and the tests assert on
 * icons, stats, corruption resistance, visuals, the Cierzo alchemist's stock, prices and
 * unloading. Helpers capture the console, equip a new character and visit a merchant. State
 * carries from test to test, so the static client flag, the private mesh cache and the plugin are
 * put back, and the two stocking tests use different holder UIDs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using SideLoader;
using UnityEngine;
using Xunit;

// The plugin's patches and caches are process-wide: every test shares the one loaded plugin, and the
// tests of this one class run one at a time.
public class PunishedSetTests
{
    /// <summary>
    /// A new folder per run, so no SeededWorlds keys saved by an earlier run can make the alchemist
    /// skip the set.
    /// </summary>
    static readonly string Folder = Directory.CreateTempSubdirectory("punishedset").FullName;
    static readonly string Config = Path.Combine(Folder, "ralnelin.punishedset.cfg");
    static readonly string LoadLog;
    static PunishedSet plugin;
    static readonly ResourcesPrefabManager Prefabs = ResourcesPrefabManager.Instance;
    static readonly Character Host = CharacterManager.Instance.GetWorldHostCharacter();
    static readonly int[] Ids = { -849770, -849771, -849772, -849773 };
    static readonly string[] Names = { "PunishedArmor", "PunishedHelm", "PunishedBoots", "PunishedHelm2" };

    static PunishedSetTests()
    {
        // Set before the plugin is added: its base constructor combines this path with the config
        // file name, and Path.Combine throws on null.
        Paths.ConfigPath = Folder;
        LoadLog = Capture(() =>
        {
            plugin = new GameObject("BepInEx").AddComponent<PunishedSet>();
            ItemLoader.Load(Path.GetDirectoryName(typeof(PunishedSet).Assembly.Location));
        });
    }

    /// <summary>
    /// Swaps Console.Out for a buffer, since the stub logger writes there, and restores it in
    /// finally so a throwing action does not swallow later output.
    /// </summary>
    static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    /// <summary>
    /// A new character each call keeps the host's and other tests' gear out of the sum; three Plate
    /// pieces at 5 each give 15.
    /// </summary>
    static float Resistance(params int[] worn)
    {
        Character wearer = Character.Spawn("Wearer");
        foreach (int id in worn) wearer.Inventory.Equipment.EquipItem(ItemManager.Instance.GenerateItemNetwork(id));
        wearer.Stats.UpdateHazardStats();
        return wearer.Stats.TotalCorruptionResistance;
    }

    static Merchant Visit(string scene, string holder)
    {
        Merchant merchant = Merchant.Spawn(scene, holder);
        merchant.OnReceiveConfirmStartShopping(true, Host);
        return merchant;
    }

    static int[] Stock(Merchant merchant) => merchant.MerchantPouch.Items.Select(i => i.ItemID).ToArray();

    [Fact]
    public void LoadingBindsTheConfigAndIsReady()
    {
        Assert.Contains("[Info:Punished Set] Punished Set ready for SideLoader items -849770 through -849773", LoadLog);
        Assert.Contains("[Stock]\n## Worlds that received the Cierzo alchemist's initial Punished Set items.\nSeededWorlds = ",
            File.ReadAllText(Config));
    }

    [Fact]
    public void TheItemsShowTheirOwnIcons()
    {
        // -849770 - i walks the IDs in the order of Ids and Names; the Plate templates' icons are
        // 32x32, so 64x64 shows the icon is the item's own.
        for (int i = 0; i < 4; i++)
        {
            Sprite icon = Prefabs.GetItemIcon(-849770 - i);
            Assert.Equal((Names[i], 64, 64), (icon.name, icon.texture.width, icon.texture.height));
            Assert.Same(icon, Prefabs.GetItemIcon(ItemManager.Instance.GenerateItemNetwork(-849770 - i)));
        }
    }

    [Fact]
    public void OtherItemsAndANullItemGetTheGamesAnswer()
    {
        Item plate = Prefabs.GetItemPrefab(3100004);
        Assert.Same(plate.ItemIcon, Prefabs.GetItemIcon(3100004));
        Assert.Same(plate.ItemIcon, Prefabs.GetItemIcon(plate));
        // -849774 is one past the set and was never registered.
        Assert.Null(Prefabs.GetItemIcon(-849774));
        Assert.Null(Prefabs.GetItemIcon((Item)null));
    }

    [Fact]
    public void EachItemGetsItsOwnStats()
    {
        for (int i = 0; i < 4; i++)
        {
            EquipmentStats stats = Prefabs.GetItemPrefab(-849770 - i).GetComponent<EquipmentStats>();
            // Worked: the armour (i = 0) expects 50 protection and 10 pouch bonus, every other
            // piece 25 and 0.
            Assert.Equal((i == 0 ? 50f : 25f, i == 0 ? 10f : 0f), (stats.CorruptionProtection, stats.PouchCapacityBonus));
        }
        // The templates keep the stub default of 5, so the set's values did not land on their
        // shared components.
        foreach (int id in new[] { 3100003, 3100004, 3100005 })
            Assert.Equal(5f, Prefabs.GetItemPrefab(id).GetComponent<EquipmentStats>().CorruptionProtection);
        Assert.Contains("[Info:Punished Set] PunishedHelm2 Plate template 3100004 bonuses applied", LoadLog);
    }

    [Fact]
    public void NoStatsAreWrittenIntoATemplatesOwnComponent()
    {
        Item template = Prefabs.GetItemPrefab(3100004);
        // Applies a set definition straight to the template; the ID is put back before any assert
        // so a failure cannot leave the shared template misnumbered.
        string log = Capture(() => new SL_Armor { New_ItemID = -849773 }.ApplyToItem(template));
        template.ItemID = 3100004;
        Assert.Contains("[Error:Punished Set] No separate stats for PunishedHelm2", log);
        Assert.Equal(5f, template.GetComponent<EquipmentStats>().CorruptionProtection);
    }

    [Fact]
    public void WearingAPieceLimitsCorruptionResistance()
    {
        // Each piece alone carries 25 or 50 protection (see the stats test), yet the total
        // expected is 1.
        foreach (int id in new[] { -849770, -849771, -849772, -849773 })
            Assert.Equal(1f, Resistance(3100005, id));
    }

    [Fact]
    public void WithoutAPieceTheTotalIsLeftAlone()
    {
        Assert.Equal(15f, Resistance(3100003, 3100004, 3100005));
    }

    [Fact]
    public void TheItemsLookLikeThemselves()
    {
        VisualSlot slot = new GameObject("Slot").AddComponent<VisualSlot>();
        slot.PositionVisuals(ItemManager.Instance.GenerateItemNetwork(-849771));
        var helm = (ArmorVisuals)slot.CurrentVisual;
        SkinnedMeshRenderer skin = helm.gameObject.GetComponent<SkinnedMeshRenderer>();
        Assert.Equal(("-849771_PunishedHelm_e_v", true, true), (helm.gameObject.name, helm.HideHair, helm.HideFace));
        Assert.Equal("PunishedHelm Equipped", skin.sharedMesh.name);
        Assert.Equal(new[] { "Punished Metal", "Punished WeatheredPlate" }, skin.sharedMaterials.Select(m => m.name));
        Assert.Equal(new[] { "Punished WeatheredPlateAlbedo", "Punished WeatheredPlateSurface", "Punished WeatheredPlateNormal" },
            new[] { "_MainTex", "_GenTex", "_NormTex" }.Select(t => skin.sharedMaterials[1].GetTexture(t).name));
        GameObject world = Prefabs.GetItemPrefab(-849771).WorldVisual;
        Assert.Equal(("-849771_PunishedHelm_v", "PunishedHelm World"), (world.name, world.GetComponent<MeshFilter>().sharedMesh.name));

        // A visual not yet dressed is dressed when the slot positions it; the template's own stays as it was.
        GameObject plain = UnityEngine.Object.Instantiate(Prefabs.GetItemPrefab(3100004).EquippedVisual);
        // GetItemIDFromName reads the part before the first underscore, here -849773.
        plain.name = "-849773_Plain_e_v";
        slot.CurrentVisual = plain.GetComponent<ItemVisual>();
        slot.PositionVisuals();
        Assert.Equal("PunishedHelm2 Equipped", plain.GetComponent<SkinnedMeshRenderer>().sharedMesh.name);
        // The copy's renderer is a separate component, so changing its mesh leaves the template's
        // as it was.
        Assert.Equal("PlateHelm Skinned", Prefabs.GetItemPrefab(3100004).EquippedVisual.GetComponent<SkinnedMeshRenderer>().sharedMesh.name);
    }

    [Fact]
    public void OnlyThePlateArmatureGetsTheEquippedMesh()
    {
        // The private static cache is shared by every test, so slot 2 is emptied only inside try
        // and put back in finally.
        var meshes = (Mesh[])typeof(PunishedSet).GetField("meshes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Mesh built = meshes[2];
        meshes[2] = null;
        try
        {
            var visual = new GameObject("-849772_Boots_e_v");
            SkinnedMeshRenderer skin = visual.AddComponent<SkinnedMeshRenderer>();
            // All 64 poses are zero, while the Plate templates set pose 18's m13, so these do not
            // match the Plate armature.
            skin.sharedMesh = new Mesh { name = "Other", bindposes = new Matrix4x4[64] };
            skin.sharedMaterials = new[] { new Material() };
            string log = Capture(() => visual.AddComponent<ArmorVisuals>());
            Assert.Contains("[Warning:Punished Set] Unexpected Plate bind poses on Other", log);
            Assert.Equal("Other", skin.sharedMesh.name);
        }
        finally { meshes[2] = built; }
    }

    [Fact]
    public void TheArmoursWorldMeshIsItsEquippedMeshOnTheGround()
    {
        Item armour = Prefabs.GetItemPrefab(-849770);
        Vector3[] equipped = armour.EquippedVisual.GetComponent<SkinnedMeshRenderer>().sharedMesh.vertices;
        Vector3[] world = armour.WorldVisual.GetComponent<MeshFilter>().sharedMesh.vertices;
        // Worked: an equipped vertex at (1, 1, 0) should lie at (0.61, 0.13312, 0.0402) on the
        // ground, within 1e-5.
        for (int i = 0; i < equipped.Length; i++)
        {
            Assert.Equal(0.61 * equipped[i].x, world[i].x, 1e-5);
            Assert.Equal(0.64 * (equipped[i].z + 0.208), world[i].y, 1e-5);
            Assert.Equal(0.67 * (1.06 - equipped[i].y), world[i].z, 1e-5);
        }
    }

    [Fact]
    public void TheAlchemistStocksTheSetOnceAWorldAndRestocksIt()
    {
        Merchant alchemist = null;
        string log = Capture(() => alchemist = Visit("CierzoNewTerrain", "OjRsqb0O4E2ACtSIFLgTPg"));
        Assert.Contains("[Info:Punished Set] Cierzo alchemist item -849773 placed=True", log);
        Assert.Equal(Ids, Stock(alchemist));
        string saved = File.ReadLines(Config).Single(l => l.StartsWith("SeededWorlds = "));
        // Each saved key joins the host's UID, the holder UID and an item ID, as in
        // Host:OjRsqb0O4E2ACtSIFLgTPg:-849770.
        Assert.All(Ids, id => Assert.Contains("Host:OjRsqb0O4E2ACtSIFLgTPg:" + id, saved));
        // The pouch's refresh falls due 24 hours after it was made and the stub refresh clears the
        // stock, so the set has to come back.
        EnvironmentConditions.GameTime += 24;
        alchemist.MerchantPouch.RefreshInventory(null);
        Assert.Equal(Ids, Stock(alchemist));
    }

    [Fact]
    public void NoOtherMerchantClientOrVisitStocksTheSet()
    {
        // Wrong scene, then wrong holder, then a non-master client; the flag is static, so it is
        // reset in finally.
        Assert.Empty(Stock(Visit("Berg", "kX2splw88kmKXn4ETi6cJA")));
        Assert.Empty(Stock(Visit("CierzoNewTerrain", "OtherHolder")));
        PhotonNetwork.isNonMasterClientInRoom = true;
        try { Assert.Empty(Stock(Visit("CierzoNewTerrain", "kX2splw88kmKXn4ETi6cJA"))); }
        finally { PhotonNetwork.isNonMasterClientInRoom = false; }
        // This holder differs from the other stocking test's, so its keys are unsaved whichever
        // test runs first.
        Merchant alchemist = Visit("CierzoNewTerrain", "kX2splw88kmKXn4ETi6cJA");
        Assert.Equal(Ids, Stock(alchemist));
        // The keys are saved now, so the next first visit skips them; a refresh not yet due restocks nothing.
        Assert.Empty(Stock(Visit("CierzoNewTerrain", "kX2splw88kmKXn4ETi6cJA")));
        // The stub refresh returns early when not due, so the removed item stays gone.
        alchemist.MerchantPouch.Items[0].ChangeParent(null);
        alchemist.MerchantPouch.RefreshInventory(null);
        Assert.Equal(Ids.Skip(1), Stock(alchemist));
    }

    [Fact]
    public void TheAlchemistChargesFixedPrices()
    {
        Merchant alchemist = Merchant.Spawn("CierzoNewTerrain", "kX2splw88kmKXn4ETi6cJA");
        // These fixed prices differ from the template values of 500 and 250 that the stub's
        // GetBuyValue returns.
        Assert.Equal(new[] { 1250, 625, 625, 625 },
            Ids.Select(id => ItemManager.Instance.GenerateItemNetwork(id).GetBuyValue(Host, alchemist, true)));
    }

    [Fact]
    public void OtherMerchantsItemsAndBuyBacksKeepTheirPrice()
    {
        Merchant alchemist = Merchant.Spawn("CierzoNewTerrain", "OjRsqb0O4E2ACtSIFLgTPg");
        Item armour = ItemManager.Instance.GenerateItemNetwork(-849770);
        // The same holder UID in another scene keeps the template price, so the scene counts as
        // well as the holder.
        Assert.Equal(500, armour.GetBuyValue(Host, Merchant.Spawn("Berg", "OjRsqb0O4E2ACtSIFLgTPg"), true));
        Assert.Equal(250, ItemManager.Instance.GenerateItemNetwork(3100004).GetBuyValue(Host, alchemist, true));
        armour.PreviousOwnerUID = Host.UID;
        armour.RebuyLimitTime = EnvironmentConditions.GameTime + 1;
        // A buy-back by the previous owner within its window keeps 500; any other buyer pays the
        // fixed 1250.
        Assert.Equal(500, armour.GetBuyValue(Host, alchemist, false));
        Assert.Equal(1250, armour.GetBuyValue(Character.Spawn("Other"), alchemist, false));
    }

    [Fact]
    public void UnloadingRemovesThePatches()
    {
        UnityEngine.Object.Destroy(plugin);
        Sprite icon = Prefabs.GetItemIcon(-849770);
        // Reloaded before asserting, so a failed assert cannot leave later tests without the
        // plugin.
        plugin = new GameObject("BepInEx").AddComponent<PunishedSet>();
        Assert.Equal("PlateArmor", icon.name);
        Assert.Equal("PunishedArmor", Prefabs.GetItemIcon(-849770).name);
    }
}
