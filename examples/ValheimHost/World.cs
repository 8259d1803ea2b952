// The host's part: does what BepInEx and the game do around the plug-in. Loads Jotunn and then the
// plug-in the way the mod loader does, builds the game's items, stations and recipes that the
// weapon table names, and starts the game's item database, which is when Jotunn registers items.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

namespace ValheimHost
{
    public static class World
    {
        /// <summary>
        /// The active object that carries Jotunn.Main and every plug-in component; it is never
        /// placed under the inactive prefab root, so its components run.
        /// </summary>
        public static GameObject Loader;
        /// <summary>The game's prefabs are assets, not objects of the scene: they sit under an inactive root and never run.</summary>
        static GameObject Prefabs;
        /// <summary>
        /// Set by StartGame; Registered and the program's printing read items and recipes from it.
        /// </summary>
        public static ObjectDB Db;
        /// <summary>
        /// Holds the host-built prefabs by name. Registered treats any database item whose name is
        /// a key here as the host's, and Recipe resolves its names through it.
        /// </summary>
        static readonly Dictionary<string, GameObject> Items = new Dictionary<string, GameObject>();
        /// <summary>
        /// Holds the three stations by prefab name, which is how Recipe looks them up.
        /// </summary>
        static readonly Dictionary<string, CraftingStation> Stations = new Dictionary<string, CraftingStation>();
        /// <summary>
        /// Recipes in the order they were built; StartDatabase copies this list into the database.
        /// </summary>
        static readonly List<Recipe> Recipes = new List<Recipe>();

        /// <summary>The items that plug-ins added to the game's item database.</summary>
        public static GameObject[] Registered() => Db.m_items.Where(i => i != null && !Items.ContainsKey(i.name)).ToArray();

