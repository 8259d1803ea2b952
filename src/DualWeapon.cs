/*
 * Builds one extra game item from a WeaponDef and keeps it in step with its config file. The
 * constructor binds config entries for the stats and the model. Anything the def leaves out
 * becomes a fixed value or null, and later steps skip null settings so the base prefab keeps its
 * own numbers. Register copies the base prefab into a Jotunn CustomItem, writes the stats into its
 * shared item data, swaps the icon, registers the item, and then replaces the dropped and in-hand
 * models. The geometry, material, meshes and bone indices stay in fields, so OnConfigReloaded can
 * refill the same meshes in place. That only works after Register has built a geometry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace DualWeapons
{
    // One extra weapon taken from a BepInEx config file: its stats, its model and its recipe.
    internal sealed class DualWeapon
    {
        /// <summary>
        /// The defaults for every config entry, and every choice the config cannot change, come
        /// from this definition for the item's whole life: base prefab, fallback, block and
        /// animation flags.
        /// </summary>
        private readonly WeaponDef _def;

        // Stats. A value defined in the config file gets its own setting, a value left empty
        // does not.
        private Opt<float> _slash, _slashPerLevel, _chop, _chopPerLevel, _poison, _poisonPerLevel;
        /// <summary>
        /// Damage fills each pair: the first field is the quality 1 value and the second is the
        /// per-upgrade part. Both are never null, because Damage falls back to fixed values.
        /// </summary>
        private Opt<float> _pierce, _pierceLevel, _fire, _fireLevel, _frost, _frostLevel;
        private Opt<float> _spirit, _spiritLevel, _lightning, _lightningLevel, _blunt, _bluntLevel;
        /// <summary>
        /// _blockArmor and _blockForcePerLevel stay null when KeepBaseBlock is set. _blockForce and
        /// _parryBonus are null when Optional leaves them out. ApplyStats checks each one before
        /// writing, so null keeps the base prefab's value.
        /// </summary>
        private Opt<float> _backstab, _durability, _blockArmor, _blockForce, _blockForcePerLevel, _parryBonus;

        // The heavy attack: whatever it deals, when it is not set it uses the normal damage.
        private Opt<float> _heavyBlunt, _heavyBluntLevel, _heavySlash, _heavySlashLevel;
        private Opt<float> _heavyPierce, _heavyPierceLevel;
        private Opt<float> _heavyPoison, _heavyPoisonLevel;
        /// <summary>
        /// Only the quality 1 values count here. A heavy attack with 0 base damage and 5 per level
        /// is treated as having no heavy damage, and ApplyStats then leaves the base heavy attack
        /// as it is.
        /// </summary>
        private bool HasHeavyDamage
        {
            get
            {
                // Heavy lightning, fire and the other types are not part of the check, because
                // only these four heavy types have settings.
                return _heavyBlunt.Value > 0f || _heavySlash.Value > 0f
                    || _heavyPierce.Value > 0f || _heavyPoison.Value > 0f;
            }
        }

        // Knockback and stagger of the two attacks, and the stamina cost of a swing.
        private Opt<float> _knockback, _secondaryForce, _staggerPrimary, _staggerSecondary;
        /// <summary>
        /// Each of these is null unless the def gives a value, and null keeps the base attack's
        /// number.
        /// </summary>
        private Opt<float> _attackStamina, _secondaryStamina;

        // The model.
        private Opt<bool> _useCustomModel, _useCustomIcon, _useCustomInHand, _objEnabled;
        /// <summary>
        /// BindModel makes all of these fixed values from the def, so none of them appears in the
        /// config file.
        /// </summary>
        private Opt<string> _iconFile, _objFile, _objTexture, _objEmission;
        private Opt<float> _modelScale, _modelRotX, _modelRotY, _modelRotZ;
        private Opt<float> _holsterRotX, _holsterRotY, _holsterRotZ, _holsterOffX, _holsterOffY, _holsterOffZ;
        private Opt<float> _handOffX, _handOffY, _handOffZ, _handRotX, _handRotY, _handRotZ;
        /// <summary>
        /// Only bound for items that bend with the wrist. FillHandMesh uses 0.04 for each when they
        /// are null.
        /// </summary>
        private Opt<float> _wristFront, _wristBack;
        /// <summary>
        /// _objScale and _objGripHeight feed the model parser, so a change to them needs
        /// BuildGeometry to run again, which OnConfigReloaded does.
        /// </summary>
        private Opt<float> _objScale, _objGripHeight, _emissionIntensity;

        // Built once the model file is found and kept so the settings can be re-read without a restart.
        private AxeGeometry _geom;
        /// <summary>
        /// One mesh shared by every plain renderer under 'attach'. It is created on first use and
        /// refilled in place on reload, so all those renderers update at once.
        /// </summary>
        private Mesh _staticMesh;
        private Mesh _handMesh;
        private Material _mat;
        /// <summary>
        /// Indices into the base skinned renderer's bones array, where -1 means not found. They are
        /// paired with _bindposes, the bind poses read from the base mesh before it is replaced.
        /// </summary>
        private int _rightBone = -1, _leftBone = -1, _rightArm = -1, _leftArm = -1;
        private Matrix4x4[] _bindposes;
        /// <summary>
        /// Parallel lists: aligned mesh i was fitted to target bounds i. A reload refits each mesh
        /// to its own target, so the two lists must grow together.
        /// </summary>
        private readonly List<Mesh> _alignedMeshes = new List<Mesh>();
        private readonly List<Bounds> _alignedTargets = new List<Bounds>();

        /// <summary>
        /// Only binds config entries. Nothing touches the game until Register runs.
        /// </summary>
        internal DualWeapon(ConfigFile cfg, WeaponDef def)
        {
            _def = def;
            BindStats(cfg, def);
            BindModel(cfg, def);
        }

        // A damage value with its extra per-upgrade part, read from the config unless it is left out.
        private static void Damage(ConfigFile cfg, string section, string name, float value, float perLevel,
            out Opt<float> main, out Opt<float> level)
        {
            // A pair gets config entries when either part is positive. For example, Fire 0 with
            // FireLevel 2 still gets both "Fire" and "FirePerLevel".
            if (value > 0f || perLevel > 0f)
            {
                main = Settings.Bind(cfg, section, name, value, name + " damage at quality 1.");
                level = Settings.Bind(cfg, section, name + "PerLevel", perLevel,
                    "Extra " + name + " damage per upgrade level.");
            }
            else
            {
                // When both parts are zero or less, the def's numbers are kept as fixed values, no
                // entry is written, and ApplyStats writes them as they are.
                main = Settings.Fixed(value);
                level = Settings.Fixed(perLevel);
            }
        }

        // A single optional value: when it is left out the whole block of the game is not changed.
        private static Opt<float> Optional(ConfigFile cfg, string section, string key,
            float value, string description, bool defined)
        {
            // Returns null rather than a fixed value, so a caller can tell "not given" apart from
            // a given zero.
            return defined ? Settings.Bind(cfg, section, key, value, description) : null;
        }

        private void BindStats(ConfigFile cfg, WeaponDef def)
        {
            // Every stat entry goes in the section named by the def's key.
            string s = def.Key;
            Damage(cfg, s, "Blunt", def.Blunt, def.BluntPerLevel, out _blunt, out _bluntLevel);
            Damage(cfg, s, "Slash", def.Slash, def.SlashPerLevel, out _slash, out _slashPerLevel);
            Damage(cfg, s, "Chop", def.Chop, def.ChopPerLevel, out _chop, out _chopPerLevel);
            Damage(cfg, s, "Pierce", def.Pierce, def.PierceLevel, out _pierce, out _pierceLevel);
            Damage(cfg, s, "Fire", def.Fire, def.FireLevel, out _fire, out _fireLevel);
            Damage(cfg, s, "Frost", def.Frost, def.FrostLevel, out _frost, out _frostLevel);
            Damage(cfg, s, "Lightning", def.Lightning, def.LightningLevel, out _lightning, out _lightningLevel);
            Damage(cfg, s, "Poison", def.Poison, def.PoisonPerLevel, out _poison, out _poisonPerLevel);
            Damage(cfg, s, "Spirit", def.Spirit, def.SpiritLevel, out _spirit, out _spiritLevel);
            // A backstab of zero or less becomes a fixed 0. ApplyStats only writes positive
            // values, so the base prefab's backstab bonus stays.
            _backstab = def.BackstabBonus > 0f
                ? Settings.Bind(cfg, s, "BackstabBonus", def.BackstabBonus, "Backstab damage multiplier.")
                : Settings.Fixed(0f);
            // Durability always gets an entry, even when the def's value is zero.
            _durability = Settings.Bind(cfg, s, "Durability", def.Durability, "Durability at quality 1.");
            // The blocking numbers of a block weapon stay as they are unless they are given.
            if (!def.KeepBaseBlock)
            {
                _blockArmor = Settings.Bind(cfg, s, "BlockArmor", def.BlockArmor,
                    "Block armor (how much damage a block absorbs). Does not change with upgrades.");
                _blockForcePerLevel = Settings.Bind(cfg, s, "BlockForcePerLevel", def.BlockForcePerLevel,
                    "Extra block force per upgrade level.");
            }
            // With the base block replaced, block force and parry bonus always get entries. With
            // KeepBaseBlock they only get one when the def gives a positive value.
            _blockForce = Optional(cfg, s, "BlockForce", def.BlockForce, "Block force at quality 1.", !def.KeepBaseBlock || def.BlockForce > 0f);
            _parryBonus = Optional(cfg, s, "ParryBonus", def.ParryBonus, "Parry bonus multiplier.", !def.KeepBaseBlock || def.ParryBonus > 0f);
            _knockback = Optional(cfg, s, "Knockback", def.Knockback, "Knockback of the weapon.", def.Knockback > 0f);
            // The test is >= 0 because 0 is a valid choice here that turns the heavy knockback
            // off. Only a negative def value leaves the entry out.
            _secondaryForce = Optional(cfg, s, "HeavyAttackKnockbackMultiplier", def.SecondaryForceMultiplier,
                "Knockback multiplier of the heavy attack (0 = no knockback).", def.SecondaryForceMultiplier >= 0f);
            _staggerPrimary = Optional(cfg, s, "Stagger", def.StaggerPrimary,
                "Stagger of the normal attack at quality 1 (the tooltip number: physical + lightning damage x multipliers).",
                def.StaggerPrimary > 0f);
            _staggerSecondary = Optional(cfg, s, "HeavyAttackStagger", def.StaggerSecondary,
                "Stagger of the heavy attack at quality 1.", def.StaggerSecondary > 0f);
            // These four calls bind keys such as "HeavyAttackBlunt" and
            // "HeavyAttackBluntPerLevel", by the same either-part-positive rule as the normal
            // damage.
            Damage(cfg, s, "HeavyAttackBlunt", def.HeavyBlunt, def.HeavyBluntPerLevel, out _heavyBlunt, out _heavyBluntLevel);
            Damage(cfg, s, "HeavyAttackSlash", def.HeavySlash, def.HeavySlashPerLevel, out _heavySlash, out _heavySlashLevel);
            Damage(cfg, s, "HeavyAttackPierce", def.HeavyPierce, def.HeavyPiercePerLevel, out _heavyPierce, out _heavyPierceLevel);
            Damage(cfg, s, "HeavyAttackPoison", def.HeavyPoison, def.HeavyPoisonPerLevel, out _heavyPoison, out _heavyPoisonLevel);
            // The cost of one swing, set only when the item needs more or less than the
            // base weapon it was built on.
            _attackStamina = Optional(cfg, s, "AttackStamina", def.AttackStamina, "Stamina used per normal swing.", def.AttackStamina > 0f);
            _secondaryStamina = Optional(cfg, s, "HeavyAttackStamina", def.SecondaryStamina, "Stamina used by the heavy (secondary) attack.", def.SecondaryStamina > 0f);
        }

        private void BindModel(ConfigFile cfg, WeaponDef def)
        {
            // Model entries and hand-placement entries go in two sections, "<Key> Model" and
            // "<Key> Hand".
            string m = def.Key + " Model";
            string h = def.Key + " Hand";
            // The switches are fixed to on, so Register always tries the custom icon and model.
            // Whether anything is replaced then depends on the files being found and on
            // UseBuiltInFallback.
            _useCustomIcon = Settings.Fixed(true);
            _useCustomModel = Settings.Fixed(true);
            _useCustomInHand = Settings.Fixed(true);
            _objEnabled = Settings.Fixed(true);
            _iconFile = Settings.Fixed(def.IconFile);
            _objFile = Settings.Fixed(def.ModelFile);
            _objTexture = Settings.Fixed(def.TextureFile);
            _objEmission = Settings.Fixed(def.EmissionFile ?? "");
            // The static scale and turn are fixed at identity. ModelScale in the config maps to
            // _objScale, not to this field.
            _modelScale = Settings.Fixed(1f);
            _modelRotX = Settings.Fixed(0f);
            _modelRotY = Settings.Fixed(0f);
            _modelRotZ = Settings.Fixed(0f);
            _objScale = Settings.Bind(cfg, m, "ModelScale", def.ModelScale,
                "Converts the model's units to game meters (a 1.2 unit tall model at 0.5 becomes 0.6 m).",
                new AcceptableValueRange<float>(0.05f, 5f));
            _objGripHeight = Settings.Bind(cfg, m, "GripHeight", def.GripHeight,
                "Where the hand holds the model: 0 = bottom end, 1 = top of the model.",
                new AcceptableValueRange<float>(0f, 1f));
            // The glow strength only gets an entry when the def names a glow texture. Otherwise it
            // is a fixed value.
            _emissionIntensity = string.IsNullOrEmpty(def.EmissionFile)
                ? Settings.Fixed(def.EmissionIntensity)
                : Settings.Bind(cfg, m, "EmissionIntensity", def.EmissionIntensity,
                    "How strongly the glow texture shines.",
                    new AcceptableValueRange<float>(0f, 10f));

            // The turn and shift of the dropped and stored model, settable only for aligned models.
            if (def.AlignHolster)
            {
                // Realign applies these turns and shifts after the model has been fitted to the
                // base mesh's bounds, so they are corrections on top of that fit.
                _holsterRotX = Settings.Bind(cfg, m, "HolsterRotationX", def.HolsterRotation.x, "Extra turn of the holstered / dropped model around the X axis (degrees).");
                _holsterRotY = Settings.Bind(cfg, m, "HolsterRotationY", def.HolsterRotation.y, "Extra turn of the holstered / dropped model around the Y axis (degrees).");
                _holsterRotZ = Settings.Bind(cfg, m, "HolsterRotationZ", def.HolsterRotation.z, "Extra turn of the holstered / dropped model around the Z axis (degrees).");
                _holsterOffX = Settings.Bind(cfg, m, "HolsterOffsetX", def.HolsterOffset.x, "Move the holstered / dropped model along X, in meters.");
                _holsterOffY = Settings.Bind(cfg, m, "HolsterOffsetY", def.HolsterOffset.y, "Move the holstered / dropped model along Y, in meters.");
                _holsterOffZ = Settings.Bind(cfg, m, "HolsterOffsetZ", def.HolsterOffset.z, "Move the holstered / dropped model along Z, in meters.");
            }
            else
            {
                // One fixed object is shared by three fields. This works because fixed values are
                // only read.
                _holsterRotX = _holsterRotY = _holsterRotZ = Settings.Fixed(0f);
                _holsterOffX = _holsterOffY = _holsterOffZ = Settings.Fixed(0f);
            }

            // HasAsset opens the file, plain or .gz, and disposes it at once just to test that it
            // exists. _objEnabled is always true, so the default hand placement depends only on
            // whether the model file is present at bind time.
            bool usesModel = _objEnabled.Value && HasAsset(_objFile.Value);
            // The custom model and the built-in model are gripped differently, so each has its own
            // default offset and rotation.
            Vector3 defaultOffset = usesModel ? def.HandOffset : def.HandOffsetBuiltIn;
            Vector3 defaultRot = usesModel ? def.HandRotation : def.HandRotationBuiltIn;
            _handOffX = Settings.Bind(cfg, h, "OffsetX", defaultOffset.x, "Slide the weapon along its handle through the fist, in meters (right hand; the left hand mirrors it).");
            _handOffY = Settings.Bind(cfg, h, "OffsetY", defaultOffset.y, "Move the weapon from the wrist toward the fingertips, in meters.");
            _handOffZ = Settings.Bind(cfg, h, "OffsetZ", defaultOffset.z, "Move the weapon toward or away from the palm, in meters.");
            _handRotX = Settings.Bind(cfg, h, "RotationX", defaultRot.x, "Spin the weapon around its own handle (degrees). Turns the blade to face another way.");
            _handRotY = Settings.Bind(cfg, h, "RotationY", defaultRot.y, "Rotate the weapon around the arm direction (degrees).");
            _handRotZ = Settings.Bind(cfg, h, "RotationZ", defaultRot.z, "Tilt the weapon toward or away from the fingers (degrees).");
            // The two wrist entries exist only for items that bend with the wrist.
            if (def.BendWithWrist)
            {
                _wristFront = Settings.Bind(cfg, h, "WristBendFront", def.WristBendFront,
                    "Gauntlets: from this far past the wrist joint toward the fingers (meters) the model follows only the hand.");
                _wristBack = Settings.Bind(cfg, h, "WristBendBack", def.WristBendBack,
                    "Gauntlets: from this far behind the wrist joint toward the elbow (meters) the model follows only the forearm. Between the two it bends smoothly; a wider gap bends softer and keeps the texture from pinching.");
            }
        }

        /// <summary>
        /// Needs ObjectDB.instance for the recipe copy and the Jotunn prefab cache for mace, class
        /// and hit-effect copies. Without them it falls back to the built-in recipe and logs what
        /// could not be found.
        /// </summary>
        internal void Register()
        {
            // The recipe may be copied from an existing item; otherwise the built-in one is used.
            string station = _def.Station;
            int level = _def.MinStationLevel;
            RequirementConfig[] reqs = _def.Requirements;
            // For example, with KeepOwnRequirements set, reqs stays the def's list, while the
            // station and its level still come from the copied recipe.
            if (!string.IsNullOrEmpty(_def.CopyRecipeFrom))
            {
                RequirementConfig[] copied;
                string copiedStation;
                int copiedLevel;
                if (TryCopyRecipe(_def.CopyRecipeFrom, out copied, out copiedStation, out copiedLevel))
                {
                    // An item can keep its OWN ingredients while still using the recipe's station.
                    if (!_def.KeepOwnRequirements)
                    {
                        reqs = copied;
                    }
                    station = copiedStation;
                    level = copiedLevel;
                    string what = _def.KeepOwnRequirements ? "crafting station" : "recipe";
                    WeaponRegistry.Log(_def.DisplayName + ": " + what + " copied from " + _def.CopyRecipeFrom
                        + " (" + station + " level " + level + ")");
                }
                else
                {
                    // Both station and level remain the def's own values here.
                    WeaponRegistry.Log(_def.DisplayName + ": could not read the recipe of " + _def.CopyRecipeFrom
                        + ", using the built-in recipe instead");
                }
            }

            var config = new ItemConfig
            {
                Name = _def.DisplayName,
                Description = _def.Description,
                CraftingStation = station,
                MinStationLevel = level,
                Requirements = reqs
            };

            // Jotunn copies BasePrefab under PrefabName. Every later change edits that copy, not
            // the base item.
            var item = new CustomItem(_def.PrefabName, _def.BasePrefab, config);
            // The shared data is edited in place, so the stats and the icon are on the item before
            // it is handed to ItemManager.
            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
            ApplyStats(shared);
            if (_useCustomIcon.Value)
            {
                ApplyIcon(shared);
            }

            ItemManager.Instance.AddItem(item);
            // Other registries in the program are keyed by the prefab name. They add the mace
            // combo, the flat station level and upgrade routes.
            if (_def.DualMaceAnimations)
            {
                MaceAnimations.AddItem(_def.PrefabName);
            }
            if (_def.FlatStationLevel)
            {
                WeaponRegistry.FlatLevelItems.Add(_def.PrefabName);
            }
            if (!string.IsNullOrEmpty(_def.UpgraderFrom) || !string.IsNullOrEmpty(_def.UpgraderItem))
            {
                Upgraders.Add(_def.PrefabName, _def.UpgraderFrom, _def.UpgraderItem);
            }

            // Writes the base prefab's transform tree to the log, which helps find the 'attach'
            // and skinned-renderer objects used below.
            if (WeaponRegistry.LogHierarchy)
            {
                Jotunn.Logger.LogInfo("[DualWeapons] Hierarchy of " + _def.BasePrefab + ":");
                WeaponRegistry.Dump(item.ItemDrop.transform, 0);
            }

            if (_useCustomModel.Value)
            {
                // _geom stays null when no model could be built. OnConfigReloaded uses that to do
                // nothing for this item.
                _geom = BuildGeometry();
                if (_geom != null)
                {
                    ApplyStaticModel(item.ItemDrop.gameObject);
                    if (_useCustomInHand.Value)
                    {
                        ApplyInHandModel(item.ItemDrop.gameObject);
                    }
                }
            }
        }

        private void ApplyStats(ItemDrop.ItemData.SharedData shared)
        {
            // The damage set is built fresh, so every type not listed here, pickaxe for example,
            // becomes zero regardless of the base prefab.
            shared.m_damages = new HitData.DamageTypes { m_blunt = _blunt.Value, m_slash = _slash.Value, m_chop = _chop.Value, m_pierce = _pierce.Value,
                m_fire = _fire.Value, m_frost = _frost.Value, m_lightning = _lightning.Value, m_poison = _poison.Value, m_spirit = _spirit.Value };
            shared.m_damagesPerLevel = new HitData.DamageTypes { m_blunt = _bluntLevel.Value, m_slash = _slashPerLevel.Value, m_chop = _chopPerLevel.Value, m_pierce = _pierceLevel.Value,
                m_fire = _fireLevel.Value, m_frost = _frostLevel.Value, m_lightning = _lightningLevel.Value, m_poison = _poisonPerLevel.Value, m_spirit = _spiritLevel.Value };
            // Only a positive backstab is written. Otherwise the base prefab's bonus stays.
            if (_backstab.Value > 0f)
            {
                shared.m_backstabBonus = _backstab.Value;
            }
            shared.m_maxDurability = _durability.Value;
            // Durability per level comes straight from the def and has no config entry. Zero or
            // less keeps the base value.
            if (_def.DurabilityPerLevel > 0f)
            {
                shared.m_durabilityPerLevel = _def.DurabilityPerLevel;
            }
            if (!_def.KeepBaseBlock)
            {
                // Block armor is set flat: its per-level growth is zeroed, while block force still
                // grows per level.
                shared.m_blockPower = _blockArmor.Value;
                shared.m_blockPowerPerLevel = 0f;
                shared.m_deflectionForcePerLevel = _blockForcePerLevel.Value;
            }
            if (_blockForce != null)
            {
                shared.m_deflectionForce = _blockForce.Value;
            }
            if (_parryBonus != null)
            {
                shared.m_timedBlockBonus = _parryBonus.Value;
            }
            // The knockback of the item's hits.
            if (_knockback != null)
            {
                shared.m_attackForce = _knockback.Value;
            }
            // The knockback multiplier of the heavy attack.
            if (_secondaryForce != null && shared.m_secondaryAttack != null)
            {
                shared.m_secondaryAttack.m_forceMultiplier = _secondaryForce.Value;
            }
            // Stagger is how far a hit moves its target at all, separate from how hard it hits. The
            // configured number is the tooltip value, so it is divided by the damage it is based on.
            float normalMain = _blunt.Value + _slash.Value + _pierce.Value + _lightning.Value;
            // These checks rule out division by zero and attacks the base prefab lacks.
            if (normalMain > 0f && _staggerPrimary != null && shared.m_attack != null && shared.m_attack.m_damageMultiplier > 0f)
            {
                shared.m_attack.m_staggerMultiplier = _staggerPrimary.Value / (normalMain * shared.m_attack.m_damageMultiplier);
            }
            // With no heavy damage of its own, the heavy attack hits with the normal damage, so
            // its stagger is based on that damage times its own multiplier.
            float secondaryMain = normalMain;
            if (HasHeavyDamage && shared.m_secondaryAttack != null)
            {
                var heavyDamage = new HitData.DamageTypes { m_blunt = _heavyBlunt.Value, m_slash = _heavySlash.Value, m_pierce = _heavyPierce.Value, m_poison = _heavyPoison.Value };
                var heavyLevel = new HitData.DamageTypes { m_blunt = _heavyBluntLevel.Value, m_slash = _heavySlashLevel.Value, m_pierce = _heavyPierceLevel.Value, m_poison = _heavyPoisonLevel.Value };
                // The heavy attack deals exactly its own damage
                shared.m_secondaryAttack.m_damageMultiplier = 1f;
                // HeavyAttack.Set receives the quality 1 and per-level heavy damage for this
                // shared data.
                HeavyAttack.Set(shared, heavyDamage, heavyLevel);
                // Poison is left out of the heavy stagger base. For example, heavy blunt 40 with
                // HeavyAttackStagger 80 and multiplier 1 gives 2.
                secondaryMain = heavyDamage.m_blunt + heavyDamage.m_slash + heavyDamage.m_pierce;
            }
            if (secondaryMain > 0f && _staggerSecondary != null && shared.m_secondaryAttack != null && shared.m_secondaryAttack.m_damageMultiplier > 0f)
            {
                // When the heavy attack keeps the base multiplier, that multiplier counts. For
                // example, normal damage 30 with a multiplier of 2 and a stagger of 120 gives 120
                // / 60 = 2.
                shared.m_secondaryAttack.m_staggerMultiplier = _staggerSecondary.Value / (secondaryMain * shared.m_secondaryAttack.m_damageMultiplier);
            }
            // The stamina cost of each attack, when it is set.
            if (_attackStamina != null && shared.m_attack != null)
            {
                shared.m_attack.m_attackStamina = _attackStamina.Value;
            }
            if (_secondaryStamina != null && shared.m_secondaryAttack != null)
            {
                shared.m_secondaryAttack.m_attackStamina = _secondaryStamina.Value;
            }
            // An item that only bashes is handled as a club, and its hit rules are
            // the ones of the vanilla mace.
            bool maceLike = _blunt.Value > 0f && _slash.Value <= 0f && _chop.Value <= 0f && _pierce.Value <= 0f;
            if (_def.DualMaceAnimations || maceLike)
            {
                // Chop and pickaxe damage are zeroed for both quality 1 and per level, so a club
                // neither fells trees nor mines.
                shared.m_skillType = Skills.SkillType.Clubs;
                shared.m_damages.m_chop = shared.m_damagesPerLevel.m_chop = 0f;
                shared.m_damages.m_pickaxe = shared.m_damagesPerLevel.m_pickaxe = 0f;
                CopyMaceHitRules(shared);
            }
            if (!string.IsNullOrEmpty(_def.ClassFrom))
            {
                // This runs after the mace rules, so a named class overrides the skill, tool tier
                // and hit rules set just above.
                CopyWeaponClass(shared, _def.ClassFrom);
            }
            if (!string.IsNullOrEmpty(_def.HitEffectsFrom))
            {
                CopyHitEffects(shared, _def.HitEffectsFrom);
            }
            if (_def.DualMaceAnimations)
            {
                // SledgeIron is the reference item handed to GroundSlam.Apply for the heavy
                // attack.
                GroundSlam.Apply(shared, "SledgeIron", 0.75f, _def.DisplayName);
            }
            if (_def.DualMaceAnimations)
            {
                // ThumbGrip keeps both the shared data and its name for the dual maces.
                ThumbGrip.Maces.Add(shared);
                ThumbGrip.MaceNames.Add(shared.m_name);
            }
            if (_def.DualMaceAnimations && shared.m_attack != null)
            {
                // The combo of the dual mace animations sets how many chained swings the normal
                // attack has.
                shared.m_attack.m_attackChainLevels = MaceAnimations.ComboLength;
            }
        }

        // Reads the bludgeoning hit rules of the vanilla iron mace when the game has loaded it.
        private void CopyMaceHitRules(ItemDrop.ItemData.SharedData shared)
        {
            // Returns null when MaceIron is not loaded yet. The code below handles that case.
            GameObject mace = PrefabManager.Cache.GetPrefab<GameObject>("MaceIron");
            ItemDrop maceDrop = mace != null ? mace.GetComponent<ItemDrop>() : null;
            ItemDrop.ItemData.SharedData maceShared = maceDrop != null ? maceDrop.m_itemData.m_shared : null;
            // A null source makes CopyHitRules switch the special hit rules off instead of copying
            // them.
            CopyHitRules(maceShared != null ? maceShared.m_attack : null, shared.m_attack);
            CopyHitRules(maceShared != null ? maceShared.m_secondaryAttack : null, shared.m_secondaryAttack);
            if (maceShared != null)
            {
                // The tool tier is only changed when the mace was found. Otherwise it stays the
                // base prefab's.
                shared.m_toolTier = maceShared.m_toolTier;
            }
            WeaponRegistry.Verbose(_def.DisplayName + ": blunt hit rules " + (maceShared != null ? "copied from MaceIron" : "set by hand"));
        }

        // Gives an item the weapon type of another item: its skill, tool tier and hit rules
        private void CopyWeaponClass(ItemDrop.ItemData.SharedData shared, string itemName)
        {
            GameObject prefab = PrefabManager.Cache.GetPrefab<GameObject>(itemName);
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            // A missing item leaves skill, tier and hit rules as they were, and only logs.
            if (drop == null)
            {
                WeaponRegistry.Log(_def.DisplayName + ": could not find " + itemName + " to copy its weapon type from");
                return;
            }
            ItemDrop.ItemData.SharedData from = drop.m_itemData.m_shared;
            shared.m_skillType = from.m_skillType;
            shared.m_toolTier = from.m_toolTier;
            // Chop and pickaxe damage are zeroed whatever the source item deals.
            shared.m_damages.m_chop = shared.m_damagesPerLevel.m_chop = 0f;
            shared.m_damages.m_pickaxe = shared.m_damagesPerLevel.m_pickaxe = 0f;
            CopyHitRules(from.m_attack, shared.m_attack);
            CopyHitRules(from.m_secondaryAttack, shared.m_secondaryAttack);
            WeaponRegistry.Verbose(_def.DisplayName + ": weapon type copied from " + itemName + " (" + from.m_skillType + ")");
        }

        // Copies what a hit of the reference item leaves behind: its spawned objects and its
        // status effect, on the item and on both attacks.
        private void CopyHitEffects(ItemDrop.ItemData.SharedData shared, string itemName)
        {
            GameObject prefab = PrefabManager.Cache.GetPrefab<GameObject>(itemName);
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null)
            {
                WeaponRegistry.Log(_def.DisplayName + ": could not find " + itemName + " for its on-hit effects");
                return;
            }
            ItemDrop.ItemData.SharedData from = drop.m_itemData.m_shared;
            // These assignments share the source's objects and status effect by reference. Nothing
            // is cloned.
            shared.m_spawnOnHit = from.m_spawnOnHit;
            shared.m_spawnOnHitTerrain = from.m_spawnOnHitTerrain;
            shared.m_attackStatusEffect = from.m_attackStatusEffect;
            shared.m_attackStatusEffectChance = from.m_attackStatusEffectChance;
            // Primary is paired with primary and secondary with secondary. A pair is skipped when
            // either item lacks that attack.
            var pairs = new Attack[][]{ new Attack[]{from.m_attack, shared.m_attack}, new Attack[]{from.m_secondaryAttack, shared.m_secondaryAttack} };
            foreach (Attack[] p in pairs)
            {
                if (p[0] != null && p[1] != null)
                {
                    p[1].m_spawnOnHit = p[0].m_spawnOnHit;
                    p[1].m_spawnOnHitChance = p[0].m_spawnOnHitChance;
                }
            }
            WeaponRegistry.Log(_def.DisplayName + ": on-hit effects from " + itemName
                + ": item spawn " + Name(from.m_spawnOnHit)
                + ", status " + (from.m_attackStatusEffect != null ? from.m_attackStatusEffect.name : "none")
                + ", attack spawn " + (from.m_attack != null ? Name(from.m_attack.m_spawnOnHit) + " (" + from.m_attack.m_spawnOnHitChance + ")" : "-")
                + ", heavy spawn " + (from.m_secondaryAttack != null ? Name(from.m_secondaryAttack.m_spawnOnHit) + " (" + from.m_secondaryAttack.m_spawnOnHitChance + ")" : "-"));
        }

        private static string Name(UnityEngine.Object o)
        {
            // Uses Unity's null test, so a destroyed object also reads as "none".
            return o != null ? o.name : "none";
        }

        private static void CopyHitRules(Attack from, Attack to)
        {
            // An item without this attack has nothing to write to.
            if (to == null)
            {
                return;
            }
            // Only the hit-type rules are copied. Damage, animation, stamina and force stay as set
            // before.
            if (from != null)
            {
                to.m_skillHitType = from.m_skillHitType;
                to.m_specialHitSkill = from.m_specialHitSkill;
                to.m_specialHitType = from.m_specialHitType;
                to.m_resetChainIfHit = from.m_resetChainIfHit;
                to.m_lowerDamagePerHit = from.m_lowerDamagePerHit;
                to.m_pickaxeSpecial = from.m_pickaxeSpecial;
                to.m_harvest = from.m_harvest;
                return;
            }
            // Without a reference item the special hit rules are switched off
            to.m_specialHitSkill = Skills.SkillType.None;
            // This switches off special hits, chain reset, pickaxe special and harvesting. The
            // skill hit type keeps its current value.
            to.m_specialHitType = DestructibleType.None;
            to.m_resetChainIfHit = DestructibleType.None;
            to.m_pickaxeSpecial = false;
            to.m_harvest = false;
        }

        // The crafting recipe of an existing item, so a copy can be built without knowing its ingredients
        private static bool TryCopyRecipe(string itemName, out RequirementConfig[] reqs, out string station, out int level)
        {
            // The outputs are set before any early return, so a false result leaves reqs and
            // station null and level 1.
            reqs = null;
            station = null;
            level = 1;
            ObjectDB db = ObjectDB.instance;
            if (db == null || db.m_recipes == null)
            {
                return false;
            }
            // The first recipe whose item name matches wins. Recipes without ingredients are
            // skipped, so a later recipe for the same item can still match.
            foreach (Recipe recipe in db.m_recipes)
            {
                if (recipe == null || recipe.m_item == null || recipe.m_item.name != itemName)
                {
                    continue;
                }
                if (recipe.m_resources == null || recipe.m_resources.Length == 0)
                {
                    continue;
                }
                var list = new List<RequirementConfig>();
                foreach (Piece.Requirement r in recipe.m_resources)
                {
                    if (r != null && r.m_resItem != null)
                    {
                        // Each ingredient keeps its amount and per-level amount. The last argument
                        // makes Jotunn mark it as recoverable.
                        list.Add(new RequirementConfig(r.m_resItem.name, r.m_amount, r.m_amountPerLevel, true));
                    }
                }
                // A matching recipe with no usable ingredients or no station ends the search with
                // false rather than looking further.
                if (list.Count == 0 || recipe.m_craftingStation == null)
                {
                    return false;
                }
                reqs = list.ToArray();
                // The station is named by its prefab name, which is what
                // ItemConfig.CraftingStation is given.
                station = recipe.m_craftingStation.name;
                level = recipe.m_minStationLevel;
                return true;
            }
            return false;
        }

        private void ApplyIcon(ItemDrop.ItemData.SharedData shared)
        {
            try
            {
                Texture2D tex;
                // An empty icon name skips the file lookup entirely.
                Stream s = string.IsNullOrEmpty(_iconFile.Value) ? null : OpenAsset(_iconFile.Value);
                if (s != null)
                {
                    tex = AxeGeometry.LoadTexture(s, _iconFile.Value);
                    WeaponRegistry.Verbose("using custom inventory icon " + _iconFile.Value);
                }
                else if (!_def.UseBuiltInFallback)
                {
                    // Leave the item with the icon of the model it was copied from.
                    WeaponRegistry.Verbose(_def.DisplayName + ": no custom icon file, keeping the vanilla icon");
                    return;
                }
                else
                {
                    // LoadRawTextureData needs exactly 128 × 128 × 4 = 65,536 bytes for RGBA32
                    // without mipmaps. Any other length throws, and the catch below then keeps the
                    // vanilla icon.
                    tex = new Texture2D(AxeIconData.Size, AxeIconData.Size, TextureFormat.RGBA32, false);
                    tex.name = _def.PrefabName + "_icon";
                    tex.LoadRawTextureData(AxeIconData.Pixels());
                    tex.filterMode = FilterMode.Bilinear;
                    tex.wrapMode = TextureWrapMode.Clamp;
                    tex.Apply();
                }
                // The sprite covers the whole texture with its pivot in the centre.
                var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                sprite.name = _def.PrefabName + "_icon";
                // All icon variants of the base item are replaced by this single sprite.
                shared.m_icons = new[] { sprite };
            }
            catch (Exception e)
            {
                WeaponRegistry.Log("could not set the inventory icon, keeping the vanilla one: " + e.Message);
            }
        }

        // ----- loading the model asset -----

        private static string PluginDir()
        {
            // Relative asset names are resolved against the folder of the plugin dll.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        // A model, texture or icon is a file next to the plugin dll. Files are also searched
        // among the assembly's embedded resources, in case the build does not copy them.
        // The matching is by file name so an embedded resource does not have to carry the folder name.
        private static Stream OpenRaw(string fileName)
        {
            // A file on disk takes priority over an embedded resource of the same name.
            string file = Path.Combine(PluginDir(), fileName);
            if (File.Exists(file))
            {
                return File.OpenRead(file);
            }
            Assembly asm = Assembly.GetExecutingAssembly();
            // For example, "Models/blade.obj" becomes "blade.obj", which matches a resource named
            // "blade.obj" or one ending in ".blade.obj".
            string wanted = Path.GetFileName(fileName);
            foreach (string resName in asm.GetManifestResourceNames())
            {
                // The first match wins, and case is ignored.
                if (resName.Equals(wanted, StringComparison.OrdinalIgnoreCase)
                    || resName.EndsWith("." + wanted, StringComparison.OrdinalIgnoreCase))
                {
                    return asm.GetManifestResourceStream(resName);
                }
            }
            return null;
        }

        // A .gz copy is unpacked in memory.
        private static Stream OpenAsset(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            // The plain name is tried first, then the name plus ".gz". The caller owns the
            // returned stream and must dispose it.
            return OpenRaw(fileName) ?? Unzip(OpenRaw(fileName + ".gz"));
        }

        private static Stream Unzip(Stream s)
        {
            // GZipStream disposes the inner stream when it is disposed, so the caller only
            // disposes the returned stream.
            return s == null ? null : new GZipStream(s, CompressionMode.Decompress);
        }

        private static bool HasAsset(string fileName)
        {
            // A test only: the stream is opened and closed again, so a file found here is opened a
            // second time later.
            Stream s = OpenAsset(fileName);
            if (s == null)
            {
                return false;
            }
            s.Dispose();
            return true;
        }

        private AxeGeometry BuildGeometry()
        {
            // Always true, because _objEnabled is fixed.
            if (_objEnabled.Value)
            {
                try
                {
                    Stream objStream = OpenAsset(_objFile.Value);
                    if (objStream != null)
                    {
                        AxeGeometry geom;
                        using (objStream)
                        {
                            // The model stream is closed once parsed. ModelScale and GripHeight
                            // shape the geometry here, not later.
                            geom = AxeGeometry.FromObj(objStream, _objFile.Value, _objScale.Value, _objGripHeight.Value);
                        }
                        // A missing texture keeps the geometry; the log says the colour palette is
                        // used instead.
                        Stream texStream = OpenAsset(_objTexture.Value);
                        if (texStream != null)
                        {
                            geom.Texture = AxeGeometry.LoadTexture(texStream, _objTexture.Value);
                            geom.Description += " with texture " + _objTexture.Value;
                        }
                        else
                        {
                            WeaponRegistry.Log("texture '" + _objTexture.Value + "' not found, using the color palette");
                        }
                        // The glow texture is optional. An empty name makes OpenAsset return null,
                        // and then the geometry has no glow.
                        Stream emStream = OpenAsset(_objEmission.Value);
                        if (emStream != null)
                        {
                            geom.Emission = AxeGeometry.LoadTexture(emStream, _objEmission.Value);
                            geom.Description += " and glow " + _objEmission.Value;
                        }
                        WeaponRegistry.Log(_def.DisplayName + ": using custom " + geom.Description);
                        return geom;
                    }
                    WeaponRegistry.Log(_def.DisplayName + ": model '" + _objFile.Value + "' not found, using the built-in model");
                }
                catch (Exception e)
                {
                    // Any failure while parsing or loading falls through to the fallback choice
                    // below.
                    WeaponRegistry.Log(_def.DisplayName + ": could not load the custom model, using the built-in one: " + e.Message);
                }
            }
            // Without a fallback, null keeps the base prefab's look at Register and the current
            // model on reload.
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

        // The model turned or scaled by the config settings and laid with the natural orientation,
        // with no turn added beyond the _modelRot settings.
        private void FillStaticMesh(Mesh mesh)
        {
            // Refills the given mesh in place, so every renderer already using it shows the
            // change.
            AxeModel.FillStatic(mesh, _geom, _modelScale.Value, StaticEuler());
        }

        // The model turned by the config settings and laid end to end with the built-in one, for the holster.
        private void FillAlignedMesh(Mesh mesh, Bounds target)
        {
            // The same static fill comes first. Realign then fits it to the base mesh's bounds and
            // applies the holster turn and shift.
            AxeModel.FillStatic(mesh, _geom, _modelScale.Value, StaticEuler());
            AxeModel.Realign(mesh, target, new Vector3(_holsterRotX.Value, _holsterRotY.Value, _holsterRotZ.Value),
                new Vector3(_holsterOffX.Value, _holsterOffY.Value, _holsterOffZ.Value));
        }

        private void ApplyStaticModel(GameObject prefab)
        {
            // The dropped and displayed model lives under the 'attach' child of the prefab.
            Transform attach = prefab.transform.Find("attach");
            if (attach == null)
            {
                WeaponRegistry.Log("no 'attach' object found, dropped model not replaced");
                return;
            }
            int replaced = 0;
            // Passing true includes inactive children, so hidden variants are replaced too.
            foreach (MeshFilter mf in attach.GetComponentsInChildren<MeshFilter>(true))
            {
                MeshRenderer mr = mf.GetComponent<MeshRenderer>();
                if (mr == null)
                {
                    continue;
                }
                // One material is built from the first renderer's material and then shared by
                // every replaced renderer and by the in-hand model.
                if (_mat == null)
                {
                    _mat = AxeModel.BuildMaterial(mr.sharedMaterial, _geom, _def.PrefabName + "_mat", _emissionIntensity.Value);
                }
                Mesh baseMesh = mf.sharedMesh;
                // Only a base mesh with a non-empty size is aligned. A squared size below 0.000001
                // means its size is under 0.001 m, and it gets the plain static mesh instead.
                if (_def.AlignHolster && baseMesh != null && baseMesh.bounds.size.sqrMagnitude > 0.000001f)
                {
                    Bounds target = baseMesh.bounds;
                    WeaponRegistry.Verbose("base mesh '" + mf.name + "': center " + target.center + ", size " + target.size);
                    var aligned = new Mesh();
                    // Each base mesh gets its own aligned mesh because each has its own target
                    // bounds. The suffix is the count before the mesh is added.
                    aligned.name = _def.PrefabName + "_holster" + _alignedMeshes.Count;
                    FillAlignedMesh(aligned, target);
                    _alignedMeshes.Add(aligned);
                    _alignedTargets.Add(target);
                    mf.sharedMesh = aligned;
                }
                else
                {
                    if (_staticMesh == null)
                    {
                        _staticMesh = new Mesh { name = _def.PrefabName + "_axe" };
                        FillStaticMesh(_staticMesh);
                    }
                    mf.sharedMesh = _staticMesh;
                }
                // A single material replaces every material slot of the renderer.
                mr.sharedMaterials = new[] { _mat };
                replaced++;
            }
            WeaponRegistry.Verbose("replaced " + replaced + " dropped/displayed model(s) under 'attach'");
        }

        private void ApplyInHandModel(GameObject prefab)
        {
            // The first skinned renderer, inactive ones included, is the one carrying the in-hand
            // model and its bones.
            SkinnedMeshRenderer smr = prefab.GetComponentInChildren<SkinnedMeshRenderer>(true);
            if (smr == null || smr.sharedMesh == null)
            {
                WeaponRegistry.Log("no skinned axe model found, in-hand model not replaced");
                return;
            }
            // Only the hand indices are reset before the search. A missing forearm bone only costs
            // the wrist bend, while missing hand bones stop the replacement.
            _rightBone = _leftBone = -1;
            Transform[] bones = smr.bones;
            for (int i = 0; i < bones.Length; i++)
            {
                if (bones[i] == null) continue;
                if (bones[i].name == "RightHand") _rightBone = i;
                else if (bones[i].name == "LeftHand") _leftBone = i;
                else if (bones[i].name == "RightForeArm") _rightArm = i;
                else if (bones[i].name == "LeftForeArm") _leftArm = i;
            }
            if (_def.BendWithWrist && (_rightArm < 0 || _leftArm < 0))
            {
                WeaponRegistry.Log(_def.DisplayName + ": forearm bones not found, the gauntlets will not bend with the wrist");
            }
            if (_rightBone < 0 || _leftBone < 0)
            {
                WeaponRegistry.Log("hand bones not found, in-hand model not replaced");
                return;
            }
            try
            {
                // The bind poses are read from the base mesh before it is swapped out, and
                // FillHandMesh uses them for every fill, including fills on reload.
                _bindposes = smr.sharedMesh.bindposes;
            }
            catch (Exception e)
            {
                WeaponRegistry.Log("could not read bind poses, in-hand model not replaced: " + e.Message);
                return;
            }
            if (_mat == null)
            {
                _mat = AxeModel.BuildMaterial(smr.sharedMaterial, _geom, _def.PrefabName + "_mat", _emissionIntensity.Value);
            }
            _handMesh = new Mesh { name = _def.PrefabName + "_hands" };
            // FillHandMesh runs before the drip component is added, so the drip points are already
            // stored under this prefab name.
            FillHandMesh();
            smr.sharedMesh = _handMesh;
            smr.sharedMaterials = new[] { _mat };
            // The poison drips from the points of the in-hand model.
            if (_def.DripPoints != null && _def.DripPoints.Length > 0 && smr.GetComponent<PoisonDrip>() == null)
            {
                // PoisonDrip finds its points by the prefab name stored in Key.
                smr.gameObject.AddComponent<PoisonDrip>().Key = _def.PrefabName;
            }
            WeaponRegistry.Verbose("replaced the in-hand model (right bone " + _rightBone + ", left bone " + _leftBone + ")");
        }

        private void FillHandMesh()
        {
            // The same rotation and offset place both the mesh and the drip points, so the drips
            // stay on the blade after a reload.
            Vector3 rot = new Vector3(_handRotX.Value, _handRotY.Value, _handRotZ.Value);
            Vector3 off = new Vector3(_handOffX.Value, _handOffY.Value, _handOffZ.Value);
            // Passing -1 for the forearms turns the wrist bend off. The 0.04 defaults only matter
            // when the wrist entries were never bound.
            AxeModel.FillHand(_handMesh, _bindposes, _rightBone, _leftBone, _geom,
                _modelScale.Value, rot, off,
                _def.BendWithWrist ? _rightArm : -1, _def.BendWithWrist ? _leftArm : -1,
                _wristFront != null ? _wristFront.Value : 0.04f,
                _wristBack != null ? _wristBack.Value : 0.04f);
            // The drip points in their own object space, then into wherever each hand holds them now.
            if (_def.DripPoints != null && _def.DripPoints.Length > 0)
            {
                var pts = new Vector3[_def.DripPoints.Length];
                for (int i = 0; i < pts.Length; i++)
                {
                    // Each point is first turned from model-file coordinates into geometry space,
                    // then placed in the hand with the same scale, turn and offset as the mesh.
                    pts[i] = AxeModel.HandPoint(_geom, _geom.FromObjPoint(_def.DripPoints[i]),
                        _modelScale.Value, rot, off);
                }
                PoisonDrip.SetPoints(_def.PrefabName, pts);
            }
        }

        // Re-reads the model settings of this item, so an edit of the config file is ready
        // the next time the model is shown without a restart. The icon and the stats are left alone.
        internal void OnConfigReloaded()
        {
            // Items that never built a model, for example because the file was missing and there
            // was no fallback, are not touched.
            if (_geom == null)
            {
                return;
            }
            AxeGeometry old = _geom;
            // The files are read again. If nothing can be built, the current geometry and meshes
            // stay as they are.
            AxeGeometry fresh = BuildGeometry();
            if (fresh == null)
            {
                return;
            }
            _geom = fresh;
            if (_mat != null)
            {
                // Textures change on the shared material itself, so every dropped, displayed and
                // in-hand copy updates together.
                AxeModel.ApplyTextures(_mat, _geom, _emissionIntensity.Value);
            }
            // Old textures are destroyed only after the material points at the new ones, and only
            // when they were not reused, so the material never shows a destroyed texture.
            if (old.Texture != null && old.Texture != _geom.Texture)
            {
                UnityEngine.Object.Destroy(old.Texture);
            }
            if (old.Emission != null && old.Emission != _geom.Emission)
            {
                UnityEngine.Object.Destroy(old.Emission);
            }
            if (_staticMesh != null)
            {
                // The same mesh objects are refilled, so renderers that already hold them need no
                // reassignment.
                FillStaticMesh(_staticMesh);
            }
            for (int i = 0; i < _alignedMeshes.Count; i++)
            {
                FillAlignedMesh(_alignedMeshes[i], _alignedTargets[i]);
            }
            if (_handMesh != null)
            {
                FillHandMesh();
                // A renderer keeps its own copy of the bounds it was given, so a changed mesh
                // has to be handed to it again.
                foreach (SkinnedMeshRenderer smr in UnityEngine.Object.FindObjectsByType<SkinnedMeshRenderer>(FindObjectsSortMode.None))
                {
                    if (smr.sharedMesh == _handMesh)
                    {
                        // Setting null first makes the renderer take the mesh again, so it picks
                        // up the new bounds.
                        smr.sharedMesh = null;
                        smr.sharedMesh = _handMesh;
                    }
                }
            }
            WeaponRegistry.Verbose(_def.DisplayName + ": config reloaded, models updated");
        }
    }
}
