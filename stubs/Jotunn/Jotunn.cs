// Small working replacement for the Jotunn modding library: itself a plug-in that hooks the
// game's item database start-up (a Harmony postfix on ObjectDB.Awake), raises the "vanilla
// prefabs available" event, adds the custom items with recipes built from their configs to the
// item database, and raises the "items registered" event. Also its prefab cache and cloner,
// item and requirement configs, station names and logger.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn
{
    [BepInPlugin(ModGuid, "Jotunn", "2.20.0")]
    public class Main : BaseUnityPlugin
    {
        public const string ModGuid = "com.jotunn.jotunn";

        void Awake()
        {
            new Harmony(ModGuid).Patch(AccessTools.Method(typeof(ObjectDB), "Awake"),
                postfix: new HarmonyMethod(typeof(Main), nameof(ObjectDBAwake)));
        }

        static void ObjectDBAwake(ObjectDB __instance)
        {
            PrefabManager.RaiseVanillaPrefabsAvailable();
            ItemManager.Instance.RegisterItems(__instance);
        }
    }

    public static class Logger
    {
        public static void LogInfo(object data) => Console.WriteLine("[Info   :    Jotunn] " + data);
        public static void LogWarning(object data) => Console.WriteLine("[Warning:    Jotunn] " + data);
        public static void LogError(object data) => Console.WriteLine("[Error  :    Jotunn] " + data);
    }
}

namespace Jotunn.Configs
{
    public static class CraftingStations
    {
        public const string Forge = "forge";
        public const string Workbench = "piece_workbench";
    }

    public class RequirementConfig
    {
        public string Item;
        public int Amount, AmountPerLevel;
        public bool Recover;
        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false)
        {
            Item = item; Amount = amount; AmountPerLevel = amountPerLevel; Recover = recover;
        }
    }

    public class ItemConfig
    {
        public string Name, Description, CraftingStation;
        public int MinStationLevel = 1;
        public RequirementConfig[] Requirements = new RequirementConfig[0];
    }
}

namespace Jotunn.Entities
{
    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public ItemConfig ItemConfig { get; }

        /// <summary>An independent copy of the base prefab under the new name.</summary>
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            ItemConfig = itemConfig;
            GameObject basePrefab = PrefabManager.Cache.GetPrefab<GameObject>(basePrefabName);
            if (basePrefab == null)
            {
                Logger.LogError("CustomItem " + name + ": base prefab " + basePrefabName + " not found");
                return;
            }
            ItemPrefab = PrefabManager.Instance.CreateClonedPrefab(name, basePrefab);
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
            if (itemConfig.Name != null) ItemDrop.m_itemData.m_shared.m_name = itemConfig.Name;
            if (itemConfig.Description != null) ItemDrop.m_itemData.m_shared.m_description = itemConfig.Description;
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;

        internal static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        GameObject _container;

        /// <summary>A copy kept under an inactive container, so it is a prefab and never runs.</summary>
        public GameObject CreateClonedPrefab(string name, GameObject prefab)
        {
            if (_container == null)
            {
                _container = new GameObject("_JotunnPrefabs");
                _container.SetActive(false);
            }
            GameObject copy = UnityEngine.Object.Instantiate(prefab, _container.transform);
            copy.name = name;
            return copy;
        }

        public static class Cache
        {
            /// <summary>The game's live object of that type and name.</summary>
            public static T GetPrefab<T>(string name) where T : UnityEngine.Object =>
                Resources.FindObjectsOfTypeAll<T>().FirstOrDefault(o => o.name == name);
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();
        public static event Action OnItemsRegistered;
        readonly List<CustomItem> _items = new List<CustomItem>();

        public bool AddItem(CustomItem item)
        {
            // Fails silently here, whereas Jotunn's AddItem logs a warning when an item is invalid
            // or already added.
            if (item == null || item.ItemDrop == null || _items.Any(i => i.ItemPrefab.name == item.ItemPrefab.name)) return false;
            _items.Add(item);
            return true;
        }

        // Each kept item goes into the item database with a recipe built from its config.
        internal void RegisterItems(ObjectDB db)
        {
            foreach (CustomItem item in _items)
            {
                if (!db.m_items.Contains(item.ItemPrefab)) db.m_items.Add(item.ItemPrefab);
            }
            db.UpdateRegisters();
            foreach (CustomItem item in _items)
            {
                Recipe recipe = BuildRecipe(db, item);
                if (recipe != null) db.m_recipes.Add(recipe);
            }
            OnItemsRegistered?.Invoke();
        }

        static Recipe BuildRecipe(ObjectDB db, CustomItem item)
        {
            ItemConfig cfg = item.ItemConfig;
            if (cfg.Requirements == null || cfg.Requirements.Length == 0) return null;
            var recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + item.ItemPrefab.name;
            recipe.m_item = item.ItemDrop;
            recipe.m_minStationLevel = cfg.MinStationLevel;
            if (!string.IsNullOrEmpty(cfg.CraftingStation))
            {
                recipe.m_craftingStation = PrefabManager.Cache.GetPrefab<CraftingStation>(cfg.CraftingStation);
                if (recipe.m_craftingStation == null) Logger.LogWarning(item.ItemPrefab.name + ": crafting station " + cfg.CraftingStation + " not found");
            }
            var reqs = new List<Piece.Requirement>();
            foreach (RequirementConfig r in cfg.Requirements)
            {
                GameObject prefab = db.GetItemPrefab(r.Item);
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (drop == null) { Logger.LogWarning(item.ItemPrefab.name + ": ingredient " + r.Item + " not found"); continue; }
                reqs.Add(new Piece.Requirement { m_resItem = drop, m_amount = r.Amount, m_amountPerLevel = r.AmountPerLevel, m_recover = r.Recover });
            }
            recipe.m_resources = reqs.ToArray();
            return recipe;
        }
    }
}
