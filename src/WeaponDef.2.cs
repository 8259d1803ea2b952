/*
 * Plain definition of one custom weapon. It holds the weapon's identity and base prefab, and each
 * damage type with its per-level increase, including heavy-attack damage. It also covers stamina,
 * block, parry, backstab and durability values, the crafting station with its minimum level, and
 * recipe sources and requirements. Upgrader idol sources, files for the model, texture, icon and
 * emission, and hand and holster placement complete it. Field initialisers supply the defaults:
 * AxeEarly as the base, Forge at level 1, a model scale of 0.5, a grip height of 0.25 and an
 * emission intensity of 1.5. Numeric stats without an initialiser start at 0.
 */
using Jotunn.Configs;
using UnityEngine;

namespace DualWeapons
{
    internal sealed class WeaponDef
    {
        public string Key;
        public string PrefabName;
        public string BasePrefab = "AxeEarly";
        public string DisplayName;
        public string Description;
        public bool DualMaceAnimations;
        public float Slash;
        public float SlashPerLevel;
        public float Chop;
        public float ChopPerLevel;
        public float Poison;
        public float PoisonPerLevel;
        public float Blunt;
        public float BluntPerLevel;
        public float Pierce;
        public float PierceLevel;
        public float Fire;
        public float FireLevel;
        public float Frost;
        public float FrostLevel;
        public float Spirit;
        public float SpiritLevel;
        public float Lightning;
        public float LightningLevel;
        public float Knockback;
        public float StaggerPrimary;
        public float StaggerSecondary;
        public float SecondaryForceMultiplier = -1f;
        public bool FlatStationLevel;
        public bool UseBuiltInFallback = true;
        public bool KeepBaseBlock;
        public float AttackStamina;
        public float SecondaryStamina;
        public float BackstabBonus;
        public float BlockArmor;
        public float BlockForce;
        public float BlockForcePerLevel;
        public float ParryBonus;
        public float Durability;
        public float DurabilityPerLevel;
        public float HeavyBlunt;
        public float HeavyBluntPerLevel;
        public float HeavySlash;
        public float HeavySlashPerLevel;
        public float HeavyPierce;
        public float HeavyPiercePerLevel;
        public float HeavyPoison;
        public float HeavyPoisonPerLevel;
        public string UpgraderFrom;
        public string UpgraderItem;
        public string HitEffectsFrom;
        public string ClassFrom;
        public string Station = CraftingStations.Forge;
        public int MinStationLevel = 1;
        public string CopyRecipeFrom;
        public bool KeepOwnRequirements;
        public RequirementConfig[] Requirements;
        public string ModelFile;
        public string TextureFile;
        public string IconFile;
        public string EmissionFile;
        public float ModelScale = 0.5f;
        public float GripHeight = 0.25f;
        public float EmissionIntensity = 1.5f;
        public Vector3 HandOffset;
        public Vector3 HandRotation;
        /// <summary>
        /// The built-in placement has a non-zero default offset, while HandOffset and HandRotation
        /// default to zero.
        /// </summary>
        public Vector3 HandOffsetBuiltIn = new Vector3(0f, 0.1f, 0.04f);
        public Vector3 HandRotationBuiltIn = Vector3.zero;
        public bool AlignHolster;
        public Vector3 HolsterRotation;
        public Vector3 HolsterOffset;
    }
}
