/*
 * Gives four custom item IDs, First down to First-3, their own icons, meshes, materials, stats,
 * shop prices and merchant stock through Harmony patches installed in Awake. Every visual hook
 * ends in Apply, which builds per-slot meshes and materials from embedded resources on first use
 * through Read, Finish, Map and Texture, caches them in static arrays and swaps them onto
 * renderers. Stocking runs from FirstVisit and the BeginRefresh/EndRefresh pair into Seed and
 * Stock, which record host-and-merchant keys in seeded and save them to the SeededWorlds config
 * entry. MatchStats writes bonuses into each item's own EquipmentStats, and LimitResistance clamps
 * corruption resistance whenever a piece is worn. Awake must run before any hook fires, since it
 * sets log, seeded and icons.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using SideLoader;
using UnityEngine;

[BepInPlugin(Guid, "Punished Set", "1.0.12")]
[BepInDependency("com.sinai.SideLoader", BepInDependency.DependencyFlags.HardDependency)]
public sealed class PunishedSet : BaseUnityPlugin
{
    /// <summary>
    /// Used both as the plugin ID and as the Harmony instance ID, so UnpatchSelf in OnDestroy
    /// removes only the patches made here.
    /// </summary>
    const string Guid = "ralnelin.punishedset";
    /// <summary>
    /// IDs count down from here in Names order: First is the armour, First-1 the helm, First-2 the
    /// boots, First-3 the second helm.
    /// </summary>
    const int First = -849770;
    /// <summary>
    /// A slot's name is also the prefix of its embedded resources, "&lt;Name&gt;Icon" and
    /// "&lt;Name&gt;Mesh".
    /// </summary>
    static readonly string[] Names =
    {"PunishedArmor","PunishedHelm","PunishedBoots","PunishedHelm2"};
    static ManualLogSource log;
    static ConfigEntry<string> worlds;
    /// <summary>
    /// Keys have the form "hostUID:merchantHolderUID:itemID"; the set is saved as one comma-joined
    /// string in worlds.
    /// </summary>
    static HashSet<string> seeded;
    Harmony harmony;
    static Sprite[] icons=new Sprite[Names.Length];
    /// <summary>
    /// Material cache indexed by the material number stored in the mesh resources: 0 Cloth, 1
    /// Metal, 2 WeatheredPlate, 3 Closed.
    /// </summary>
    static Material[] finish = new Material[4];
    /// <summary>
    /// The first Names.Length entries hold skinned equipped meshes and the rest hold world meshes
    /// at slot+4; materials runs in parallel, one array per mesh.
    /// </summary>
    static Mesh[] meshes=new Mesh[Names.Length*2];
    static Material[][] materials=new Material[Names.Length*2][];
    /// <summary>
    /// Maps an item ID to a slot, e.g. First-2 gives 2; every other ID falls outside 0..3, which
    /// Valid rejects.
    /// </summary>
    static int Slot(int id)
    {
        return First-id;
    }
    static bool Valid(int index)
    {
        return index >= 0 && index < Names.Length;
    }
    static HarmonyMethod Hook(string name)
    {
        // Priority.Last orders these postfixes after others of higher priority on the same method,
        // so the swaps made here come late.
        return new HarmonyMethod(typeof(PunishedSet), name) { priority = Priority.Last };
    }
    void Awake()
    {
        log = Logger;
        worlds = Config.Bind("Stock", "SeededWorlds", "",
            "Worlds that received the Cierzo alchemist's initial Punished Set items.");
        // RemoveEmptyEntries turns the empty default into an empty set, and ordinal comparison
        // matches keys exactly.
        seeded = new HashSet<string>(worlds.Value.Split(new[] { ',' },
            StringSplitOptions.RemoveEmptyEntries), StringComparer.Ordinal);
        harmony = new Harmony(Guid);
        // The SideLoader type is looked up by name, and its clone postfix renames and dresses
        // every visual copy made for these IDs.
        harmony.Patch(AccessTools.Method(AccessTools.TypeByName("SideLoader.CustomItemVisuals"),
            "CloneAndSetVisuals"), postfix : Hook("Clone"));
        harmony.Patch(AccessTools.Method(typeof(ItemVisual), "Awake"), postfix : Hook("Refresh"));
        harmony.Patch(AccessTools.Method(typeof(VisualSlot), "PositionVisuals", Type.EmptyTypes),
            postfix : Hook("Position"));
        harmony.Patch(AccessTools.Method(typeof(VisualSlot), "PositionVisuals",
            new[] { typeof(Item) }), postfix : Hook("Position"));
        harmony.Patch(AccessTools.Method(typeof(ArmorVisuals), "ApplyToCharacterVisuals"),
            postfix : Hook("Refresh"));
        harmony.Patch(AccessTools.Method(typeof(ArmorVisuals), "SkinnedMeshLateSettings"),
            postfix : Hook("Refresh"));
        // The prefix decides before the refresh whether a restock is due and hands the answer to
        // the postfix through __state.
        harmony.Patch(AccessTools.Method(typeof(MerchantPouch), "RefreshInventory",
            new[] { typeof(Dropable) }), prefix : Hook("BeginRefresh"), postfix : Hook("EndRefresh"));
        harmony.Patch(AccessTools.Method(typeof(Merchant), "OnReceiveConfirmStartShopping",
            new[] { typeof(bool), typeof(Character) }), prefix : Hook("FirstVisit"));
        harmony.Patch(AccessTools.Method(typeof(Item), "GetBuyValue",
            new[] { typeof(Character), typeof(Merchant), typeof(bool) }), postfix : Hook("ShopPrice"));
        // Texture throws on a missing or unreadable resource, which stops Awake before the icon
        // prefixes are patched.
        for (int j = 0; j < Names.Length; j++) {
            Texture2D tex = Texture(Names[j] + "Icon", false);
            icons[j] = Sprite.Create(tex, new Rect(0f, 0f, tex.width,
                tex.height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
            icons[j].name = Names[j];
        }
        // Priority.First puts these prefixes ahead of prefixes at normal priority.
        harmony.Patch(AccessTools.Method(typeof(ResourcesPrefabManager), "GetItemIcon",
            new[] { typeof(Item) }), prefix : new HarmonyMethod(typeof(PunishedSet), "ItemIcon") { priority = Priority.First });
        harmony.Patch(AccessTools.Method(typeof(ResourcesPrefabManager), "GetItemIcon",
            new[] { typeof(int) }), prefix : new HarmonyMethod(typeof(PunishedSet), "IdIcon") { priority = Priority.First });
        harmony.Patch(AccessTools.Method(typeof(SL_Armor), "ApplyToItem",
            new[] { typeof(Item) }), postfix : Hook("MatchStats"));
        harmony.Patch(AccessTools.Method(typeof(CharacterStats), "UpdateHazardStats", Type.EmptyTypes),
            postfix : Hook("LimitResistance"));
        log.LogInfo("Punished Set ready for SideLoader items " + First + " through " + (First - 3));
    }
    /// <summary>
    /// Returning false skips the original and hands back the cached sprite; other IDs, or a
    /// destroyed sprite caught by Unity's bool check, let the original run.
    /// </summary>
    static bool IdIcon(int __0, ref Sprite __result)
    {
        int s = Slot(__0);
        if (!Valid(s) || !icons[s]) return true;
        __result = icons[s];
        return false;
    }
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Harmony binding")]
    static bool ItemIcon(Item __0, ref Sprite __result)
    {
        // A null or destroyed item lets the original run.
        return !__0 || IdIcon(__0.ItemID, ref __result);
    }
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Harmony binding")]
    static void MatchStats(Item __0)
    {
        if (!__0) return;
        int s = Slot(__0.ItemID);
        if (!Valid(s)) return;
        EquipmentStats mine = __0.GetComponent<EquipmentStats>();
        // If the item's EquipmentStats is the very component on the template prefab (ID 3100004
        // for slot 3, otherwise 3100003+s), the writes would land on that shared prefab, so it
        // logs and stops.
        if (!mine || ResourcesPrefabManager.Instance.GetItemPrefab((s == 3) ?
            3100004 : 3100003 + s).GetComponent<EquipmentStats>() == mine) {
            log.LogError("No separate stats for " + Names[s]);
            return;
        }
        // The private fields are set by reflection: 50 corruption protection for the armour, 25
        // for every other piece; only the armour gains 10 pouch capacity.
        AccessTools.Field(typeof(EquipmentStats), "m_corruptionProtection").SetValue(mine,
            s == 0 ? 50f : 25f);
        if (s == 0) AccessTools.Field(typeof(EquipmentStats), "m_pouchCapacityBonus").
            SetValue(mine, 10f);
        log.LogInfo(Names[s] + " Plate template " + (3100003 + (s == 3 ? 1 : s)) + " bonuses applied");
    }
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Harmony binding")]
    static void LimitResistance(Character ___m_character, ref float ___m_totalCorruptionResistance)
    {
        // Totals of 1 or less are left alone, so the clamp only ever lowers the value.
        if (___m_totalCorruptionResistance <= 1f || !___m_character || !___m_character.Inventory) return;
        CharacterEquipment equipment = ___m_character.Inventory.Equipment;
        if (!equipment) return;
        Item chest = equipment.GetEquippedItem(EquipmentSlot.EquipmentSlotIDs.Chest);
        Item head = equipment.GetEquippedItem(EquipmentSlot.EquipmentSlotIDs.Helmet);
        Item feet = equipment.GetEquippedItem(EquipmentSlot.EquipmentSlotIDs.Foot);
        // Checks only the chest, helmet and foot slots; either helm ID counts, and a single
        // matching piece sets the total to exactly 1.
        if (chest && chest.ItemID == First || (head && (head.ItemID == First - 1 || head.ItemID == First - 3))
            || (feet && feet.ItemID == First - 2)) ___m_totalCorruptionResistance = 1f;
    }
    void OnDestroy()
    {
        if (harmony != null) harmony.UnpatchSelf();
    }
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Harmony binding")]
    static void Clone(Item __0, GameObject __1, GameObject __result)
    {
        if (!__0 || !__result || __result==__1) return;
        int s = Slot(__0.ItemID);
        if (!Valid(s))return;
        // For First with "_e_v" in the old name the result is "-849770_PunishedArmor_e_v"; the ID
        // stays at the front, and Refresh reads it back through GetItemIDFromName.
        __result.name=__0.ItemID+"_"+Names[s]+
            (__result.name.Contains("_e_v")?"_e_v":"_v");
        Apply(__result, s);
    }
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Harmony binding")]
    static void Position(VisualSlot __instance)
    {
        // Both PositionVisuals overloads end here, so the current visual is dressed again after
        // every repositioning.
        if (__instance.CurrentVisual)Refresh(__instance.CurrentVisual);
    }
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Harmony binding")]
    static void Refresh(ItemVisual __instance)
    {
        // Shared by the ItemVisual.Awake postfix and both ArmorVisuals postfixes; unrelated items
        // fail Valid and are left untouched.
        if(!__instance)return;
        int s=Slot(__instance.GetItemIDFromName());
        if(Valid(s))Apply(__instance.gameObject,s);
    }
    static Texture2D Texture(string name, bool linear)
    {
        // The 2x2 size is a placeholder that LoadImage replaces; passing true to LoadImage drops
        // the CPU copy after upload.
        Texture2D tex=new Texture2D(2,2,TextureFormat.RGBA32,true,linear);
        tex.name = "Punished Set " + name;
        tex.anisoLevel = 4;
        using (Stream s = typeof(PunishedSet).Assembly.GetManifestResourceStream(name))
        using (MemoryStream m = new MemoryStream())
        {
            s.CopyTo(m);
            if (!tex.LoadImage(m.ToArray(), true)) throw new InvalidDataException(name);
        }
        return tex;
    }
    /// <summary>
    /// The resource holds a 4-byte side length followed by raw BC7 data for a square texture with
    /// its mip chain; Apply(false, true) uploads it without rebuilding mips and frees the CPU copy.
    /// </summary>
    static Texture2D Map(string name, bool linear)
    {
        using(Stream s=typeof(PunishedSet).Assembly.GetManifestResourceStream(name))
        using(BinaryReader r=new BinaryReader(s))
        {
            int size=r.ReadInt32();
            Texture2D tex=new Texture2D(size,size,TextureFormat.BC7,true,linear);
            tex.name="Punished "+name;
            tex.anisoLevel=4;
            tex.LoadRawTextureData(r.ReadBytes((int)s.Length-4));
            tex.Apply(false,true);
            return tex;
        }
    }
    static Material Finish(int index,Material original)
    {
        if(finish[index])return finish[index];
        // Index 2 reads its colour map from "WeatheredPlateAlbedo"; every other prefix reads
        // "<prefix>Color".
        String prefix=(index==3)?"Closed":index==1?"Metal":index==0?"Cloth":"WeatheredPlate";
        // The first renderer material seen becomes the template; after that the cache returns the
        // same material whatever original is passed.
        Material m=new Material(original);
        m.name="Punished "+prefix;
        m.SetTexture("_MainTex",Map(prefix+(index==2?"Albedo":"Color"),false));
        m.SetTexture("_GenTex",Map(prefix+"Surface",true));
        m.SetTexture("_NormTex",Map(prefix+"Normal",true));
        // A black emission map stops any glow in the copied material from showing through.
        if(m.HasProperty("_EmissionTex"))m.SetTexture("_EmissionTex",Texture2D.blackTexture);
        foreach(String keyword in new String[]{"_DETAIL","_DETAIL_ALBEDO","_DETAIL_TEXTURED"})
            m.DisableKeyword(keyword);
        m.EnableKeyword("_NORMALMAP");
        m.EnableKeyword("_SPECGLOSSMAP");
        // Cloth gets no specular boost, while the metal finishes get a small one.
        m.SetFloat("_SpecBoost",index==0?0f:0.015f);
        m.SetFloat("_GlossMin",0.035f);
        m.SetFloat("_SmoothMin",0.035f);
        finish[index]=m;
        return m;
    }
    static void Apply(GameObject obj, int s)
    {
        // Dresses every skinned renderer with the equipped mesh for the slot and every plain mesh
        // renderer with the world mesh at slot+4.
        ArmorVisuals av=obj.GetComponent<ArmorVisuals>();
        if(av){
            // Both helmets hide the hair and face.
            if(s==1||s==3){av.HideHair=true;av.HideFace=true;}}
        foreach (SkinnedMeshRenderer r in obj.GetComponentsInChildren<SkinnedMeshRenderer>(true))
        {
            Mesh original = r.sharedMesh;
            if(!original || !r.sharedMaterial)continue;
            // The equipped mesh is built once, from the first renderer that passes the check, and
            // borrows that renderer's bind poses.
            if(!meshes[s])
            {
                Matrix4x4[] poses = original.bindposes;
                // Only accept the expected Plate armature.
                if(poses.Length != 64 || Mathf.Abs(poses[18].m13 + 1.6727635f) > 0.01f)
                {
                    log.LogWarning("Unexpected Plate bind poses on " + original.name);
                    continue;
                }
                Read(s,poses,r.sharedMaterial);
            }
            // Comparing against the cache avoids reassigning on every hook; materials[s][0]
            // belongs to the first submesh.
            if(original!=meshes[s] || r.sharedMaterial!=materials[s][0])
            {
                r.sharedMesh=meshes[s];
                r.sharedMaterials=materials[s];
            }
            // Fixed, generous bounds with occlusion off keep the swapped mesh from being culled by
            // bounds that do not fit its shape.
            r.localBounds=new Bounds(new Vector3(0f,0.85f,0f),new Vector3(3.2f,4.8f,3.2f));
            r.allowOcclusionWhenDynamic=false;
        }
        int world=s+Names.Length;
        foreach(MeshFilter f in obj.GetComponentsInChildren<MeshFilter>(true))
        {
            MeshRenderer r=f.GetComponent<MeshRenderer>();
            if(!r || !f.sharedMesh || !r.sharedMaterial)continue;
            // Passing null poses makes Read build the unskinned world mesh.
            if(!meshes[world])Read(world,null,r.sharedMaterial);
            if(f.sharedMesh!=meshes[world] || r.sharedMaterial!=materials[world][0])
            {
                f.sharedMesh=meshes[world];
                r.sharedMaterials=materials[world];
            }
        }
    }
    /// <summary>
    /// Moves a source vertex into world-mesh space; for slot 0, (1, 0, 0.792) becomes (0.61,
    /// (0.792+0.208)*0.64 = 0.64, 1.06*0.67 = 0.7102), and the boots are scaled by 0.83 and moved
    /// back 0.034.
    /// </summary>
    static Vector3 Ground(int s, Vector3 v)
    {
        return s == 0 ?
            new Vector3(v.x*0.610f,(v.z+0.208f)*0.640f,(1.060f-v.y)*0.670f) :
            s==3 ? v-new Vector3(0f,1.531f,0f) :
            s==1 ? v-new Vector3(0f,1.478f,0f) :
            v*0.830f-new Vector3(0f,0f,0.034f);
    }
    /// <summary>
    /// Resource layout: vertex count, submesh count, then per vertex 16 floats (position, normal,
    /// uv, four bone indices stored as floats, four weights), then per submesh a material index, an
    /// index count and that many ints.
    /// </summary>
    static void Read(int index, Matrix4x4[] poses, Material original)
    {
        // index%4 gives the same source slot for both halves of the cache.
        int s=index%Names.Length;
        bool deformed=poses!=null;
        using(Stream stream=typeof(PunishedSet).Assembly.
            GetManifestResourceStream(Names[s]+"Mesh"))
        using(BinaryReader input=new BinaryReader(stream))
        {
            int vertices=input.ReadInt32();
            int subMeshes=input.ReadInt32();
            Vector3[] positions=new Vector3[vertices];
            Vector3[] normals=new Vector3[vertices];
            Vector2[] uvs=new Vector2[vertices];
            BoneWeight[] weights=new BoneWeight[vertices];
            for(int i=0;i<vertices;i++){
                positions[i]=new Vector3(input.ReadSingle(),input.ReadSingle(),input.ReadSingle());
                normals[i]=new Vector3(input.ReadSingle(),input.ReadSingle(),input.ReadSingle());
                uvs[i]=new Vector2(input.ReadSingle(),input.ReadSingle());
                weights[i]=new BoneWeight{boneIndex0=(int)input.ReadSingle(),
                    boneIndex1=(int)input.ReadSingle(),
                    boneIndex2=(int)input.ReadSingle(),boneIndex3=(int)input.ReadSingle(),
                    weight0=input.ReadSingle(),weight1=input.ReadSingle(),
                    weight2=input.ReadSingle(),weight3=input.ReadSingle()};
                if(!deformed){
                    // World meshes are not skinned, so their vertices are moved into
                    // place here.  The equipped clones keep the source coordinates
                    // for the original armature bind poses.
                    positions[i]=Ground(s,positions[i]);
                    if(s==0){
                        // Undo the position scale on the source normals.
                        normals[i]=new Vector3(normals[i].x/0.610f,
                            normals[i].z/0.640f,-normals[i].y/0.670f).normalized;
                    }
                }
            }
            Mesh mesh=new Mesh();
            mesh.name=Names[s]+(deformed?" Equipped":" World");
            mesh.vertices=positions;
            mesh.normals=normals;
            mesh.uv=uvs;
            mesh.subMeshCount=subMeshes;
            Material[] used=new Material[subMeshes];
            for(int i=0;i<subMeshes;i++)
            {
                used[i]=Finish(input.ReadInt32(),original);
                int count=input.ReadInt32();
                int[] triangles=new int[count];
                for(int j=0;j<count;j++)triangles[j]=input.ReadInt32();
                // Bounds are skipped per submesh and computed once after all submeshes are set.
                mesh.SetTriangles(triangles,i,false);
            }
            // Any leftover bytes mean the layout did not match, so the mesh is rejected instead of
            // cached.
            if(stream.Position!=stream.Length)throw new InvalidDataException(Names[s]);
            if(deformed){mesh.bindposes=poses;mesh.boneWeights=weights;}
            // Tangents are needed by the _NORMALMAP keyword enabled in Finish.
            mesh.RecalculateBounds();mesh.RecalculateTangents();
            materials[index]=used;
            meshes[index]=mesh;
            log.LogInfo("Prepared "+mesh.name+" with "+vertices+" vertices");
        }
    }
    static bool Alchemist(Merchant m)
    {
        // Matches only merchants in this scene whose holder UID is one of these two values.
        return m && m.gameObject.scene.name=="CierzoNewTerrain" &&
            (m.HolderUID.Value=="OjRsqb0O4E2ACtSIFLgTPg" ||
            m.HolderUID.Value=="kX2splw88kmKXn4ETi6cJA");
    }
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Harmony binding")]
    static void BeginRefresh(MerchantPouch __instance, double ___m_nextRefreshTime, out bool __state)
    {
        // Only the host or a single player restocks; the due time is read before the original
        // runs, so it is still the one that started this refresh.
        __state=!PhotonNetwork.isNonMasterClientInRoom && Alchemist(__instance.Merchant) &&
            EnvironmentConditions.GameTime>=___m_nextRefreshTime;
    }
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Harmony binding")]
    static void EndRefresh(MerchantPouch __instance, bool __state)
    {
        if(__state)Seed(__instance,true);
    }
    /// <summary>
    /// Returns true when the item already exists, either found by ID or as a live child of the
    /// pouch; otherwise it spawns a networked item, parents it to the pouch and reports whether it
    /// landed there. Any exception is logged and counts as failure.
    /// </summary>
    static bool Stock(MerchantPouch pouch,int id)
    {
        try
        {
            if(pouch.GetItemsFromID(id).Exists(i=>i && !i.IsPendingDestroy))return true;
            foreach(Transform child in pouch.transform)
            {
                Item existing=child.GetComponent<Item>();
                if(existing && !existing.IsPendingDestroy && existing.ItemID==id)return true;
            }
            if(!ResourcesPrefabManager.Instance.GetItemPrefab(id))return false;
            Item item=ItemManager.Instance.GenerateItemNetwork(id);
            if(!item)return false;
            item.ChangeParent(pouch.transform);
            bool placed=item.ParentContainer==pouch ||
                item.transform.parent==pouch.transform;
            log.LogInfo("Cierzo alchemist item "+id+" placed="+placed);
            return placed;
        }
        catch(Exception e)
        {
            log.LogWarning(e);return false;
        }
    }
    /// <summary>
    /// A restock checks every item and drops the key of any it could not place; a first visit skips
    /// keys already recorded. The config is rewritten only when the set changed, e.g. by adding
    /// "H:M:-849770".
    /// </summary>
    static void Seed(MerchantPouch pouch, bool restock)
    {
        if(!pouch || !pouch.Merchant)return;
        Character host=CharacterManager.Instance.GetWorldHostCharacter();
        if(!host || string.IsNullOrEmpty(host.UID.Value))return;
        string prefix=host.UID.Value+":"+pouch.Merchant.HolderUID.Value+":";
        bool changed=false;
        for(int j=0;j<Names.Length;j++)
        {
            int id=First-j;
            string key=prefix+id;
            if(!restock && seeded.Contains(key))continue;
            if(Stock(pouch,id))changed|=seeded.Add(key);
            else if(restock)changed|=seeded.Remove(key);
        }
        if(changed)worlds.Value=string.Join(",",seeded);
    }
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Harmony binding")]
    static void FirstVisit(Merchant __instance, bool __0, Character __1)
    {
        // Seeds only when the first argument is true and a live character is given, and never on a
        // non-master client.
        if(__0 && __1 && !PhotonNetwork.isNonMasterClientInRoom && Alchemist(__instance))
            Seed(__instance.MerchantPouch as MerchantPouch,false);
    }
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Harmony binding")]
    static void ShopPrice(Item __instance, Character __0, Merchant __1, bool __2, ref int __result)
    {
        int s=Slot(__instance.ItemID);
        if(!Valid(s) || !Alchemist(__1))return;
        // Leaves the original price when the third argument is false and the same character sold
        // this item before its rebuy time ran out.
        if(!__2 && __0 && EnvironmentConditions.GameTime<__instance.RebuyLimitTime &&
            __instance.PreviousOwnerUID==(string)__0.UID)return;
        // Otherwise the alchemist charges a fixed 1250 for the armour and 625 for any other piece.
        __result=s==0 ? 1250 : 625;
    }
}