        /// <summary>The mod loader's part: Jotunn first, then the plug-ins of the plug-in's assembly.</summary>
        public static void LoadPlugins(string bepInExRoot)
        {
            // The root is set before any component is added, so plug-ins that build paths from it
            // in their Awake see the full path.
            Paths.BepInExRootPath = Path.GetFullPath(bepInExRoot);
            Loader = new GameObject("BepInEx_Manager");
            // Adding a component to an active object runs its Awake immediately, so Jotunn.Main
            // starts before any plug-in.
            Loader.AddComponent<Jotunn.Main>();
            // Every type in the plug-in's assembly marked with BepInPlugin is added to the loader,
            // in the order GetTypes returns them.
            foreach (Type t in typeof(DualWeapons.Plugin).Assembly.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
                Loader.AddComponent(t);
        }

        /// <summary>The game's part: its items, stations and recipes, then the item database starts.</summary>
        public static void StartGame()
        {
            Prefabs = new GameObject("_Prefabs");
            // The root is inactive before anything is parented to it, so no prefab component ever
            // runs Awake or Update.
            Prefabs.SetActive(false);
            // These names are the ones the recipes below pass as stations.
            foreach (string s in new[] { "forge", "piece_workbench", "blackforge" })
                Stations[s] = Prefab(s).AddComponent<CraftingStation>();

            // Every material a recipe below names is built here; a name left out would make Recipe
            // throw when it looks it up.
            foreach (string m in ("AskHide BjornHide BlackMetal BoneFragments Bronze CharredBone DeerHide ElderBark FineWood FlametalNew Flint " +
                "FreezeGland Guck HardAntler Iron LeatherScraps LinenThread LoxPelt MoltenCore Obsidian Ooze Root Ruby Silver SurtlingCore " +
                "TrollHide WitheredBone WolfPelt Wood YmirRemains").Split(' '))
                Item(m, ItemDrop.ItemData.ItemType.Material);
            // Among these idols are every one the recipes below name: Upgrader1 to 4 and
            // Upgrader6.
            foreach (int n in new[] { 0, 1, 2, 3, 4, 6 })
                Item("Upgrader" + n + "Weapon", ItemDrop.ItemData.ItemType.Material);

            // Weapons and recipes must exist before the database starts, because StartDatabase
            // copies both collections at that moment and later additions do not reach that
            // database.
            BuildWeapons();
            Db = StartDatabase();
        }

        /// <summary>A world loads: a new item database of the game's items and recipes starts.</summary>
        public static ObjectDB StartDatabase()
        {
            var dbObject = new GameObject("_GameMain");
            // Inactive while the game fills in the database, as a scene's serialized data is there before Awake.
            dbObject.SetActive(false);
            ObjectDB db = dbObject.AddComponent<ObjectDB>();
            // A new list is made from the dictionary's values, so adding items to the database
            // does not change Items.
            db.m_items = Items.Values.ToList();
            // The recipes are copied too, so changes a plug-in makes to the database's list leave
            // World.Recipes unchanged.
            db.m_recipes = new List<Recipe>(Recipes);
            // Activating the object runs ObjectDB's Awake with the lists already filled in.
            dbObject.SetActive(true);
            return db;
        }

        static GameObject Item(string name, ItemDrop.ItemData.ItemType type)
        {
            // The prefab sits under the inactive root, so Item can only be called after StartGame
            // has created it.
            GameObject go = Prefab(name);
            ItemDrop drop = go.AddComponent<ItemDrop>();
            // For example, "AxeIron" gets the name token "$item_axeiron".
            drop.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
            drop.m_itemData.m_shared.m_itemType = type;
            // Materials have both attacks set to null, so only weapons carry attacks.
            if (type == ItemDrop.ItemData.ItemType.Material) drop.m_itemData.m_shared.m_attack = drop.m_itemData.m_shared.m_secondaryAttack = null;
            // A second call with the same name replaces the earlier entry in Items.
            Items[name] = go;
            return go;
        }

        static ItemDrop.ItemData.SharedData Weapon(string name, ItemDrop.ItemData.ItemType type, Skills.SkillType skill, string animation, int chain, string secondary,
            float slash = 0f, float blunt = 0f, float pierce = 0f, float chop = 0f)
        {
            GameObject go = Item(name, type);
            // The shared data is changed in place, and it is the object returned at the end for
            // callers to adjust further.
            var s = go.GetComponent<ItemDrop>().m_itemData.m_shared;
            s.m_skillType = skill;
            // A 4-by-4 texture named after the item backs the icon sprite, and the sprite gets the
            // same name so PrintModel can show it.
            var icon = new Texture2D(4, 4) { name = name + "_icon" };
            s.m_icons = new[] { Sprite.Create(icon, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)) };
            s.m_icons[0].name = name + "_icon";
            s.m_damages = new HitData.DamageTypes { m_slash = slash, m_blunt = blunt, m_pierce = pierce, m_chop = chop };
            // Per-level damage is a tenth of the base, so slash 40 gives 4 per level.
            s.m_damagesPerLevel = new HitData.DamageTypes { m_slash = slash / 10f, m_blunt = blunt / 10f, m_pierce = pierce / 10f, m_chop = chop / 10f };
            s.m_attack = new Attack { m_attackType = Attack.AttackType.Horizontal, m_attackAnimation = animation, m_attackChainLevels = chain, m_skillHitType = skill };
            // The heavy attack doubles damage and costs 30 stamina, using the animation name
            // passed as secondary.
            s.m_secondaryAttack = new Attack { m_attackType = Attack.AttackType.Horizontal, m_attackAnimation = secondary, m_damageMultiplier = 2f, m_attackStamina = 30f, m_skillHitType = skill };
            Model(go);
            return s;
        }

        /// <summary>
        /// Each tuple is (resource, amount, per-level amount, idol flag). An item, station or
        /// resource name that was not built first throws KeyNotFoundException.
        /// </summary>
        static void Recipe(string item, string station, int level, params (string item, int amount, int perLevel, bool upgrader)[] reqs)
        {
            Recipe r = ScriptableObject.CreateInstance<Recipe>();
            r.name = "Recipe_" + item;
            r.m_item = Items[item].GetComponent<ItemDrop>();
            r.m_craftingStation = Stations[station];
            r.m_minStationLevel = level;
            // Each tuple becomes one requirement, kept in the order given.
            r.m_resources = reqs.Select(q => new Piece.Requirement
            {
                m_resItem = Items[q.item].GetComponent<ItemDrop>(), m_amount = q.amount, m_amountPerLevel = q.perLevel, m_upgraderResource = q.upgrader
            }).ToArray();
            Recipes.Add(r);
        }

