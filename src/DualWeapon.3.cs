/*
 * Turns one weapon definition into a registered Valheim item with its own stats, recipe, inventory
 * icon and model. The constructor only binds config options (stats, then model and hand
 * placement). Register later resolves the recipe, clones the base prefab through Jotunn's
 * CustomItem, writes stats and icon onto the clone, adds it to ItemManager, and then swaps the
 * meshes under the prefab's "attach" object and its skinned in-hand renderer. The geometry,
 * meshes, material, bind poses and hand bone indices it builds are kept in fields, so
 * OnConfigReloaded can refill the same Mesh objects in place. OnConfigReloaded does nothing until
 * Register has set a geometry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;

namespace DualWeapons
{
    /// <summary>One weapon type: a held-pair weapon (two halves). It clones a Valheim
    /// weapon, overrides its stats and replaces the look with a single full weapon model.
    /// Damage, backstab, durability, block, knockback, stagger and stamina have config
    /// options.</summary>
    internal sealed class DualWeapon
    {
        /// <summary>
        /// The definition supplies the default of every bound option and the switches
        /// (KeepBaseBlock, AlignHolster, UseBuiltInFallback, CopyRecipeFrom and others) that are
        /// read again at registration and reload.
        /// </summary>
        private readonly WeaponDef _def;

        // Damage and damage per upgrade level.
        private Opt<float> _slash, _slashPerLevel;
        private Opt<float> _chop, _chopPerLevel;
        private Opt<float> _poison, _poisonPerLevel;
        /// <summary>
        /// Fields ending in Level hold per-upgrade values just like those ending in PerLevel;
        /// Damage binds both kinds under the config key name + "PerLevel".
        /// </summary>
        private Opt<float> _pierce, _pierceLevel;
        private Opt<float> _fire, _fireLevel;
        private Opt<float> _frost, _frostLevel;
        private Opt<float> _spirit, _spiritLevel;
        private Opt<float> _lightning, _lightningLevel;

        // Stats at quality 1.
        private Opt<float> _backstab, _durability;
        /// <summary>
        /// _blockArmor and _blockForcePerLevel are bound only when KeepBaseBlock is false and stay
        /// null otherwise; ApplyStats reads them only under that same condition.
        /// </summary>
        private Opt<float> _blockArmor;
        /// <summary>
        /// This and the following stat options come from Optional and may be null; null means the
        /// base prefab's value is left as it was.
        /// </summary>
        private Opt<float> _blockForce;
        private Opt<float> _blockForcePerLevel;
        private Opt<float> _parryBonus;
        private Opt<float> _knockback;
        private Opt<float> _secondaryForce;
        private Opt<float> _staggerPrimary;
        private Opt<float> _staggerSecondary;
        private Opt<float> _attackStamina, _secondaryStamina;

        // Model.
        private Opt<bool> _useCustomModel;
        /// <summary>
        /// All four switches are fixed to true in BindModel, so each switch check in Register
        /// passes.
        /// </summary>
        private Opt<bool> _useCustomIcon;
        private Opt<bool> _useCustomInHand;
        private Opt<bool> _objEnabled;
        private Opt<string> _iconFile;
        private Opt<string> _objFile;
        private Opt<string> _objTexture;
        private Opt<string> _objEmission;
        /// <summary>
        /// Model scale and rotation are fixed at 1 and zero; the configurable size is _objScale,
        /// which is used when the OBJ is parsed.
        /// </summary>
        private Opt<float> _modelScale;
        private Opt<float> _modelRotX, _modelRotY, _modelRotZ;
        /// <summary>
        /// Holster values are used only by FillAlignedMesh, and they stay fixed at zero unless the
        /// definition sets AlignHolster.
        /// </summary>
        private Opt<float> _holsterRotX, _holsterRotY, _holsterRotZ;
        private Opt<float> _holsterOffX, _holsterOffY, _holsterOffZ;
        private Opt<float> _handOffX, _handOffY, _handOffZ;
        private Opt<float> _handRotX, _handRotY, _handRotZ;
        private Opt<float> _objScale, _objGripHeight;
        private Opt<float> _emissionIntensity;

        // Runtime assets, rebuilt when the config is reloaded.
        private AxeGeometry _geom;
        /// <summary>
        /// These meshes are created once and later refilled in place, so MeshFilters that reference
        /// them pick up new vertices without being reassigned.
        /// </summary>
        private Mesh _staticMesh;
        private Mesh _handMesh;
        private Material _mat;
        /// <summary>
        /// The bind poses and the hand bone indices are captured from the base skinned mesh so that
        /// FillHandMesh can rebuild the hand mesh on reload without looking at the prefab again.
        /// </summary>
        private Matrix4x4[] _bindposes;
        private int _rightBone = -1;
        private int _leftBone = -1;
        /// <summary>
        /// These are parallel lists: _alignedTargets[i] holds the bounds of the original mesh that
        /// _alignedMeshes[i] replaced.
        /// </summary>
        private readonly List<Mesh> _alignedMeshes = new List<Mesh>();
        private readonly List<Bounds> _alignedTargets = new List<Bounds>();

        /// <summary>
        /// No game objects are touched here; the config is bound and the definition is kept for
        /// Register.
        /// </summary>
        internal DualWeapon(ConfigFile cfg, WeaponDef def)
        {
            _def = def;
            BindStats(cfg, def);
            BindModel(cfg, def);
        }

        // ------------------------------------------------------------------ config

        /// <summary>Binds a damage type as config options, or as fixed values when the
        /// weapon has none of that damage.</summary>
        private static void Damage(ConfigFile cfg, string section, string name, float value, float perLevel,
            out Opt<float> main, out Opt<float> level)
        {
            // A damage type counts as present when either value is positive, so Fire 0 with
            // FireLevel 2 still gets both options. Otherwise no config entry appears, and
            // ApplyStats writes the fixed values anyway.
            if (value > 0f || perLevel > 0f)
            {
                main = Settings.Bind(cfg, section, name, value, name + " damage at quality 1.");
                level = Settings.Bind(cfg, section, name + "PerLevel", perLevel, "Extra " + name + " damage per upgrade level.");
            }
            else
            {
                main = Settings.Fixed(value);
                level = Settings.Fixed(perLevel);
            }
        }

        /// <summary>A setting that only exists when the weapon defines the value.
        /// Otherwise it is null and the value is not applied.</summary>
        private static Opt<float> Optional(ConfigFile cfg, string section, string key, float value, string description, bool defined)
        {
            // The null result is the signal that ApplyStats checks before it writes a value.
            return defined ? Settings.Bind(cfg, section, key, value, description) : null;
        }

        private void BindStats(ConfigFile cfg, WeaponDef def)
        {
            // Stat options live in a section named by the definition key; model options use the
            // sections key + " Model" and key + " Hand".
            string c = def.Key;

            // Damage at quality 1 and per upgrade level are both bound and both written by ApplyStats.
            Damage(cfg, c, "Slash", def.Slash, def.SlashPerLevel, out _slash, out _slashPerLevel);
            Damage(cfg, c, "Chop", def.Chop, def.ChopPerLevel, out _chop, out _chopPerLevel);
            Damage(cfg, c, "Pierce", def.Pierce, def.PierceLevel, out _pierce, out _pierceLevel);
            Damage(cfg, c, "Fire", def.Fire, def.FireLevel, out _fire, out _fireLevel);
            Damage(cfg, c, "Frost", def.Frost, def.FrostLevel, out _frost, out _frostLevel);
            Damage(cfg, c, "Lightning", def.Lightning, def.LightningLevel, out _lightning, out _lightningLevel);
            Damage(cfg, c, "Poison", def.Poison, def.PoisonPerLevel, out _poison, out _poisonPerLevel);
            Damage(cfg, c, "Spirit", def.Spirit, def.SpiritLevel, out _spirit, out _spiritLevel);

            // With no backstab defined the value is fixed at 0, and the > 0 check in ApplyStats
            // then leaves the base prefab's multiplier in place.
            _backstab = def.BackstabBonus > 0f
                ? Settings.Bind(cfg, c, "BackstabBonus", def.BackstabBonus, "Backstab damage multiplier.")
                : Settings.Fixed(0f);

            // Durability is always bound, unlike most other stats.
            _durability = Settings.Bind(cfg, c, "Durability", def.Durability, "Durability at quality 1.");
            // With KeepBaseBlock set, the base weapon's block armor and block force per level stay
            // as they are.
            if (!def.KeepBaseBlock)
            {
                // Block armor does not scale with quality, so it stays flat.
                _blockArmor = Settings.Bind(cfg, c, "BlockArmor", def.BlockArmor, "Block armor (how much damage a block absorbs). Does not change with upgrades.");
                _blockForcePerLevel = Settings.Bind(cfg, c, "BlockForcePerLevel", def.BlockForcePerLevel, "Extra block force per upgrade level.");
            }
            // Under KeepBaseBlock, block force and parry are still bound when the definition gives
            // a positive value, so armor can be kept while force is overridden. Without
            // KeepBaseBlock both are always bound, even at zero.
            _blockForce = Optional(cfg, c, "BlockForce", def.BlockForce, "Block force at quality 1.", !def.KeepBaseBlock || def.BlockForce > 0f);
            _parryBonus = Optional(cfg, c, "ParryBonus", def.ParryBonus, "Parry bonus multiplier.", !def.KeepBaseBlock || def.ParryBonus > 0f);
            _knockback = Optional(cfg, c, "Knockback", def.Knockback, "Knockback of the weapon.", def.Knockback > 0f);
            // The test is >= 0 so that zero is a valid setting (no heavy-attack knockback); a
            // negative definition value opts out of the option entirely.
            _secondaryForce = Optional(cfg, c, "HeavyAttackKnockbackMultiplier", def.SecondaryForceMultiplier, "Knockback multiplier of the heavy attack (0 = no knockback).", def.SecondaryForceMultiplier >= 0f);

            // Stagger is not a field of the attack: it is turned into the attack's stagger
            // multiplier from the damage, so the tooltip stagger value matches the setting.
            _staggerPrimary = Optional(cfg, c, "Stagger", def.StaggerPrimary,
                "Stagger of the normal attack at quality 1 (the tooltip number: physical + lightning damage x multipliers).", def.StaggerPrimary > 0f);
            _staggerSecondary = Optional(cfg, c, "HeavyAttackStagger", def.StaggerSecondary,
                "Stagger of the heavy attack at quality 1.", def.StaggerSecondary > 0f);

            // Stamina costs are bound only when positive; zero in the definition keeps the base
            // attack's cost.
            _attackStamina = Optional(cfg, c, "AttackStamina", def.AttackStamina,
                "Stamina used per normal swing.", def.AttackStamina > 0f);
            _secondaryStamina = Optional(cfg, c, "HeavyAttackStamina", def.SecondaryStamina,
                "Stamina used by the heavy (secondary) attack.", def.SecondaryStamina > 0f);
        }

        private void BindModel(ConfigFile cfg, WeaponDef def)
        {
            // Gripping offsets get their own section, separate from scale, grip height, emission
            // and holster.
            string c = def.Key + " Model";
            string e = def.Key + " Hand";

            // These switches and file names are fixed rather than bound, so they cannot be changed
            // from the config file.
            _useCustomIcon = Settings.Fixed(true);
            _useCustomModel = Settings.Fixed(true);
            _useCustomInHand = Settings.Fixed(true);
            _objEnabled = Settings.Fixed(true);
            _iconFile = Settings.Fixed(def.IconFile);
            _objFile = Settings.Fixed(def.ModelFile);
            _objTexture = Settings.Fixed(def.TextureFile);
            // A null emission file becomes an empty string, so OpenAsset returns null for it
            // without touching the disk.
            _objEmission = Settings.Fixed(def.EmissionFile ?? "");

            // The model size and the way it is gripped belong to the model itself.
            _modelScale = Settings.Fixed(1f);
            _modelRotX = Settings.Fixed(0f);
            _modelRotY = Settings.Fixed(0f);
            _modelRotZ = Settings.Fixed(0f);

            // Both values are passed to AxeGeometry.FromObj; the ranges keep scale between 0.05
            // and 5 and the grip fraction between 0 and 1.
            _objScale = Settings.Bind(cfg, c, "ModelScale", def.ModelScale, "Converts the model's units to game meters (a 1.2 unit tall model at 0.5 becomes 0.6 m).", new AcceptableValueRange<float>(0.05f, 5f));
            _objGripHeight = Settings.Bind(cfg, c, "GripHeight", def.GripHeight, "Where the hand holds the model: 0 = bottom end, 1 = top of the model.", new AcceptableValueRange<float>(0f, 1f));
            // The intensity option appears only when the weapon has a glow texture file; otherwise
            // the definition's value is fixed.
            _emissionIntensity = string.IsNullOrEmpty(def.EmissionFile)
                ? Settings.Fixed(def.EmissionIntensity)
                : Settings.Bind(cfg, c, "EmissionIntensity", def.EmissionIntensity, "How strongly the glow texture shines.", new AcceptableValueRange<float>(0f, 10f));

            // Holster alignment only applies to weapons that define it; otherwise the
            // values are fixed at zero.
            if (def.AlignHolster)
            {
                _holsterRotX = Settings.Bind(cfg, c, "HolsterRotationX", def.HolsterRotation.x, "Extra turn of the holstered / dropped model around the X axis (degrees).");
                _holsterRotY = Settings.Bind(cfg, c, "HolsterRotationY", def.HolsterRotation.y, "Extra turn of the holstered / dropped model around the Y axis (degrees).");
                _holsterRotZ = Settings.Bind(cfg, c, "HolsterRotationZ", def.HolsterRotation.z, "Extra turn of the holstered / dropped model around the Z axis (degrees).");
                _holsterOffX = Settings.Bind(cfg, c, "HolsterOffsetX", def.HolsterOffset.x, "Move the holstered / dropped model along X, in meters.");
                _holsterOffY = Settings.Bind(cfg, c, "HolsterOffsetY", def.HolsterOffset.y, "Move the holstered / dropped model along Y, in meters.");
                _holsterOffZ = Settings.Bind(cfg, c, "HolsterOffsetZ", def.HolsterOffset.z, "Move the holstered / dropped model along Z, in meters.");
            }
            else
            {
                // The chained assignment makes all three axes share one fixed option object, which
                // is fine because it is never written.
                _holsterRotX = _holsterRotY = _holsterRotZ = Settings.Fixed(0f);
                _holsterOffX = _holsterOffY = _holsterOffZ = Settings.Fixed(0f);
            }

            // Where the hand meets the model depends on which model is actually used:
            // the custom model file, or the built-in one when that file is missing.
            bool custom = _objEnabled.Value && HasAsset(_objFile.Value);
            Vector3 posOff = custom ? def.HandOffset : def.HandOffsetBuiltIn;
            Vector3 posRot = custom ? def.HandRotation : def.HandRotationBuiltIn;

            // These six values feed FillHandMesh, both at registration and on every reload.
            _handOffX = Settings.Bind(cfg, e, "OffsetX", posOff.x, "Slide the weapon along its handle through the fist, in meters (right hand; the left hand mirrors it).");
            _handOffY = Settings.Bind(cfg, e, "OffsetY", posOff.y, "Move the weapon from the wrist toward the fingertips, in meters.");
            _handOffZ = Settings.Bind(cfg, e, "OffsetZ", posOff.z, "Move the weapon toward or away from the palm, in meters.");
            _handRotX = Settings.Bind(cfg, e, "RotationX", posRot.x, "Spin the weapon around its own handle (degrees). Turns the blade to face another way.");
            _handRotY = Settings.Bind(cfg, e, "RotationY", posRot.y, "Rotate the weapon around the arm direction (degrees).");
            _handRotZ = Settings.Bind(cfg, e, "RotationZ", posRot.z, "Tilt the weapon toward or away from the fingers (degrees).");
        }

        // ------------------------------------------------------------------ item

        internal void Register()
        {
            // Recipe: a weapon may copy another item's station and cost, so availability
            // and progression match that item. Otherwise the built-in recipe is used.
            string station = _def.Station;
            // Station, level and cost start from the definition and are replaced only when a
            // recipe copy succeeds.
            int level = _def.MinStationLevel;
            RequirementConfig[] reqs = _def.Requirements;
            // Copying needs the other item's recipe to be in ObjectDB when Register runs;
            // otherwise the built-in values stay and a log line says so.
            if (!string.IsNullOrEmpty(_def.CopyRecipeFrom))
            {
                if (TryCopyRecipe(_def.CopyRecipeFrom, out RequirementConfig[] copiedReqs, out string copiedStation, out int copiedLevel))
                {
                    // A weapon may keep its own cost and copy only the crafting station.
                    if (!_def.KeepOwnRequirements)
                        reqs = copiedReqs;

                    // The station and level are taken from the copied recipe even when
                    // KeepOwnRequirements keeps the definition's cost.
                    station = copiedStation;
                    level = copiedLevel;
                    WeaponRegistry.Log(_def.DisplayName + ": " + (_def.KeepOwnRequirements ? "crafting station" : "recipe") + " copied from " + _def.CopyRecipeFrom
                        + " (" + station + " level " + level + ")");
                }
                else
                {
                    WeaponRegistry.Log(_def.DisplayName + ": could not read the recipe of " + _def.CopyRecipeFrom + ", using the built-in recipe instead");
                }
            }

            var itemConfig = new ItemConfig
            {
                Name = _def.DisplayName,
                Description = _def.Description,
                CraftingStation = station,
                MinStationLevel = level,
                Requirements = reqs
            };
            // CustomItem clones the base prefab under the new prefab name, and the shared data
            // edited below belongs to that clone.
            var item = new CustomItem(_def.PrefabName, _def.BasePrefab, itemConfig);
            var shared = item.ItemDrop.m_itemData.m_shared;

            // Stats and icon are written before AddItem, so the item is handed to Jotunn already
            // in its final state.
            ApplyStats(shared);

            if (_useCustomIcon.Value)
                ApplyIcon(shared);

            ItemManager.Instance.AddItem(item);

            if (_def.FlatStationLevel)
                WeaponRegistry.FlatLevelItems.Add(_def.PrefabName);

            // A debug dump of the base prefab's transform tree, starting at depth 0, helps locate
            // "attach" and the skinned renderer.
            if (WeaponRegistry.LogHierarchy)
            {
                Jotunn.Logger.LogInfo("[DualWeapons] Hierarchy of " + _def.BasePrefab + ":");
                WeaponRegistry.Dump(item.ItemDrop.transform, 0);
            }

            if (_useCustomModel.Value)
            {
                // _geom is null when there is neither a custom model nor a built-in fallback; then
                // neither mesh swap runs and OnConfigReloaded later returns early.
                _geom = BuildGeometry();
                if (_geom != null)
                {
                    // The static model is replaced first, so the material built from the first
                    // "attach" renderer is also reused for the in-hand model, which builds one
                    // only when _mat is still null.
                    ApplyStaticModel(item.ItemDrop.gameObject);
                    if (_useCustomInHand.Value)
                        ApplyInHandModel(item.ItemDrop.gameObject);
                }
            }
        }

        /// <summary>Applies the numbers: damage at quality 1 and per upgrade level,
        /// durability, block, knockback, stagger and stamina.</summary>
        private void ApplyStats(ItemDrop.ItemData.SharedData shared)
        {
            // A new DamageTypes starts at zero, so any type not listed here, such as blunt, is
            // zeroed on the clone: the base damage is replaced wholesale.
            var dmg = new HitData.DamageTypes
            {
                m_slash = _slash.Value,
                m_chop = _chop.Value,
                m_pierce = _pierce.Value,
                m_fire = _fire.Value,
                m_frost = _frost.Value,
                m_lightning = _lightning.Value,
                m_poison = _poison.Value,
                m_spirit = _spirit.Value
            };
            shared.m_damages = dmg;

            var perLevel = new HitData.DamageTypes
            {
                m_slash = _slashPerLevel.Value,
                m_chop = _chopPerLevel.Value,
                m_pierce = _pierceLevel.Value,
                m_fire = _fireLevel.Value,
                m_frost = _frostLevel.Value,
                m_lightning = _lightningLevel.Value,
                m_poison = _poisonPerLevel.Value,
                m_spirit = _spiritLevel.Value
            };
            shared.m_damagesPerLevel = perLevel;

            // Only a positive backstab value overrides the base multiplier.
            if (_backstab.Value > 0f)
                shared.m_backstabBonus = _backstab.Value;

            shared.m_maxDurability = _durability.Value;

            // Durability per level comes straight from the definition, not from a config option,
            // and only a positive value is applied.
            if (_def.DurabilityPerLevel > 0f)
                shared.m_durabilityPerLevel = _def.DurabilityPerLevel;

            if (!_def.KeepBaseBlock)
            {
                // Block power per level is forced to zero, so block armor stays flat at every
                // quality.
                shared.m_blockPower = _blockArmor.Value;
                shared.m_blockPowerPerLevel = 0f;
                shared.m_deflectionForcePerLevel = _blockForcePerLevel.Value;
            }

            if (_blockForce != null)
                shared.m_deflectionForce = _blockForce.Value;
            if (_parryBonus != null)
                shared.m_timedBlockBonus = _parryBonus.Value;

            if (_knockback != null)
                shared.m_attackForce = _knockback.Value;
            // A weapon with no heavy attack has no secondary force multiplier to change.
            if (_secondaryForce != null && shared.m_secondaryAttack != null)
                shared.m_secondaryAttack.m_forceMultiplier = _secondaryForce.Value;

            // The tooltip shows damage sum x attack.m_damageMultiplier and the stagger is
            // damage-based, so the stagger the user enters is divided back through those
            // same multipliers: the target lands with exactly the tooltip number.
            float baseDamage = dmg.m_blunt + dmg.m_slash + dmg.m_pierce + dmg.m_lightning;
            // A zero damage sum or multiplier would divide by zero, so those cases are skipped and
            // the base stagger multiplier stays.
            if (baseDamage > 0f)
            {
                if (_staggerPrimary != null && shared.m_attack != null && shared.m_attack.m_damageMultiplier > 0f)
                    shared.m_attack.m_staggerMultiplier = _staggerPrimary.Value / (baseDamage * shared.m_attack.m_damageMultiplier);
                if (_staggerSecondary != null && shared.m_secondaryAttack != null && shared.m_secondaryAttack.m_damageMultiplier > 0f)
                    shared.m_secondaryAttack.m_staggerMultiplier = _staggerSecondary.Value / (baseDamage * shared.m_secondaryAttack.m_damageMultiplier);
            }

            // Each attack is written only if the base prefab has it, since a missing attack has no
            // stamina field to set.
            if (_attackStamina != null && shared.m_attack != null)
                shared.m_attack.m_attackStamina = _attackStamina.Value;
            if (_secondaryStamina != null && shared.m_secondaryAttack != null)
                shared.m_secondaryAttack.m_attackStamina = _secondaryStamina.Value;
        }

        /// <summary>Reads the recipe of another registered item back as ItemConfig
        /// requirements. Returns false when the other item has no usable recipe.</summary>
        private static bool TryCopyRecipe(string itemName, out RequirementConfig[] reqs, out string station, out int level)
        {
            // The out values get defaults so that every return path assigns them; the caller
            // ignores them when the result is false.
            reqs = null;
            station = null;
            level = 1;

            // Without an ObjectDB or a recipe list there is nothing to copy from.
            ObjectDB db = ObjectDB.instance;
            if (db == null || db.m_recipes == null)
                return false;

            // Recipes are matched by their item's prefab name with an exact, case-sensitive
            // comparison, and the first one that has resources decides the result.
            foreach (Recipe recipe in db.m_recipes)
            {
                if (recipe == null || recipe.m_item == null || recipe.m_item.name != itemName)
                    continue;
                if (recipe.m_resources == null || recipe.m_resources.Length == 0)
                    continue; // the dummy Destruct recipe of a clone

                var list = new List<RequirementConfig>();
                foreach (Piece.Requirement req in recipe.m_resources)
                {
                    // Requirements without an item are skipped; each one is rebuilt from the
                    // resource item's name, its amount and its amount per level.
                    if (req == null || req.m_resItem == null)
                        continue;
                    // Recovery is part of the copied cost.
                    list.Add(new RequirementConfig(req.m_resItem.name, req.m_amount, req.m_amountPerLevel, recover: true));
                }
                // If that first recipe has no usable requirement or no crafting station, the copy
                // fails outright instead of searching for another recipe.
                if (list.Count == 0 || recipe.m_craftingStation == null)
                    return false;

                reqs = list.ToArray();
                // The station is passed on by its prefab name, which is how ItemConfig identifies
                // a crafting station.
                station = recipe.m_craftingStation.name;
                level = recipe.m_minStationLevel;
                return true;
            }

            return false;
        }

        // ------------------------------------------------------------------ icon

        private void ApplyIcon(ItemDrop.ItemData.SharedData shared)
        {
            // Any exception while loading or creating the icon leaves m_icons unchanged, so the
            // clone shows the vanilla icon.
            try
            {
                Texture2D icon;
                // An empty icon name skips the lookup and goes straight to the fallback checks.
                Stream stream = string.IsNullOrEmpty(_iconFile.Value) ? null : OpenAsset(_iconFile.Value);
                if (stream != null)
                {
                    icon = AxeGeometry.LoadTexture(stream, _iconFile.Value);
                    WeaponRegistry.Verbose("using custom inventory icon " + _iconFile.Value);
                }
                else if (_def.UseBuiltInFallback)
                {
                    // The fallback is a 128 × 128 RGBA32 texture, so LoadRawTextureData expects
                    // exactly 128 × 128 × 4 = 65,536 bytes; Unity throws on a size mismatch, and
                    // the catch then keeps the vanilla icon.
                    const int n = 128;
                    icon = new Texture2D(n, n, TextureFormat.RGBA32, false);
                    icon.name = _def.PrefabName + "_icon";
                    icon.LoadRawTextureData(AxeIconData.Pixels());
                    icon.filterMode = FilterMode.Bilinear;
                    icon.wrapMode = TextureWrapMode.Clamp;
                    // Apply uploads the raw pixels so the texture can be used for the sprite.
                    icon.Apply();
                }
                else
                {
                    // The clone keeps the base weapon's own inventory icon.
                    WeaponRegistry.Verbose(_def.DisplayName + ": no custom icon file, keeping the vanilla icon");
                    return;
                }

                // The sprite covers the whole texture with a centered pivot, and the one-element
                // array replaces every icon the base item had.
                Sprite sprite = Sprite.Create(icon, new Rect(0, 0, icon.width, icon.height), new Vector2(0.5f, 0.5f));
                sprite.name = _def.PrefabName + "_icon";
                shared.m_icons = new[] { sprite };
            }
            catch (Exception ex)
            {
                WeaponRegistry.Log("could not set the inventory icon, keeping the vanilla one: " + ex.Message);
            }
        }

        // ------------------------------------------------------------------ assets

        private static string PluginDir()
        {
            // Asset files are looked up in the folder that holds the loaded plugin DLL.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>Opens a model/texture/icon file next to the DLL, or failing that the
        /// embedded resource of the same name. Returns null when it is not there at all
        /// or the name is empty.</summary>
        private static Stream OpenAsset(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;

            // The disk is checked first, so a file placed next to the DLL overrides an embedded
            // resource with the same name.
            string path = Path.Combine(PluginDir(), fileName);
            if (File.Exists(path))
                return File.OpenRead(path);

            Assembly asm = Assembly.GetExecutingAssembly();
            // Only the file-name part is compared against resources, because embedded resource
            // names carry a dotted prefix; for example, "axe.obj" matches
            // "DualWeapons.Assets.axe.obj" by the EndsWith test. The comparison ignores case, and
            // the first match wins.
            string wanted = Path.GetFileName(fileName);
            foreach (string res in asm.GetManifestResourceNames())
            {
                if (res.Equals(wanted, StringComparison.OrdinalIgnoreCase)
                    || res.EndsWith("." + wanted, StringComparison.OrdinalIgnoreCase))
                {
                    return asm.GetManifestResourceStream(res);
                }
            }
            return null;
        }

        private static bool HasAsset(string fileName)
        {
            // The stream is opened only to prove the asset exists, and it is disposed right away.
            Stream stream = OpenAsset(fileName);
            if (stream == null)
                return false;
            stream.Dispose();
            return true;
        }

        /// <summary>Builds the geometry from the custom OBJ model, or the built-in model if
        /// the file is off, missing or broken. Returns null when the mod has nothing to
        /// build the look from, so the vanilla weapon keeps being the only one shown.</summary>
        private AxeGeometry BuildGeometry()
        {
            // With _objEnabled fixed to true, the custom model is tried before any fallback.
            if (_objEnabled.Value)
            {
                try
                {
                    Stream stream = OpenAsset(_objFile.Value);
                    if (stream != null)
                    {
                        AxeGeometry geom;
                        // The using block disposes the model stream after parsing; the texture and
                        // glow streams are handed to LoadTexture as they are.
                        using (stream)
                            geom = AxeGeometry.FromObj(stream, _objFile.Value, _objScale.Value, _objGripHeight.Value);

                        Stream tex = OpenAsset(_objTexture.Value);
                        if (tex != null)
                        {
                            geom.Texture = AxeGeometry.LoadTexture(tex, _objTexture.Value);
                            geom.Description += " with texture " + _objTexture.Value;
                        }
                        else
                        {
                            // A missing texture is not fatal: the parsed model is still used,
                            // without an image texture.
                            WeaponRegistry.Log("texture '" + _objTexture.Value + "' not found, using the color palette");
                        }

                        // Optional glow texture.
                        Stream glow = OpenAsset(_objEmission.Value);
                        if (glow != null)
                        {
                            geom.Emission = AxeGeometry.LoadTexture(glow, _objEmission.Value);
                            geom.Description += " and glow " + _objEmission.Value;
                        }

                        WeaponRegistry.Log(_def.DisplayName + ": using custom " + geom.Description);
                        return geom;
                    }

                    // A missing model file, like an exception during loading, falls through to the
                    // fallback check below.
                    WeaponRegistry.Log(_def.DisplayName + ": model '" + _objFile.Value + "' not found, using the built-in model");
                }
                catch (Exception ex)
                {
                    WeaponRegistry.Log(_def.DisplayName + ": could not load the custom model, using the built-in one: " + ex.Message);
                }
            }

            // Without a built-in fallback, null tells Register and OnConfigReloaded to leave the
            // base weapon's look alone.
            if (!_def.UseBuiltInFallback)
            {
                WeaponRegistry.Log(_def.DisplayName + ": no custom model available, keeping the look of " + _def.BasePrefab);
                return null;
            }

            return AxeGeometry.BuiltIn();
        }

        private Vector3 StaticEuler()
        {
            return new Vector3(_modelRotX.Value, _modelRotY.Value, _modelRotZ.Value);
        }

        private void FillStaticMesh(Mesh mesh)
        {
            AxeModel.FillStatic(mesh, _geom, _modelScale.Value, StaticEuler());
        }

        /// <summary>
        /// The aligned mesh is first built like the static one, then AxeModel.Realign fits it to
        /// the original bounds with the holster rotation and offset.
        /// </summary>
        private void FillAlignedMesh(Mesh mesh, Bounds target)
        {
            AxeModel.FillStatic(mesh, _geom, _modelScale.Value, StaticEuler());
            AxeModel.Realign(mesh, target, new Vector3(_holsterRotX.Value, _holsterRotY.Value, _holsterRotZ.Value),
                new Vector3(_holsterOffX.Value, _holsterOffY.Value, _holsterOffZ.Value));
        }

        /// <summary>Replaces the geometry of every mesh under 'attach' on the shared prefab,
        /// so every dropped or displayed copy of the weapon follows. Weapons that align the
        /// holster get a mesh fitted to each original mesh's bounds; the others share one
        /// static mesh.</summary>
        private void ApplyStaticModel(GameObject prefab)
        {
            // "attach" is looked up as a direct child of the prefab root; without it no dropped
            // model is replaced, but the in-hand swap still runs.
            Transform attach = prefab.transform.Find("attach");
            if (attach == null)
            {
                WeaponRegistry.Log("no 'attach' object found, dropped model not replaced");
                return;
            }

            int count = 0;
            // The true argument includes inactive children, so hidden variants under "attach" are
            // replaced as well.
            foreach (MeshFilter mf in attach.GetComponentsInChildren<MeshFilter>(true))
            {
                MeshRenderer mr = mf.GetComponent<MeshRenderer>();
                if (mr == null)
                    continue;

                // The material is built once, from the first renderer's shared material, and then
                // reused for every renderer and for the in-hand model.
                if (_mat == null)
                    _mat = AxeModel.BuildMaterial(mr.sharedMaterial, _geom, _def.PrefabName + "_mat", _emissionIntensity.Value);

                Mesh original = mf.sharedMesh;
                // The squared-size threshold of 1e-6 rejects meshes whose bounds are smaller than
                // about 0.001 m across; such meshes share the static mesh instead of being fitted.
                if (_def.AlignHolster && original != null && original.bounds.size.sqrMagnitude > 1e-6f)
                {
                    // The model is generated to fill the exact shape of the original mesh.
                    Bounds target = original.bounds;
                    WeaponRegistry.Verbose("base mesh '" + mf.name + "': center " + target.center + ", size " + target.size);

                    Mesh m = new Mesh();
                    // The index suffix gives each fitted mesh a distinct name, such as _holster0,
                    // _holster1 and so on.
                    m.name = _def.PrefabName + "_holster" + _alignedMeshes.Count;
                    FillAlignedMesh(m, target);
                    _alignedMeshes.Add(m);
                    _alignedTargets.Add(target);
                    mf.sharedMesh = m;
                }
                else
                {
                    if (_staticMesh == null)
                    {
                        _staticMesh = new Mesh();
                        _staticMesh.name = _def.PrefabName + "_axe";
                        FillStaticMesh(_staticMesh);
                    }
                    mf.sharedMesh = _staticMesh;
                }
                // One material replaces the whole material list, matching the single-material mesh
                // put in its place.
                mr.sharedMaterials = new[] { _mat };
                count++;
            }

            WeaponRegistry.Verbose("replaced " + count + " dropped/displayed model(s) under 'attach'");
        }

        /// <summary>Replaces the skinned in-hand model with one mesh skinned to the right
        /// and left hand bones of the original.</summary>
        private void ApplyInHandModel(GameObject prefab)
        {
            // The first skinned renderer anywhere under the prefab, including inactive ones, is
            // taken as the in-hand model.
            SkinnedMeshRenderer attack = prefab.GetComponentInChildren<SkinnedMeshRenderer>(true);
            if (attack == null || attack.sharedMesh == null)
            {
                WeaponRegistry.Log("no skinned axe model found, in-hand model not replaced");
                return;
            }

            // The indices are reset so a repeated call cannot reuse stale values from before.
            _rightBone = -1;
            _leftBone = -1;
            Transform[] bones = attack.bones;
            for (int i = 0; i < bones.Length; i++)
            {
                if (bones[i] == null)
                    continue;
                // If a name occurs more than once the last bone wins; both hands must be found or
                // nothing is replaced.
                if (bones[i].name == "RightHand") _rightBone = i;
                else if (bones[i].name == "LeftHand") _leftBone = i;
            }

            if (_rightBone < 0 || _leftBone < 0)
            {
                WeaponRegistry.Log("hand bones not found, in-hand model not replaced");
                return;
            }

            try
            {
                // The bind poses are read from the base mesh before it is replaced, and they are
                // kept for rebuilds on reload.
                _bindposes = attack.sharedMesh.bindposes;
            }
            catch (Exception ex)
            {
                WeaponRegistry.Log("could not read bind poses, in-hand model not replaced: " + ex.Message);
                return;
            }

            if (_mat == null)
                _mat = AxeModel.BuildMaterial(attack.sharedMaterial, _geom, _def.PrefabName + "_mat", _emissionIntensity.Value);

            _handMesh = new Mesh();
            _handMesh.name = _def.PrefabName + "_hands";
            FillHandMesh();

            // Only the mesh and the materials change; the renderer keeps its bones array, which
            // the bone indices passed to FillHand refer to.
            attack.sharedMesh = _handMesh;
            attack.sharedMaterials = new[] { _mat };
            WeaponRegistry.Verbose("replaced the in-hand model (right bone " + _rightBone + ", left bone " + _leftBone + ")");
        }

        private void FillHandMesh()
        {
            AxeModel.FillHand(_handMesh, _bindposes, _rightBone, _leftBone, _geom,
                _modelScale.Value, new Vector3(_handRotX.Value, _handRotY.Value, _handRotZ.Value),
                new Vector3(_handOffX.Value, _handOffY.Value, _handOffZ.Value));
        }

        /// <summary>Rebuilds the geometry and the runtime models from the current config
        /// after a reload. Nothing changes when no model was applied or no geometry can be
        /// built. Gameplay numbers are not reapplied here.</summary>
        internal void OnConfigReloaded()
        {
            // A null geometry means Register never applied a model, so there is nothing to refill.
            if (_geom == null)
                return;

            AxeGeometry old = _geom;
            // BuildGeometry reads the current scale, grip and intensity values; if it now returns
            // null, the old geometry and meshes stay as they were.
            AxeGeometry next = BuildGeometry();
            if (next == null)
                return;
            _geom = next;

            // The material is updated in place before the old textures are destroyed, so it never
            // points at a destroyed texture.
            if (_mat != null)
                AxeModel.ApplyTextures(_mat, _geom, _emissionIntensity.Value);
            // Old textures are destroyed only when the new geometry does not reuse the same
            // object.
            if (old.Texture != null && old.Texture != _geom.Texture)
                UnityEngine.Object.Destroy(old.Texture);
            if (old.Emission != null && old.Emission != _geom.Emission)
                UnityEngine.Object.Destroy(old.Emission);

            // MeshFilters already share these Mesh objects, so refilling them is enough and no
            // reassignment is needed.
            if (_staticMesh != null)
                FillStaticMesh(_staticMesh);
            // Fitted meshes use the saved bounds, because the original meshes were replaced during
            // registration.
            for (int i = 0; i < _alignedMeshes.Count; i++)
                FillAlignedMesh(_alignedMeshes[i], _alignedTargets[i]);
            if (_handMesh != null)
            {
                FillHandMesh();
                // Every renderer already showing the hand mesh is pointed at it again so it
                // picks up the new vertices.
                foreach (SkinnedMeshRenderer smr in UnityEngine.Object.FindObjectsOfType<SkinnedMeshRenderer>())
                {
                    if (smr.sharedMesh != _handMesh)
                        continue;
                    // Assigning an equal reference is ignored, so clear it first.
                    smr.sharedMesh = null;
                    smr.sharedMesh = _handMesh;
                }
            }

            WeaponRegistry.Verbose(_def.DisplayName + ": config reloaded, models updated");
        }
    }
}
