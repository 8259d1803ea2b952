/*
 * WeaponDef is a data record describing one weapon, with no logic of its own. It covers the base
 * prefab and names, damage per type with per-level increments, and heavy attack damage. It also
 * holds stamina, block and durability values, plus recipe and upgrader sources. The remaining
 * fields set the station level, model files, hand and holster placement, and drip points. Fields
 * not given a default below start at zero, null or false.
 */
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.Rendering;
using BepInEx.Configuration;

namespace DualWeapons
{
    internal sealed class WeaponDef
    {
        public string Key;
        public string BasePrefab = "AxeEarly";
        public string PrefabName;
        public string DisplayName;
        public string Description;
        public bool DualMaceAnimations;
        public float Slash, SlashPerLevel, Chop, ChopPerLevel, Poison, PoisonPerLevel, Blunt, BluntPerLevel;
        /// <summary>
        /// These per-level fields end in Level, not PerLevel as in the line above.
        /// </summary>
        public float Pierce, PierceLevel, Fire, FireLevel, Frost, FrostLevel, Spirit, SpiritLevel, Lightning, LightningLevel;
        public float Knockback, StaggerPrimary, StaggerSecondary;
        public bool FlatStationLevel;
        public bool KeepBaseBlock;
        public float AttackStamina, SecondaryStamina, BackstabBonus;
        public float BlockArmor, BlockForce, BlockForcePerLevel, ParryBonus;
        public float Durability, DurabilityPerLevel, SecondaryForceMultiplier = -1f;
        public float HeavyBlunt, HeavyBluntPerLevel, HeavySlash, HeavySlashPerLevel, HeavyPierce, HeavyPiercePerLevel, HeavyPoison, HeavyPoisonPerLevel;
        public string UpgraderFrom, UpgraderItem;
        public string HitEffectsFrom;
        public string ClassFrom;
        public string CopyRecipeFrom;
        public bool KeepOwnRequirements;
        /// <summary>
        /// One of the few switches that default to true.
        /// </summary>
        public bool UseBuiltInFallback = true;
        public Jotunn.Configs.RequirementConfig[] Requirements;
        /// <summary>
        /// New weapons default to the Forge at level 1.
        /// </summary>
        public string Station = Jotunn.Configs.CraftingStations.Forge;
        public int MinStationLevel = 1;
        public float ModelScale = 0.5f;
        public float GripHeight = 0.25f;
        public Vector3 HandOffsetBuiltIn = new Vector3(0f, 0.1f, 0.04f);
        public Vector3 HandRotationBuiltIn = Vector3.zero;
        public string ModelFile, TextureFile, IconFile, EmissionFile;
        public float EmissionIntensity = 1.5f;
        public Vector3 HandOffset;
        public Vector3 HandRotation;
        public Vector3 HolsterRotation, HolsterOffset;
        public bool AlignHolster;
        public float WristBendFront = 0.04f, WristBendBack = 0.04f;
        // Drip points in the right hand's local space, mirrored for the left hand.
        public Vector3[] DripPoints;
        public bool BendWithWrist;
    }
}
