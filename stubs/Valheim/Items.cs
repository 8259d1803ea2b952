// Stand-in for the game's own item, damage, recipe and item database classes (the game itself
// does not run here): plain data with the fields the plug-in reads and writes, the game's item
// database (ObjectDB) with its lookups by name and by name hash, and the station level a recipe
// asks for each upgrade.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

// The stand-in's own name hash, shared by the item database and the equipment.
internal static class NameHash
{
    internal static int Of(string name)
    {
        unchecked
        {
            int h = 17;
            foreach (char c in name) h = h * 31 + c;
            return h;
        }
    }
}

public class HitData
{
    [Serializable]
    public struct DamageTypes
    {
        public float m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public static DamageTypes operator +(DamageTypes a, DamageTypes b) => a.Combine(b, 1f);
        public static DamageTypes operator *(DamageTypes a, float f) => new DamageTypes().Combine(a, f);

        DamageTypes Combine(DamageTypes b, float f) => new DamageTypes
        {
            m_blunt = m_blunt + b.m_blunt * f, m_slash = m_slash + b.m_slash * f,
            m_pierce = m_pierce + b.m_pierce * f, m_chop = m_chop + b.m_chop * f, m_pickaxe = m_pickaxe + b.m_pickaxe * f,
            m_fire = m_fire + b.m_fire * f, m_frost = m_frost + b.m_frost * f, m_lightning = m_lightning + b.m_lightning * f,
            m_poison = m_poison + b.m_poison * f, m_spirit = m_spirit + b.m_spirit * f
        };

    }

    public DamageTypes m_damage;
}

public static class Skills
{
    public enum SkillType { None, Swords, Knives, Clubs, Axes, Unarmed, Pickaxes }
}

[Flags]
public enum DestructibleType { None = 0, Default = 1, Tree = 2 }

public class StatusEffect : ScriptableObject
{
}

[Serializable]
public class EffectList
{
    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public int m_variant = -1;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];
}

public class ItemDrop : MonoBehaviour
{
    [Serializable]
    public class ItemData
    {
        public enum ItemType { Material, OneHandedWeapon, TwoHandedWeapon, TwoHandedWeaponLeft }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.OneHandedWeapon;
            public Sprite[] m_icons = new Sprite[0];
            public float m_maxDurability = 100f, m_durabilityPerLevel = 50f;
            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public int m_toolTier;
            public HitData.DamageTypes m_damages, m_damagesPerLevel;
            public float m_attackForce = 30f, m_backstabBonus = 4f;
            public float m_blockPower = 10f, m_blockPowerPerLevel, m_deflectionForce, m_deflectionForcePerLevel, m_timedBlockBonus = 1.5f;
            public GameObject m_spawnOnHit, m_spawnOnHitTerrain;
            public EffectList m_triggerEffect = new EffectList(), m_hitTerrainEffect = new EffectList();
            public StatusEffect m_attackStatusEffect;
            public float m_attackStatusEffectChance = 1f;
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
        }

        public int m_quality = 1;
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        // Damage at this item's quality: the base plus the per-level part for each upgrade.
        public HitData.DamageTypes GetDamage() => m_shared.m_damages + m_shared.m_damagesPerLevel * (m_quality - 1);
    }

    public ItemData m_itemData = new ItemData();
}

public class Piece : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
        public bool m_upgraderResource;
    }
}

public class CraftingStation : MonoBehaviour
{
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];

    // Each upgrade asks one station level more than the recipe's minimum (at least 1).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetRequiredStationLevel(int quality)
    {
        return Mathf.Max(1, m_minStationLevel) + quality - 1;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    readonly Dictionary<int, GameObject> _byHash = new Dictionary<int, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    /// <summary>Indexes every item by its name hash and points each item at its own prefab.</summary>
    public void UpdateRegisters()
    {
        _byHash.Clear();
        foreach (GameObject item in m_items)
        {
            if (item == null) continue;
            _byHash[NameHash.Of(item.name)] = item;
            ItemDrop drop = item.GetComponent<ItemDrop>();
            if (drop != null) drop.m_itemData.m_dropPrefab = item;
        }
    }

    public GameObject GetItemPrefab(string name) => GetItemPrefab(NameHash.Of(name));
    public GameObject GetItemPrefab(int hash) => _byHash.TryGetValue(hash, out GameObject go) ? go : null;
}