        static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            // Passing false for worldPositionStays keeps the new object's local transform
            // unchanged under the inactive root.
            go.transform.SetParent(Prefabs.transform, false);
            return go;
        }

        static GameObject Effect(string name, bool light = false)
        {
            GameObject go = Prefab(name);
            go.AddComponent<ParticleSystem>();
            // Only effects built with light get a Light, with range 4; here that is the sledge's
            // area spawn.
            if (light) go.AddComponent<Light>().range = 4f;
            return go;
        }

        static void BuildWeapons()
        {
            // T2 and T1 are short names for the two-handed and one-handed item types used
            // throughout.
            var T2 = ItemDrop.ItemData.ItemType.TwoHandedWeapon;
            var T1 = ItemDrop.ItemData.ItemType.OneHandedWeapon;
            // The three base items the twin weapons are copied from.
            Weapon("AxeEarly", T2, Skills.SkillType.Axes, "dualaxes", 4, "dualaxes_secondary", slash: 40f, chop: 30f);
            // The chain lengths given match the clip counts of their states in the animation
            // table: 4 for dualaxes and dual_knives, and 3 for fist.
            Weapon("KnifeSkollAndHati", T2, Skills.SkillType.Knives, "dual_knives", 4, "dual_knives_secondary", slash: 50f, pierce: 20f);
            Weapon("FistFenrirClaw", T2, Skills.SkillType.Unarmed, "fist", 3, "fist_secondary", slash: 60f);

            Weapon("AxeIron", T1, Skills.SkillType.Axes, "swing_axe", 3, "axe_secondary", slash: 40f, chop: 40f);
            Weapon("AxeBlackMetal", T1, Skills.SkillType.Axes, "swing_axe", 3, "axe_secondary", slash: 70f, chop: 60f);
            Weapon("KnifeFlint", T1, Skills.SkillType.Knives, "knife_stab", 2, "knife_secondary", slash: 12f, pierce: 5f);
            Weapon("KnifeSilver", T1, Skills.SkillType.Knives, "knife_stab", 2, "knife_secondary", slash: 35f, pierce: 20f);
            // Sword slash damage grows with tier; for example, SwordIron at tier 3 gets 75 slash
            // and 7.5 per level. The tool tier is set on the shared data that Weapon returns.
            foreach (var (name, tier) in new[] { ("SwordBronze", 2), ("SwordIron", 3), ("SwordSilver", 4), ("SwordBlackmetal", 5) })
                Weapon(name, T1, Skills.SkillType.Swords, "swing_longsword", 3, "sword_secondary", slash: 25f * tier).m_toolTier = tier;
            foreach (var (name, tier) in new[] { ("MaceBronze", 2), ("MaceIron", 3), ("MaceSilver", 4), ("MaceNeedle", 5), ("MaceEldner", 6) })
            {
                // Mace blunt damage is 20 per tier, so MaceEldner at tier 6 gets 120.
                var mace = Weapon(name, T1, Skills.SkillType.Clubs, "mace_swing", 3, "mace_secondary", blunt: 20f * tier);
                mace.m_toolTier = tier;
                // The primary and heavy attacks get the same hit settings, so both treat
                // destructibles alike.
                foreach (Attack a in new[] { mace.m_attack, mace.m_secondaryAttack })
                {
                    a.m_skillHitType = Skills.SkillType.Clubs;
                    a.m_specialHitSkill = Skills.SkillType.Pickaxes;
                    a.m_specialHitType = DestructibleType.Default;
                    a.m_resetChainIfHit = DestructibleType.Tree;
                    a.m_lowerDamagePerHit = false;
                }
            }
            // MaceEldner alone also spawns an effect on hit, applies a status effect named Burning
            // on half its attacks, and spawns a swing effect at a 0.3 chance.
            var eldner = Items["MaceEldner"].GetComponent<ItemDrop>().m_itemData.m_shared;
            eldner.m_spawnOnHit = Effect("fx_eldner_hit");
            eldner.m_attackStatusEffect = ScriptableObject.CreateInstance<StatusEffect>();
            eldner.m_attackStatusEffect.name = "Burning";
            eldner.m_attackStatusEffectChance = 0.5f;
            eldner.m_attack.m_spawnOnHit = Effect("fx_eldner_swing");
            eldner.m_attack.m_spawnOnHitChance = 0.3f;

            // Chain length 0 goes with the single sledge clip in the animation table.
            var sledge = Weapon("SledgeIron", T2, Skills.SkillType.Clubs, "swing_sledge", 0, "sledge_secondary", blunt: 90f);
            // The same hit prefab is used in the attack's trigger effect and, with variant 2, in
            // the item's trigger effect.
            GameObject hit = Effect("vfx_sledge_hit"), sfx = Prefab("sfx_sledge_hit");
            // The primary sledge attack is an area attack over a full 360 degrees, with a 4 m ray
            // width plus 1 extra.
            sledge.m_attack.m_attackType = Attack.AttackType.Area;
            sledge.m_attack.m_attackAngle = 360f;
            sledge.m_attack.m_attackRayWidth = 4f;
            sledge.m_attack.m_attackRayWidthCharExtra = 1f;
            sledge.m_attack.m_maxYAngle = 30f;
            sledge.m_attack.m_hitPointtype = Attack.HitPointType.Average;
            sledge.m_attack.m_triggerEffect = new EffectList { m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = hit }, new EffectList.EffectData { m_prefab = sfx } } };
            sledge.m_attack.m_hitTerrainEffect = new EffectList { m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = Effect("vfx_clubhit") } } };
            sledge.m_triggerEffect = new EffectList { m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = hit, m_variant = 2 }, new EffectList.EffectData { m_prefab = Effect("vfx_sledge_dust") } } };
            // The area spawn carries a Light, so any copy made of it brings a light with it.
            sledge.m_attack.m_spawnOnTrigger = Effect("sledge_aoe", light: true);

            // The game's recipes; some ask an upgrader idol already.
            Recipe("AxeIron", "forge", 1, ("Wood", 4, 0, false), ("Iron", 20, 10, false), ("Upgrader2Weapon", 2, 1, true));
            // Resource amounts are given as a base plus a per-level amount, for example 20
            // BlackMetal plus 10 per level.
            Recipe("AxeBlackMetal", "forge", 2, ("FineWood", 6, 0, false), ("BlackMetal", 20, 10, false), ("LinenThread", 5, 2, false), ("Upgrader4Weapon", 2, 1, true));
            Recipe("KnifeFlint", "piece_workbench", 1, ("Wood", 2, 0, false), ("Flint", 4, 2, false));
            Recipe("KnifeSilver", "forge", 2, ("Wood", 2, 0, false), ("Silver", 10, 5, false), ("Upgrader3Weapon", 1, 1, true));
            Recipe("SwordBronze", "forge", 1, ("Wood", 2, 0, false), ("Bronze", 8, 4, false), ("LeatherScraps", 2, 0, false));
            Recipe("SwordIron", "forge", 2, ("Wood", 2, 0, false), ("Iron", 20, 10, false), ("LeatherScraps", 3, 0, false), ("Upgrader2Weapon", 1, 1, true));
            Recipe("SwordSilver", "forge", 3, ("Wood", 2, 0, false), ("Silver", 40, 20, false), ("LeatherScraps", 3, 0, false), ("Upgrader3Weapon", 2, 1, true));
            Recipe("SwordBlackmetal", "forge", 2, ("FineWood", 2, 0, false), ("BlackMetal", 20, 10, false), ("LinenThread", 5, 2, false));
            Recipe("MaceBronze", "forge", 1, ("Wood", 4, 0, false), ("Bronze", 8, 4, false), ("LeatherScraps", 3, 0, false), ("Upgrader1Weapon", 1, 1, true));
            Recipe("MaceIron", "forge", 2, ("Wood", 4, 0, false), ("Iron", 20, 10, false), ("LeatherScraps", 3, 0, false), ("Upgrader2Weapon", 2, 1, true));
            Recipe("MaceSilver", "forge", 3, ("Wood", 2, 0, false), ("Silver", 20, 10, false), ("Upgrader3Weapon", 2, 1, true));
            Recipe("MaceNeedle", "forge", 2, ("FineWood", 4, 0, false), ("BlackMetal", 20, 10, false), ("LinenThread", 5, 2, false));
            // MaceEldner is the only recipe here made at the blackforge.
            Recipe("MaceEldner", "blackforge", 2, ("FlametalNew", 20, 10, false), ("CharredBone", 10, 0, false), ("Upgrader6Weapon", 1, 1, true));
        }

        /// <summary>What a weapon prefab of the game holds: a dropped model under 'attach' and a skinned in-hand model with its bones.</summary>
        static void Model(GameObject item)
        {
            // The material uses the Standard shader, with diffuse, normal and metallic maps each
            // named after the item with a suffix (_d, _n, _m).
            var mat = new Material(Shader.Find("Standard")) { name = item.name + "_mat" };
            mat.mainTexture = new Texture2D(4, 4) { name = item.name + "_d" };
            mat.SetTexture("_BumpMap", new Texture2D(4, 4) { name = item.name + "_n" });
            mat.SetTexture("_MetallicGlossMap", new Texture2D(4, 4) { name = item.name + "_m" });
            mat.SetFloat("_Metallic", 0.8f);

            var attach = new GameObject("attach");
            attach.transform.SetParent(item.transform, false);
            // The dropped model is a 0.1 by 0.8 by 0.04 box, raised 0.3 along y.
            attach.AddComponent<MeshFilter>().sharedMesh = Box(item.name + "_mesh", new Vector3(0.1f, 0.8f, 0.04f), new Vector3(0f, 0.3f, 0f));
            attach.AddComponent<MeshRenderer>().sharedMaterial = mat;

            // The in-hand model is skinned to a small arm rig that the prefab carries.
            var rig = new GameObject("Armature");
            rig.transform.SetParent(item.transform, false);
            var bones = new List<Transform>();
            // The bone list ends up as RightForeArm, RightHand, LeftForeArm, LeftHand, and that
            // order becomes the renderer's bone indices 0 to 3.
            foreach (string side in new[] { "Right", "Left" })
            {
                var arm = new GameObject(side + "ForeArm");
                arm.transform.SetParent(rig.transform, false);
                // The forearms sit 1.2 up and 0.3 to each side, with each hand 0.25 above its
                // forearm.
                arm.transform.localPosition = new Vector3(side == "Right" ? 0.3f : -0.3f, 1.2f, 0f);
                var hand = new GameObject(side + "Hand");
                hand.transform.SetParent(arm.transform, false);
                hand.transform.localPosition = new Vector3(0f, 0.25f, 0f);
                bones.Add(arm.transform);
                bones.Add(hand.transform);
            }
            var skinned = new GameObject(item.name + "_skinned");
            skinned.transform.SetParent(item.transform, false);
            var smr = skinned.AddComponent<SkinnedMeshRenderer>();
            Mesh mesh = Box(item.name + "_skin", new Vector3(0.1f, 0.6f, 0.04f), Vector3.zero);
            // Each bind pose is the bone's world-to-local matrix times the renderer's
            // local-to-world matrix, one per bone, in the same order as smr.bones.
            mesh.bindposes = bones.Select(b => b.worldToLocalMatrix * skinned.transform.localToWorldMatrix).ToArray();
            smr.bones = bones.ToArray();
            smr.sharedMesh = mesh;
            smr.sharedMaterial = mat;
        }

        static Mesh Box(string name, Vector3 size, Vector3 center)
        {
            var v = new List<Vector3>();
            // Bits 0, 1 and 2 of i pick the sign of x, y and z. For example, i = 5 (binary 101)
            // gives the corner at (+x, -y, +z) of half the size around the centre.
            for (int i = 0; i < 8; i++)
                v.Add(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
            var mesh = new Mesh { name = name };
            mesh.vertices = v.ToArray();
            // Twelve triangles make the six faces, two per face, over the eight shared corners.
            mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            mesh.RecalculateNormals();
            // Bounds are recomputed from the new vertices, so the bounds PrintModel prints match
            // the box.
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
