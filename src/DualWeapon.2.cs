/*
 * Defines one extra dual weapon with Jotunn and BepInEx config. The constructor binds every
 * adjustable stat and model value. Register then clones the base prefab into a CustomItem and
 * copies those values into its shared item data. It also sets the recipe and icon, and swaps the
 * prefab's meshes for a loaded model. Values flow from WeaponDef defaults through Opt wrappers,
 * which are either config-bound or fixed, into SharedData in ApplyStats; a null wrapper means the
 * base prefab's value stays. One AxeGeometry feeds a shared static mesh, per-renderer aligned
 * meshes and a two-hand skinned mesh, all drawn with one material. OnConfigReloaded refills those
 * same mesh objects in place, so it only acts after Register has built a geometry.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using UnityEngine;

namespace DualWeapons
{
    /// <summary>
    /// One dual weapon: its stats, recipe and model, with the adjustable values bound in the config file.
    /// </summary>
    internal sealed class DualWeapon
    {
        /// <summary>
        /// The definition supplies every default, the asset file names and the behaviour flags;
        /// Register and the model methods read it again after binding, not only the constructor.
        /// </summary>
        private readonly WeaponDef _def;

        // ---- damage ------------------------------------------------------------------------
        private Opt<float> _slash, _slashPerLevel, _chop, _chopPerLevel, _poison, _poisonPerLevel;
        /// <summary>
        /// Each damage pair is assigned by Damage, so none of these is ever null; a damage type the
        /// weapon lacks holds fixed definition values instead of config entries.
        /// </summary>
        private Opt<float> _pierce, _pierceLevel, _fire, _fireLevel, _frost, _frostLevel;
        private Opt<float> _spirit, _spiritLevel, _lightning, _lightningLevel, _blunt, _bluntLevel;
        /// <summary>
        /// Fixed at 0 when the definition has no backstab bonus, which ApplyStats treats as "keep
        /// the base prefab's bonus".
        /// </summary>
        private Opt<float> _backstab;
        private Opt<float> _durability;
        /// <summary>
        /// _blockArmor and _blockForcePerLevel stay null when the definition keeps the base block,
        /// and ApplyStats reads them only under that same KeepBaseBlock check; _blockForce and the
        /// other Optional fields use null for "leave the base value".
        /// </summary>
        private Opt<float> _blockArmor, _blockForce, _blockForcePerLevel;
        private Opt<float> _parryBonus, _knockback, _secondaryForce;
        private Opt<float> _staggerPrimary, _staggerSecondary;
        private Opt<float> _attackStamina, _secondaryStamina;
        /// <summary>
        /// Heavy attack damage, also assigned by Damage for every type; a positive main value in
        /// any of the four switches ApplyStats onto its heavy damage path.
        /// </summary>
        private Opt<float> _heavyBlunt, _heavyBluntLevel, _heavySlash, _heavySlashLevel;
        private Opt<float> _heavyPierce, _heavyPierceLevel, _heavyPoison, _heavyPoisonLevel;

        // ---- model -------------------------------------------------------------------------
        private Opt<bool> _useCustomModel, _useCustomIcon, _useCustomInHand;
        private Opt<bool> _objEnabled;
        private Opt<string> _iconFile;
        private Opt<string> _objFile, _objTexture, _objEmission;
        private Opt<float> _modelScale, _modelRotX, _modelRotY, _modelRotZ;
        private Opt<float> _holsterRotX, _holsterRotY, _holsterRotZ, _holsterOffX, _holsterOffY, _holsterOffZ;
        private Opt<float> _handOffX, _handOffY, _handOffZ, _handRotX, _handRotY, _handRotZ;
        private Opt<float> _objScale, _objGripHeight, _emissionIntensity;

        /// <summary>
        /// Stays null until Register builds it, and stays null when neither a custom nor a built-in
        /// model is available, which makes OnConfigReloaded return at once.
        /// </summary>
        private AxeGeometry _geom;
        /// <summary>
        /// One mesh shared by every dropped/displayed renderer that is not aligned to its own
        /// bounds; built on first use.
        /// </summary>
        private Mesh _staticMesh;
        /// <summary>
        /// Skinned two-hand mesh given to the base prefab's SkinnedMeshRenderer; refilled in place
        /// on reload.
        /// </summary>
        private Mesh _handMesh;
        /// <summary>
        /// Shared by the static and in-hand renderers and built from whichever renderer is handled
        /// first; a reload swaps its textures in place.
        /// </summary>
        private Material _mat;
        /// <summary>
        /// Bind poses and bone indexes come from the base skinned mesh so FillHandMesh can attach
        /// the model to both hands; -1 means that bone was not found.
        /// </summary>
        private Matrix4x4[] _bindposes;
        private int _rightBone = -1;
        private int _leftBone = -1;

        // Every dropped-model mesh kept with its target bounds, so a config reload can refit them
        private readonly System.Collections.Generic.List<Mesh> _alignedMeshes =
            new System.Collections.Generic.List<Mesh>();
        /// <summary>
        /// Index-matched with _alignedMeshes: entry i holds the original bounds that mesh i is
        /// fitted to, kept because the filter's original mesh is replaced.
        /// </summary>
        private readonly System.Collections.Generic.List<Bounds> _alignedTargets =
            new System.Collections.Generic.List<Bounds>();

        /// <summary>
        /// Only the main values count: a heavy per-level bonus with a zero main value gets config
        /// keys through Damage but does not switch on the heavy path.
        /// </summary>
        private bool HasHeavyDamage =>
            _heavyBlunt.Value > 0f || _heavySlash.Value > 0f ||
            _heavyPierce.Value > 0f || _heavyPoison.Value > 0f;

        /// <summary>
        /// Binding runs here, before Register, so the config keys exist once the weapon is
        /// constructed; BindModel also probes the model file to pick the hand defaults.
        /// </summary>
        internal DualWeapon(ConfigFile cfg, WeaponDef def)
        {
            _def = def;
            BindStats(cfg, def);
            BindModel(cfg, def);
        }

        // A damage value with its per-level bonus; both fixed when the weapon does not use that damage at all
        private static void Damage(ConfigFile cfg, string section, string name,
            float value, float perLevel, out Opt<float> main, out Opt<float> level)
        {
            // Either value being positive makes both configurable; for example Slash 0 with
            // SlashPerLevel 2 still creates the keys "Slash" and "SlashPerLevel".
            if (value > 0f || perLevel > 0f)
            {
                main = Settings.Bind(cfg, section, name, value, name + " damage at quality 1.");
                level = Settings.Bind(cfg, section, name + "PerLevel", perLevel,
                    "Extra " + name + " damage per upgrade level.");
            }
            else
            {
                // Fixed values are built without the config file, so no key appears for a damage
                // type the weapon lacks; ApplyStats still writes them over the base prefab's
                // damage.
                main = Settings.Fixed(value);
                level = Settings.Fixed(perLevel);
            }
        }

        // Optional value: configurable when the weapon uses it (or always, for defined ones),
        // otherwise left at the copied vanilla value. Null means "do not touch".
        private static Opt<float> Optional(ConfigFile cfg, string section, string key,
            float value, string description, bool defined)
        {
            return defined ? Settings.Bind(cfg, section, key, value, description) : null;
        }

        private void BindStats(ConfigFile cfg, WeaponDef def)
        {
            // The definition key names the config section, so every stat of this weapon sits under
            // one heading.
            string s = def.Key;

            Damage(cfg, s, "Blunt", def.Blunt, def.BluntPerLevel, out _blunt, out _bluntLevel);
            Damage(cfg, s, "Slash", def.Slash, def.SlashPerLevel, out _slash, out _slashPerLevel);
            Damage(cfg, s, "Chop", def.Chop, def.ChopPerLevel, out _chop, out _chopPerLevel);
            Damage(cfg, s, "Pierce", def.Pierce, def.PierceLevel, out _pierce, out _pierceLevel);
            Damage(cfg, s, "Fire", def.Fire, def.FireLevel, out _fire, out _fireLevel);
            Damage(cfg, s, "Frost", def.Frost, def.FrostLevel, out _frost, out _frostLevel);
            Damage(cfg, s, "Lightning", def.Lightning, def.LightningLevel,
                out _lightning, out _lightningLevel);
            Damage(cfg, s, "Poison", def.Poison, def.PoisonPerLevel, out _poison, out _poisonPerLevel);
            Damage(cfg, s, "Spirit", def.Spirit, def.SpiritLevel, out _spirit, out _spiritLevel);

            // Only a positive definition value gets a config key; ApplyStats then writes it only
            // while the configured value stays above 0.
            _backstab = def.BackstabBonus > 0f
                ? Settings.Bind(cfg, s, "BackstabBonus", def.BackstabBonus, "Backstab damage multiplier.")
                : Settings.Fixed(0f);

            // Durability is bound for every weapon; its per-level value is taken straight from the
            // definition in ApplyStats.
            _durability = Settings.Bind(cfg, s, "Durability", def.Durability,
                "Durability at quality 1.");

            // With KeepBaseBlock, block armor and per-level force stay as the base prefab has
            // them; block force and parry are still bound if the definition gives them a positive
            // value.
            if (!def.KeepBaseBlock)
            {
                // Block armor never scales with upgrades, so one number; the per-level bonus goes to block force
                _blockArmor = Settings.Bind(cfg, s, "BlockArmor", def.BlockArmor,
                    "Block armor (how much damage a block absorbs). Does not change with upgrades.");
                _blockForcePerLevel = Settings.Bind(cfg, s, "BlockForcePerLevel", def.BlockForcePerLevel,
                    "Extra block force per upgrade level.");
            }
            _blockForce = Optional(cfg, s, "BlockForce", def.BlockForce, "Block force at quality 1.",
                !def.KeepBaseBlock || def.BlockForce > 0f);
            _parryBonus = Optional(cfg, s, "ParryBonus", def.ParryBonus, "Parry bonus multiplier.",
                !def.KeepBaseBlock || def.ParryBonus > 0f);
            _knockback = Optional(cfg, s, "Knockback", def.Knockback, "Knockback of the weapon.",
                def.Knockback > 0f);
            // The test is >= 0, so a defined 0 (no knockback) still gets a key; only a negative
            // definition value leaves the base multiplier alone.
            _secondaryForce = Optional(cfg, s, "HeavyAttackKnockbackMultiplier", def.SecondaryForceMultiplier,
                "Knockback multiplier of the heavy attack (0 = no knockback).",
                def.SecondaryForceMultiplier >= 0f);
            // Stored as the tooltip stagger number; ApplyStats turns it into a multiplier using
            // the final damage, so the key keeps its meaning if damage changes.
            _staggerPrimary = Optional(cfg, s, "Stagger", def.StaggerPrimary,
                "Stagger of the normal attack at quality 1 (the tooltip number: physical + lightning damage x multipliers).",
                def.StaggerPrimary > 0f);
            _staggerSecondary = Optional(cfg, s, "HeavyAttackStagger", def.StaggerSecondary,
                "Stagger of the heavy attack at quality 1.", def.StaggerSecondary > 0f);

            // The keys become names such as "HeavyAttackBlunt" and "HeavyAttackBluntPerLevel" in
            // the weapon's section.
            Damage(cfg, s, "HeavyAttackBlunt", def.HeavyBlunt, def.HeavyBluntPerLevel,
                out _heavyBlunt, out _heavyBluntLevel);
            Damage(cfg, s, "HeavyAttackSlash", def.HeavySlash, def.HeavySlashPerLevel,
                out _heavySlash, out _heavySlashLevel);
            Damage(cfg, s, "HeavyAttackPierce", def.HeavyPierce, def.HeavyPiercePerLevel,
                out _heavyPierce, out _heavyPierceLevel);
            Damage(cfg, s, "HeavyAttackPoison", def.HeavyPoison, def.HeavyPoisonPerLevel,
                out _heavyPoison, out _heavyPoisonLevel);

            // Stamina costs get keys only when the definition sets them; otherwise the base
            // attacks' costs stay.
            _attackStamina = Optional(cfg, s, "AttackStamina", def.AttackStamina,
                "Stamina used per normal swing.", def.AttackStamina > 0f);
            _secondaryStamina = Optional(cfg, s, "HeavyAttackStamina", def.SecondaryStamina,
                "Stamina used by the heavy (secondary) attack.", def.SecondaryStamina > 0f);
        }

        private void BindModel(ConfigFile cfg, WeaponDef def)
        {
            // Model and hand settings go to their own sections, "<key> Model" and "<key> Hand",
            // apart from the stats.
            string section = def.Key + " Model";
            string hand = def.Key + " Hand";

            // All switches are fixed true, so Register always tries the custom icon and model and
            // only falls back when a file is missing.
            _useCustomIcon = Settings.Fixed(true);
            _useCustomModel = Settings.Fixed(true);
            _useCustomInHand = Settings.Fixed(true);
            _objEnabled = Settings.Fixed(true);
            _iconFile = Settings.Fixed(def.IconFile);
            _objFile = Settings.Fixed(def.ModelFile);
            _objTexture = Settings.Fixed(def.TextureFile);
            // A null emission file becomes an empty name, for which OpenAsset returns no stream,
            // so the weapon simply gets no glow texture.
            _objEmission = Settings.Fixed(def.EmissionFile ?? "");
            // Model mode: files and base transform fixed; the model's scale and grip height are adjustable
            _modelScale = Settings.Fixed(1f);
            _modelRotX = Settings.Fixed(0f);
            _modelRotY = Settings.Fixed(0f);
            _modelRotZ = Settings.Fixed(0f);
            // Used by AxeGeometry.FromObj while the model is read, unlike the fixed _modelScale of
            // 1 that is used when meshes are filled.
            _objScale = Settings.Bind(cfg, section, "ModelScale", def.ModelScale,
                "Converts the model's units to game meters (a 1.2 unit tall model at 0.5 becomes 0.6 m).",
                new AcceptableValueRange<float>(0.05f, 5f));
            _objGripHeight = Settings.Bind(cfg, section, "GripHeight", def.GripHeight,
                "Where the hand holds the model: 0 = bottom end, 1 = top of the model.",
                new AcceptableValueRange<float>(0f, 1f));
            // Glow strength gets a config key only when there is a glow texture to scale.
            _emissionIntensity = string.IsNullOrEmpty(def.EmissionFile)
                ? Settings.Fixed(def.EmissionIntensity)
                : Settings.Bind(cfg, section, "EmissionIntensity", def.EmissionIntensity,
                    "How strongly the glow texture shines.",
                    new AcceptableValueRange<float>(0f, 10f));

            // Holster values are used only by FillAlignedMesh, which ApplyStaticModel calls only
            // when AlignHolster is set; otherwise they are fixed zeros.
            if (def.AlignHolster)
            {
                _holsterRotX = Settings.Bind(cfg, section, "HolsterRotationX", def.HolsterRotation.x,
                    "Extra turn of the holstered / dropped model around the X axis (degrees).");
                _holsterRotY = Settings.Bind(cfg, section, "HolsterRotationY", def.HolsterRotation.y,
                    "Extra turn of the holstered / dropped model around the Y axis (degrees).");
                _holsterRotZ = Settings.Bind(cfg, section, "HolsterRotationZ", def.HolsterRotation.z,
                    "Extra turn of the holstered / dropped model around the Z axis (degrees).");
                _holsterOffX = Settings.Bind(cfg, section, "HolsterOffsetX", def.HolsterOffset.x,
                    "Move the holstered / dropped model along X, in meters.");
                _holsterOffY = Settings.Bind(cfg, section, "HolsterOffsetY", def.HolsterOffset.y,
                    "Move the holstered / dropped model along Y, in meters.");
                _holsterOffZ = Settings.Bind(cfg, section, "HolsterOffsetZ", def.HolsterOffset.z,
                    "Move the holstered / dropped model along Z, in meters.");
            }
            else
            {
                // The chained assignment makes the three fields share one fixed object.
                _holsterRotX = _holsterRotY = _holsterRotZ = Settings.Fixed(0f);
                _holsterOffX = _holsterOffY = _holsterOffZ = Settings.Fixed(0f);
            }
            // Decided once, at bind time, from whether the model file can be opened; the chosen
            // values are only defaults, so a value already stored in the config file is kept.
            bool customModel = _objEnabled.Value && HasAsset(_objFile.Value);
            var handOffset = customModel ? def.HandOffset : def.HandOffsetBuiltIn;
            var handRot = customModel ? def.HandRotation : def.HandRotationBuiltIn;

            // Hand placement is bound for every weapon; FillHandMesh reads these each time it
            // runs, so a reload moves the in-hand model.
            _handOffX = Settings.Bind(cfg, hand, "OffsetX", handOffset.x,
                "Slide the weapon along its handle through the fist, in meters (right hand; the left hand mirrors it).");
            _handOffY = Settings.Bind(cfg, hand, "OffsetY", handOffset.y,
                "Move the weapon from the wrist toward the fingertips, in meters.");
            _handOffZ = Settings.Bind(cfg, hand, "OffsetZ", handOffset.z,
                "Move the weapon toward or away from the palm, in meters.");
            _handRotX = Settings.Bind(cfg, hand, "RotationX", handRot.x,
                "Spin the weapon around its own handle (degrees). Turns the blade to face another way.");
            _handRotY = Settings.Bind(cfg, hand, "RotationY", handRot.y,
                "Rotate the weapon around the arm direction (degrees).");
            _handRotZ = Settings.Bind(cfg, hand, "RotationZ", handRot.z,
                "Tilt the weapon toward or away from the fingers (degrees).");
        }

        internal void Register()
        {
            // Start from the definition's own recipe; a successful copy replaces station and
            // level, and also the requirements unless KeepOwnRequirements is set.
            string station = _def.Station;
            int level = _def.MinStationLevel;
            RequirementConfig[] reqs = _def.Requirements;

            if (!string.IsNullOrEmpty(_def.CopyRecipeFrom))
            {
                // TryCopyRecipe reads ObjectDB.instance, so it can only succeed when the object
                // database is already loaded at registration; otherwise the built-in recipe is
                // used and the fallback is logged.
                if (TryCopyRecipe(_def.CopyRecipeFrom, out var recipeReqs, out var recipeStation, out var recipeLevel))
                {
                    if (!_def.KeepOwnRequirements)
                        reqs = recipeReqs;
                    station = recipeStation;
                    level = recipeLevel;
                    string what = _def.KeepOwnRequirements ? "crafting station" : "recipe";
                    WeaponRegistry.Log(_def.DisplayName + ": " + what + " copied from "
                        + _def.CopyRecipeFrom + " (" + station + " level " + level + ")");
                }
                else
                {
                    WeaponRegistry.Log(_def.DisplayName + ": could not read the recipe of "
                        + _def.CopyRecipeFrom + ", using the built-in recipe instead");
                }
            }

            var recipe = new ItemConfig
            {
                Name = _def.DisplayName,
                Description = _def.Description,
                CraftingStation = station,
                MinStationLevel = level,
                Requirements = reqs
            };

            // The Jotunn CustomItem is cloned from BasePrefab under PrefabName; stats and icon go
            // into its shared data before the item is handed to ItemManager.
            var item = new CustomItem(_def.PrefabName, _def.BasePrefab, recipe);
            var shared = item.ItemDrop.m_itemData.m_shared;
            ApplyStats(shared);
            if (_useCustomIcon.Value)
                ApplyIcon(shared);

            ItemManager.Instance.AddItem(item);

            // Mace animations, flat station levels and upgraders are registered by prefab name, so
            // the name must match the one given to CustomItem.
            if (_def.DualMaceAnimations)
                MaceAnimations.AddItem(_def.PrefabName);
            if (_def.FlatStationLevel)
                WeaponRegistry.FlatLevelItems.Add(_def.PrefabName);

            if (!string.IsNullOrEmpty(_def.UpgraderFrom) || !string.IsNullOrEmpty(_def.UpgraderItem))
                Upgraders.Add(_def.PrefabName, _def.UpgraderFrom, _def.UpgraderItem);

            // Debug aid: prints the cloned prefab's transform tree, which shows the "attach"
            // object and skinned renderer the model swap looks for.
            if (WeaponRegistry.LogHierarchy)
            {
                Jotunn.Logger.LogInfo("[DualWeapons] Hierarchy of " + _def.BasePrefab + ":");
                WeaponRegistry.Dump(item.ItemDrop.transform, 0);
            }

            // The flag is fixed true; a null geometry keeps the base prefab's look, and the
            // in-hand swap needs the geometry too.
            if (_useCustomModel.Value)
            {
                _geom = BuildGeometry();
                if (_geom != null)
                {
                    ApplyStaticModel(item.ItemDrop.gameObject);
                    if (_useCustomInHand.Value)
                        ApplyInHandModel(item.ItemDrop.gameObject);
                }
            }
        }

        private void ApplyStats(ItemDrop.ItemData.SharedData shared)
        {
            // Kept as a local so the stagger totals below use the configured damage even after the
            // mace branch zeroes chop in the shared data.
            var damages = new HitData.DamageTypes
            {
                m_blunt = _blunt.Value, m_slash = _slash.Value, m_chop = _chop.Value, m_pierce = _pierce.Value,
                m_fire = _fire.Value, m_frost = _frost.Value, m_lightning = _lightning.Value,
                m_poison = _poison.Value, m_spirit = _spirit.Value
            };
            shared.m_damages = damages;

            shared.m_damagesPerLevel = new HitData.DamageTypes
            {
                m_blunt = _bluntLevel.Value, m_slash = _slashPerLevel.Value, m_chop = _chopPerLevel.Value,
                m_pierce = _pierceLevel.Value, m_fire = _fireLevel.Value, m_frost = _frostLevel.Value,
                m_lightning = _lightningLevel.Value, m_poison = _poisonPerLevel.Value, m_spirit = _spiritLevel.Value
            };

            // A zero backstab leaves the base prefab's multiplier rather than writing 0.
            if (_backstab.Value > 0f)
                shared.m_backstabBonus = _backstab.Value;
            shared.m_maxDurability = _durability.Value;
            // Per-level durability has no config key; only a positive definition value overrides
            // the base prefab.
            if (_def.DurabilityPerLevel > 0f)
                shared.m_durabilityPerLevel = _def.DurabilityPerLevel;

            // Block armor never changes with upgrades, so its per-level bonus goes to the block force
            if (!_def.KeepBaseBlock)
            {
                // Per-level block armor is zeroed; the configured per-level bonus is written to
                // deflection force instead.
                shared.m_blockPower = _blockArmor.Value;
                shared.m_blockPowerPerLevel = 0f;
                shared.m_deflectionForcePerLevel = _blockForcePerLevel.Value;
            }
            // Null means the definition left this value undefined, so the base prefab's value
            // stays.
            if (_blockForce != null)
                shared.m_deflectionForce = _blockForce.Value;
            if (_parryBonus != null)
                shared.m_timedBlockBonus = _parryBonus.Value;
            if (_knockback != null)
                shared.m_attackForce = _knockback.Value;
            // Both must exist: the config value and an actual heavy attack on the base prefab.
            if (_secondaryForce != null && shared.m_secondaryAttack != null)
                shared.m_secondaryAttack.m_forceMultiplier = _secondaryForce.Value;

            // Stagger is derived from the damage: set the multiplier so the tooltip number is the configured one
            float primaryTotal = damages.m_blunt + damages.m_slash + damages.m_pierce + damages.m_lightning;
            // Example: Blunt 30, no slash, pierce or lightning, attack damage multiplier 1.5 and
            // Stagger 60 give 60 / (30 × 1.5) ≈ 1.33, so the tooltip shows 60. A zero total or
            // multiplier skips this to avoid dividing by zero.
            if (primaryTotal > 0f && _staggerPrimary != null &&
                shared.m_attack != null && shared.m_attack.m_damageMultiplier > 0f)
                shared.m_attack.m_staggerMultiplier = _staggerPrimary.Value / (primaryTotal * shared.m_attack.m_damageMultiplier);

            // Without heavy damage the heavy attack deals the normal damage, so the primary total
            // is used together with the heavy attack's own multiplier.
            float secondaryTotal = primaryTotal;
            if (HasHeavyDamage && shared.m_secondaryAttack != null)
            {
                // Only blunt, slash, pierce and poison exist for the heavy attack; they go through
                // HeavyAttack.Set instead of the item's main damage fields.
                var heavy = new HitData.DamageTypes
                {
                    m_blunt = _heavyBlunt.Value, m_slash = _heavySlash.Value,
                    m_pierce = _heavyPierce.Value, m_poison = _heavyPoison.Value
                };
                var heavyPerLevel = new HitData.DamageTypes
                {
                    m_blunt = _heavyBluntLevel.Value, m_slash = _heavySlashLevel.Value,
                    m_pierce = _heavyPierceLevel.Value, m_poison = _heavyPoisonLevel.Value
                };
                // The defined damage numbers are the real ones, nothing is hidden in the multiplier
                shared.m_secondaryAttack.m_damageMultiplier = 1f;
                HeavyAttack.Set(shared, heavy, heavyPerLevel);
                // Poison is left out, matching primaryTotal. Example: heavy blunt 50, slash 10 and
                // HeavyAttackStagger 120 give 120 / (60 × 1) = 2; the multiplier was set to 1
                // above, so that order matters.
                secondaryTotal = heavy.m_blunt + heavy.m_slash + heavy.m_pierce;
            }
            // Runs after the heavy block so it divides by the multiplier of 1 set there when heavy
            // damage exists, or by the base one otherwise.
            if (secondaryTotal > 0f && _staggerSecondary != null &&
                shared.m_secondaryAttack != null && shared.m_secondaryAttack.m_damageMultiplier > 0f)
                shared.m_secondaryAttack.m_staggerMultiplier = _staggerSecondary.Value /
                    (secondaryTotal * shared.m_secondaryAttack.m_damageMultiplier);

            if (_attackStamina != null && shared.m_attack != null)
                shared.m_attack.m_attackStamina = _attackStamina.Value;
            if (_secondaryStamina != null && shared.m_secondaryAttack != null)
                shared.m_secondaryAttack.m_attackStamina = _secondaryStamina.Value;

            // A blunt weapon (or one with the full animation kit) counts as a mace: it uses the Clubs skill
            // and deals no chop or pickaxe damage.
            bool blunt = _blunt.Value > 0f && _slash.Value <= 0f && _chop.Value <= 0f && _pierce.Value <= 0f;
            // Example: Blunt 40 with Slash, Chop and Pierce all 0 counts as blunt; Blunt 40 with
            // Slash 5 does not, unless DualMaceAnimations is set.
            if (_def.DualMaceAnimations || blunt)
            {
                shared.m_skillType = Skills.SkillType.Clubs;
                // Chop and pickaxe are zeroed after the damage was written, overriding any
                // configured chop value for a mace.
                shared.m_damages.m_chop = 0f;
                shared.m_damagesPerLevel.m_chop = 0f;
                shared.m_damages.m_pickaxe = 0f;
                shared.m_damagesPerLevel.m_pickaxe = 0f;
                // Take the hit rules a mace has from MaceIron, so it hits enemies and every kind of object.
                CopyMaceHitRules(shared);
            }
            // Runs after the mace branch, so the named item's skill and tool tier take the place
            // of the Clubs setting.
            if (!string.IsNullOrEmpty(_def.ClassFrom))
                CopyWeaponClass(shared, _def.ClassFrom);
            if (!string.IsNullOrEmpty(_def.HitEffectsFrom))
                CopyHitEffects(shared, _def.HitEffectsFrom);
            // The item name and number are passed as they stand to GroundSlam; only weapons with
            // the mace animation kit get it.
            if (_def.DualMaceAnimations)
                GroundSlam.Apply(shared, "SledgeIron", 0.75f, _def.DisplayName);
            if (_def.DualMaceAnimations)
            {
                // Both the SharedData object and its name are registered, so lookups can match
                // either.
                ThumbGrip.Maces.Add(shared);
                ThumbGrip.MaceNames.Add(shared.m_name);
            }

            // The light attack combo length follows the mace animations.
            if (_def.DualMaceAnimations && shared.m_attack != null)
                shared.m_attack.m_attackChainLevels = MaceAnimations.ComboLength;
        }

        // Copy the mace hit/environment rules (and tool tier) from the vanilla MaceIron onto the given attacks, so a
        // mace hits enemies and every kind of object. Falls back to a hand-set blunt mace if the
        // vanilla item is not available.
        private void CopyMaceHitRules(ItemDrop.ItemData.SharedData shared)
        {
            // A missing MaceIron prefab leaves sourceShared null, which sends both attacks into
            // the hand-set branch of CopyHitRules.
            GameObject source = PrefabManager.Cache.GetPrefab<GameObject>("MaceIron");
            var sourceItem = source != null ? source.GetComponent<ItemDrop>() : null;
            var sourceShared = sourceItem != null ? sourceItem.m_itemData.m_shared : null;

            CopyHitRules(sourceShared != null ? sourceShared.m_attack : null, shared.m_attack);
            CopyHitRules(sourceShared != null ? sourceShared.m_secondaryAttack : null, shared.m_secondaryAttack);
            // Without a source the tool tier keeps whatever the base prefab had.
            shared.m_toolTier = sourceShared != null ? sourceShared.m_toolTier : shared.m_toolTier;

            WeaponRegistry.Verbose(_def.DisplayName + ": blunt hit rules "
                + (sourceShared != null ? "copied from MaceIron" : "set by hand"));
        }

        // Copy only the item's weapon type (skill, tool tier) and both attacks' "how a hit is delivered" rules from
        // the named vanilla item. The damage and stagger the config sets are kept.
        private void CopyWeaponClass(ItemDrop.ItemData.SharedData shared, string itemName)
        {
            // Unlike CopyMaceHitRules there is no fallback: a missing item only logs and leaves
            // the shared data unchanged.
            GameObject source = PrefabManager.Cache.GetPrefab<GameObject>(itemName);
            var sourceItem = source != null ? source.GetComponent<ItemDrop>() : null;
            if (sourceItem == null)
            {
                WeaponRegistry.Log(_def.DisplayName + ": could not find " + itemName + " to copy its weapon type from");
                return;
            }
            ItemDrop.ItemData.SharedData sourceShared = sourceItem.m_itemData.m_shared;
            shared.m_skillType = sourceShared.m_skillType;
            shared.m_toolTier = sourceShared.m_toolTier;
            // Chop and pickaxe damage are zeroed even when the named item is a tool, so the weapon
            // class never brings back tool damage.
            shared.m_damages.m_chop = 0f;
            shared.m_damagesPerLevel.m_chop = 0f;
            shared.m_damages.m_pickaxe = 0f;
            shared.m_damagesPerLevel.m_pickaxe = 0f;
            CopyHitRules(sourceShared.m_attack, shared.m_attack);
            CopyHitRules(sourceShared.m_secondaryAttack, shared.m_secondaryAttack);
            WeaponRegistry.Verbose(_def.DisplayName + ": weapon type copied from " + itemName
                + " (" + sourceShared.m_skillType + ")");
        }

        // Copy what happens on impact (spawn on an enemy, spawn on terrain, status effect, both attacks) from the
        // named vanilla item. The damage and stagger the config sets are kept.
        private void CopyHitEffects(ItemDrop.ItemData.SharedData shared, string itemName)
        {
            GameObject source = PrefabManager.Cache.GetPrefab<GameObject>(itemName);
            var sourceItem = source != null ? source.GetComponent<ItemDrop>() : null;
            if (sourceItem == null)
            {
                WeaponRegistry.Log(_def.DisplayName + ": could not find " + itemName + " for its on-hit effects");
                return;
            }
            ItemDrop.ItemData.SharedData sourceShared = sourceItem.m_itemData.m_shared;
            // Copied as they are, including a null effect, which then replaces whatever the base
            // prefab had.
            shared.m_spawnOnHit = sourceShared.m_spawnOnHit;
            shared.m_spawnOnHitTerrain = sourceShared.m_spawnOnHitTerrain;
            shared.m_attackStatusEffect = sourceShared.m_attackStatusEffect;
            shared.m_attackStatusEffectChance = sourceShared.m_attackStatusEffectChance;
            // Source/target pairs for the normal and heavy attacks, so one loop handles both.
            var pairs = new Attack[][]
            {
                new Attack[] { sourceShared.m_attack, shared.m_attack },
                new Attack[] { sourceShared.m_secondaryAttack, shared.m_secondaryAttack }
            };
            foreach (var pair in pairs)
            {
                // Either attack may be missing on the source or the clone; that pair is skipped
                // and the other still copies.
                if (pair[0] == null || pair[1] == null) continue;
                pair[1].m_spawnOnHit = pair[0].m_spawnOnHit;
                pair[1].m_spawnOnHitChance = pair[0].m_spawnOnHitChance;
            }
            WeaponRegistry.Log(_def.DisplayName + ": on-hit effects from " + itemName + ": item spawn "
                + Name(sourceShared.m_spawnOnHit) + ", status "
                + (sourceShared.m_attackStatusEffect != null ? sourceShared.m_attackStatusEffect.name : "none")
                + ", attack spawn "
                + (sourceShared.m_attack != null ? Name(sourceShared.m_attack.m_spawnOnHit) + " (" + sourceShared.m_attack.m_spawnOnHitChance + ")" : "-")
                + ", heavy spawn "
                + (sourceShared.m_secondaryAttack != null ? Name(sourceShared.m_secondaryAttack.m_spawnOnHit) + " (" + sourceShared.m_secondaryAttack.m_spawnOnHitChance + ")" : "-"));
        }

        /// <summary>
        /// Uses Unity's null test, so a destroyed object also logs as "none".
        /// </summary>
        private static string Name(UnityEngine.Object o)
        {
            return o != null ? o.name : "none";
        }

        // Copy an attack's "how a hit is delivered" rules (skill / special hit / destructible reset / harvest / pickaxe
        // flags) from the source onto the copy, so a mace hits enemies and every object type. The damage the config
        // sets on the copy is not touched.
        private static void CopyHitRules(Attack from, Attack to)
        {
            // Nothing to write into; the source is irrelevant then.
            if (to == null) return;
            if (from != null)
            {
                to.m_skillHitType = from.m_skillHitType;
                to.m_specialHitSkill = from.m_specialHitSkill;
                to.m_specialHitType = from.m_specialHitType;
                to.m_resetChainIfHit = from.m_resetChainIfHit;
                to.m_lowerDamagePerHit = from.m_lowerDamagePerHit;
                to.m_pickaxeSpecial = from.m_pickaxeSpecial;
                to.m_harvest = from.m_harvest;
            }
            else
            {
                // Fallback for a missing source: clears the special-hit, destructible-reset,
                // pickaxe and harvest rules, while m_skillHitType and m_lowerDamagePerHit keep the
                // base prefab's values.
                to.m_specialHitSkill = Skills.SkillType.None;
                to.m_specialHitType = DestructibleType.None;
                to.m_resetChainIfHit = DestructibleType.None;
                to.m_pickaxeSpecial = false;
                to.m_harvest = false;
            }
        }

        // Copy the recipe of an existing item: the resources (amounts) and where it can be crafted
        private static bool TryCopyRecipe(string itemName, out RequirementConfig[] reqs, out string station, out int level)
        {
            // Defaults for the false result; the caller ignores them in that case.
            reqs = null;
            station = null;
            level = 1;

            ObjectDB odb = ObjectDB.instance;
            // Before the object database exists there is nothing to copy from.
            if (odb == null || odb.m_recipes == null)
                return false;

            foreach (var rec in odb.m_recipes)
            {
                // Matches the recipe by the produced item's prefab name, as ItemName is given.
                if (rec == null || rec.m_item == null || rec.m_item.name != itemName)
                    continue;
                // A recipe for the item without resources is skipped and the search continues with
                // later recipes.
                if (rec.m_resources == null || rec.m_resources.Length == 0)
                    continue;

                var list = new System.Collections.Generic.List<RequirementConfig>();
                foreach (var req in rec.m_resources)
                {
                    if (req == null || req.m_resItem == null) continue;
                    // Resources are carried over by prefab name with their base and per-level
                    // amounts.
                    list.Add(new RequirementConfig(req.m_resItem.name, req.m_amount, req.m_amountPerLevel, true));
                }
                // A matching recipe whose resources all lack an item, or that has no crafting
                // station, ends the search with false instead of trying later recipes.
                if (list.Count == 0 || rec.m_craftingStation == null)
                    return false;

                reqs = list.ToArray();
                station = rec.m_craftingStation.name;
                level = rec.m_minStationLevel;
                return true;
            }
            return false;
        }

        private void ApplyIcon(ItemDrop.ItemData.SharedData shared)
        {
            try
            {
                Texture2D texture;
                // An empty icon name skips the file lookup and goes straight to the fallback
                // decision.
                Stream stream = string.IsNullOrEmpty(_iconFile.Value) ? null : OpenAsset(_iconFile.Value);
                if (stream != null)
                {
                    texture = AxeGeometry.LoadTexture(stream, _iconFile.Value);
                    WeaponRegistry.Verbose("using custom inventory icon " + _iconFile.Value);
                }
                else
                {
                    // Without the built-in fallback the base prefab's icon stays untouched.
                    if (!_def.UseBuiltInFallback)
                    {
                        WeaponRegistry.Verbose(_def.DisplayName + ": no custom icon file, keeping the vanilla icon");
                        return;
                    }
                    // The built-in pixel data must fill exactly 128 × 128 × 4 = 65,536 bytes for
                    // RGBA32 without mipmaps; if Unity rejects it, the catch keeps the vanilla
                    // icon.
                    const int size = 128;
                    texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
                    texture.name = _def.PrefabName + "_icon";
                    texture.LoadRawTextureData(AxeIconData.Pixels());
                    texture.filterMode = FilterMode.Bilinear;
                    texture.wrapMode = TextureWrapMode.Clamp;
                    texture.Apply();
                }

                // The sprite covers the whole texture with a centred pivot, whatever size a loaded
                // icon file has.
                Sprite icon = Sprite.Create(texture,
                    new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                icon.name = _def.PrefabName + "_icon";
                // Replaces the whole icon array with this single sprite.
                shared.m_icons = new Sprite[] { icon };
            }
            catch (Exception ex)
            {
                WeaponRegistry.Log("could not set the inventory icon, keeping the vanilla one: " + ex.Message);
            }
        }

        private static string PluginDir()
        {
            // The folder holding the plugin assembly, where loose asset files are looked up first.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        private static Stream OpenAsset(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return null;

            // A loose file next to the plugin wins over an embedded resource with the same name.
            string path = Path.Combine(PluginDir(), fileName);
            if (File.Exists(path))
                return File.OpenRead(path);

            Assembly asm = Assembly.GetExecutingAssembly();
            // Only the bare file name is matched, case-insensitively; for example "models/axe.obj"
            // becomes "axe.obj" and matches a resource named exactly that or ending in ".axe.obj".
            // The caller owns the returned stream.
            string want = Path.GetFileName(fileName);
            foreach (string name in asm.GetManifestResourceNames())
            {
                if (name.Equals(want, StringComparison.OrdinalIgnoreCase) ||
                    name.EndsWith("." + want, StringComparison.OrdinalIgnoreCase))
                    return asm.GetManifestResourceStream(name);
            }
            return null;
        }

        private static bool HasAsset(string fileName)
        {
            // Opens and disposes the stream only to learn whether the asset exists.
            Stream stream = OpenAsset(fileName);
            if (stream == null) return false;
            stream.Dispose();
            return true;
        }

        private AxeGeometry BuildGeometry()
        {
            // Fixed true in BindModel, so the file lookup is always attempted first.
            if (_objEnabled.Value)
            {
                try
                {
                    Stream stream = OpenAsset(_objFile.Value);
                    if (stream != null)
                    {
                        AxeGeometry geom;
                        // The model stream is closed after parsing; texture streams are passed to
                        // AxeGeometry.LoadTexture.
                        using (stream)
                        {
                            // Scale and grip height are read from the config here, which is why a
                            // reload rebuilds the geometry to pick up new values.
                            geom = AxeGeometry.FromObj(stream, _objFile.Value,
                                _objScale.Value, _objGripHeight.Value);
                        }
                        // A missing texture is not an error; the model keeps its color palette and
                        // loading continues.
                        Stream tex = OpenAsset(_objTexture.Value);
                        if (tex != null)
                        {
                            geom.Texture = AxeGeometry.LoadTexture(tex, _objTexture.Value);
                            geom.Description += " with texture " + _objTexture.Value;
                        }
                        else
                        {
                            WeaponRegistry.Log("texture '" + _objTexture.Value + "' not found, using the color palette");
                        }
                        // The glow is optional and is skipped silently when absent, including when
                        // its name is empty.
                        Stream emission = OpenAsset(_objEmission.Value);
                        if (emission != null)
                        {
                            geom.Emission = AxeGeometry.LoadTexture(emission, _objEmission.Value);
                            geom.Description += " and glow " + _objEmission.Value;
                        }
                        WeaponRegistry.Log(_def.DisplayName + ": using custom " + geom.Description);
                        return geom;
                    }
                    WeaponRegistry.Log(_def.DisplayName + ": model '" + _objFile.Value
                        + "' not found, using the built-in model");
                }
                catch (Exception ex)
                {
                    WeaponRegistry.Log(_def.DisplayName + ": could not load the custom model, using the built-in one: " + ex.Message);
                }
            }

            // Returning null makes Register keep the base prefab's meshes and leaves _geom null.
            if (!_def.UseBuiltInFallback)
            {
                WeaponRegistry.Log(_def.DisplayName + ": no custom model available, keeping the look of " + _def.BasePrefab);
                return null;
            }
            return AxeGeometry.BuiltIn();
        }

        private Vector3 StaticEuler()
        {
            // The base rotation is fixed at zero on every axis by BindModel.
            return new Vector3(_modelRotX.Value, _modelRotY.Value, _modelRotZ.Value);
        }

        private void FillStaticMesh(Mesh mesh)
        {
            AxeModel.FillStatic(mesh, _geom, _modelScale.Value, StaticEuler());
        }

        private void FillAlignedMesh(Mesh mesh, Bounds target)
        {
            // Filled like the static mesh first, then refitted into the original renderer's bounds
            // with the holster turn and offset applied.
            AxeModel.FillStatic(mesh, _geom, _modelScale.Value, StaticEuler());
            AxeModel.Realign(mesh, target,
                new Vector3(_holsterRotX.Value, _holsterRotY.Value, _holsterRotZ.Value),
                new Vector3(_holsterOffX.Value, _holsterOffY.Value, _holsterOffZ.Value));
        }

        private void ApplyStaticModel(GameObject prefab)
        {
            // Dropped and displayed models sit under the prefab's "attach" child; without it only
            // the in-hand swap can happen.
            Transform attach = prefab.transform.Find("attach");
            if (attach == null)
            {
                WeaponRegistry.Log("no 'attach' object found, dropped model not replaced");
                return;
            }

            int count = 0;
            // Inactive children are included so every variant under "attach" gets the new model.
            var filters = attach.GetComponentsInChildren<MeshFilter>(true);
            foreach (MeshFilter filter in filters)
            {
                var renderer = filter.GetComponent<MeshRenderer>();
                if (renderer == null) continue;

                // The material is built once from the first renderer found and then shared by all
                // renderers, including the in-hand one.
                if (_mat == null)
                    _mat = AxeModel.BuildMaterial(renderer.sharedMaterial, _geom, _def.PrefabName + "_mat", _emissionIntensity.Value);

                Mesh original = filter.sharedMesh;
                // A mesh with a near-zero size, under about 0.001 m across its diagonal, has no
                // usable bounds to fit to, so it gets the shared static mesh instead.
                if (_def.AlignHolster && original != null && original.bounds.size.sqrMagnitude > 1e-6f)
                {
                    // Fit the model to this renderer's original bounds, so it is drawn where the original mesh was.
                    var target = original.bounds;
                    WeaponRegistry.Verbose("base mesh '" + filter.name + "': center " + target.center + ", size " + target.size);
                    var aligned = new Mesh();
                    // The running count gives each aligned mesh a unique name.
                    aligned.name = _def.PrefabName + "_holster" + _alignedMeshes.Count;
                    FillAlignedMesh(aligned, target);
                    // Mesh and target are added together so their indexes stay matched for
                    // OnConfigReloaded.
                    _alignedMeshes.Add(aligned);
                    _alignedTargets.Add(target);
                    filter.sharedMesh = aligned;
                }
                else
                {
                    // One static mesh serves every unaligned renderer, so it is built on first
                    // need only.
                    if (_staticMesh == null)
                    {
                        _staticMesh = new Mesh();
                        _staticMesh.name = _def.PrefabName + "_axe";
                        FillStaticMesh(_staticMesh);
                    }
                    filter.sharedMesh = _staticMesh;
                }
                // Every material slot is replaced by the single shared material.
                renderer.sharedMaterials = new Material[] { _mat };
                count++;
            }
            WeaponRegistry.Verbose("replaced " + count + " dropped/displayed model(s) under 'attach'");
        }

        private void ApplyInHandModel(GameObject prefab)
        {
            // Only the first skinned renderer, inactive ones included, is treated as the in-hand
            // model.
            SkinnedMeshRenderer renderer = prefab.GetComponentInChildren<SkinnedMeshRenderer>(true);
            if (renderer == null || renderer.sharedMesh == null)
            {
                WeaponRegistry.Log("no skinned axe model found, in-hand model not replaced");
                return;
            }

            // Reset so a second call does not keep indexes from an earlier mesh.
            _rightBone = -1;
            _leftBone = -1;
            Transform[] bones = renderer.bones;
            for (int i = 0; i < bones.Length; i++)
            {
                if (bones[i] == null) continue;
                // Both hands are found by exact bone name; a later bone with the same name
                // overwrites the earlier index.
                if (bones[i].name == "RightHand") _rightBone = i;
                else if (bones[i].name == "LeftHand") _leftBone = i;
            }

            // Both hands are needed because the hand mesh places a copy on each.
            if (_rightBone < 0 || _leftBone < 0)
            {
                WeaponRegistry.Log("hand bones not found, in-hand model not replaced");
                return;
            }

            try
            {
                // A read failure ends the swap before anything on the renderer is changed.
                _bindposes = renderer.sharedMesh.bindposes;
            }
            catch (Exception ex)
            {
                WeaponRegistry.Log("could not read bind poses, in-hand model not replaced: " + ex.Message);
                return;
            }

            // Built here only when ApplyStaticModel found no renderer to build it from.
            if (_mat == null)
                _mat = AxeModel.BuildMaterial(renderer.sharedMaterial, _geom, _def.PrefabName + "_mat", _emissionIntensity.Value);

            _handMesh = new Mesh();
            _handMesh.name = _def.PrefabName + "_hands";
            // Needs _bindposes and both bone indexes set above, so this order must stay.
            FillHandMesh();

            renderer.sharedMesh = _handMesh;
            renderer.sharedMaterials = new Material[] { _mat };
            WeaponRegistry.Verbose("replaced the in-hand model (right bone " + _rightBone + ", left bone " + _leftBone + ")");
        }

        private void FillHandMesh()
        {
            // Hand rotation and offset are read from the config each time, so a reload re-places
            // the model in both hands.
            AxeModel.FillHand(_handMesh, _bindposes, _rightBone, _leftBone, _geom, _modelScale.Value,
                new Vector3(_handRotX.Value, _handRotY.Value, _handRotZ.Value),
                new Vector3(_handOffX.Value, _handOffY.Value, _handOffZ.Value));
        }

        // Called on a config reload: rebuild geometry and refit meshes from the fixed base meshes.
        internal void OnConfigReloaded()
        {
            // Nothing was built in Register, so there are no meshes to refill.
            if (_geom == null) return;

            AxeGeometry old = _geom;
            // Re-reads the files together with the current scale, grip and emission names.
            AxeGeometry fresh = BuildGeometry();
            // If the new load gives nothing, the old geometry and meshes stay as they are.
            if (fresh == null) return;
            _geom = fresh;

            // New textures go onto the shared material before the old ones are destroyed, so the
            // material never points at a destroyed texture.
            if (_mat != null)
                AxeModel.ApplyTextures(_mat, _geom, _emissionIntensity.Value);
            // Old textures are destroyed only when replaced, since a geometry may reuse the same
            // object.
            if (old.Texture != null && old.Texture != _geom.Texture)
                UnityEngine.Object.Destroy(old.Texture);
            if (old.Emission != null && old.Emission != _geom.Emission)
                UnityEngine.Object.Destroy(old.Emission);

            // Meshes are refilled in place, so every renderer already using them shows the change
            // without being reassigned.
            if (_staticMesh != null)
                FillStaticMesh(_staticMesh);
            // Each aligned mesh is refitted to its stored original bounds with the current holster
            // values.
            for (int i = 0; i < _alignedMeshes.Count; i++)
                FillAlignedMesh(_alignedMeshes[i], _alignedTargets[i]);
            if (_handMesh != null)
            {
                FillHandMesh();
                // Force a skinned renderer to notice the changed mesh
                foreach (SkinnedMeshRenderer r in UnityEngine.Object.FindObjectsOfType<SkinnedMeshRenderer>())
                {
                    // Setting null then the same mesh again makes a renderer that already uses the
                    // hand mesh pick up its new data.
                    if (r.sharedMesh != _handMesh) continue;
                    r.sharedMesh = null;
                    r.sharedMesh = _handMesh;
                }
            }

            WeaponRegistry.Verbose(_def.DisplayName + ": config reloaded, models updated");
        }
    }
}
