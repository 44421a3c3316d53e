// Stand-in for SideLoader, the mod framework that turns a mod's item definitions into custom items
// (not to be had here): only the members that the plugin and the start use.
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace SideLoader
{
    public class SL_Armor
    {
        public int Target_ItemID;
        public int New_ItemID;

        public void ApplyToItem(Item item) => item.ItemID = New_ItemID;
    }

    public static class CustomItemVisuals
    {
        public static GameObject CloneAndSetVisuals(Item item, GameObject visual) => UnityEngine.Object.Instantiate(visual);
    }

    public static class ItemLoader
    {
        // Makes each definition under <folder>/SideLoader/Items/ an item: a copy of its template
        // with the new ID, registered, and given copies of the template's two visuals.
        public static void Load(string folder)
        {
            string[] files = Directory.GetFiles(Path.Combine(folder, "SideLoader", "Items"), "*.xml");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                SL_Armor definition;
                using (Stream stream = File.OpenRead(file))
                    definition = (SL_Armor)new XmlSerializer(typeof(SL_Armor)).Deserialize(stream);
                Item item = UnityEngine.Object.Instantiate(ResourcesPrefabManager.Instance
                    .GetItemPrefab(definition.Target_ItemID).gameObject).GetComponent<Item>();
                definition.ApplyToItem(item);
                ResourcesPrefabManager.Instance.Register(item);
                item.WorldVisual = CustomItemVisuals.CloneAndSetVisuals(item, item.WorldVisual);
                item.EquippedVisual = CustomItemVisuals.CloneAndSetVisuals(item, item.EquippedVisual);
            }
        }
    }
}
