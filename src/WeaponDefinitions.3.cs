/*
 * Describes the five dual weapons as plain data. Each WeaponDef collects a weapon's base prefab,
 * its damage and block stats with their level values, its recipe and station, and its model,
 * texture and hand placement. Most fields start from a default that an entry overrides only where
 * it differs, so a field left out of an entry keeps the value on its declaration. All builds the
 * entries fresh on each call, and the registry turns each entry into a DualWeapon at startup.
 */
using Jotunn.Configs;
using UnityEngine;

namespace DualWeapons
{
    /// <summary>
    /// Everything that identifies one dual weapon: which base prefab it copies, its
    /// stats, its recipe and its model.
    /// </summary>
    internal sealed class WeaponDef
    {
        // what it is
        public string Key;              // config section and folder name
        public string PrefabName;       // the mod's own prefab name
        /// <summary>
        /// Kept by the two axe entries; the three dagger entries replace it with KnifeSkollAndHati.
        /// </summary>
        public string BasePrefab = "AxeEarly";
        public string DisplayName;
        public string Description;

        // stats
        public float Slash, SlashPerLevel;
        public float Chop, ChopPerLevel;
        public float Poison, PoisonPerLevel;
        /// <summary>
        /// Pierce through Lightning pair each base value with a field named ...Level instead of
        /// ...PerLevel. Entries that deal no damage of a type leave both at zero: FetidMyra has no
        /// Pierce, and Emberfang sets Fire = 8 with no FireLevel.
        /// </summary>
        public float Pierce, PierceLevel;
        public float Fire, FireLevel;
        public float Frost, FrostLevel;
        public float Spirit, SpiritLevel;
        public float Lightning, LightningLevel;
        /// <summary>
        /// Only AshenFangs sets Knockback and the two stagger values; every other entry leaves them
        /// at zero.
        /// </summary>
        public float Knockback;
        public float StaggerPrimary;
        public float StaggerSecondary;
        /// <summary>
        /// Only Skorafell sets this, together with MinStationLevel 3 at the Workbench.
        /// </summary>
        public bool FlatStationLevel;   // upgrades keep the recipe's minimum station level
        /// <summary>
        /// Set by JokullTindur and AshenFangs, both dagger entries built on KnifeSkollAndHati.
        /// </summary>
        public bool KeepBaseBlock;
        /// <summary>
        /// Only the three dagger entries set stamina costs, for example Skorafell with 5 for the
        /// primary attack and 14 for the secondary.
        /// </summary>
        public float AttackStamina;
        public float SecondaryStamina;
        /// <summary>
        /// Defaults to -1, which every entry keeps except AshenFangs, which sets it to 0.
        /// </summary>
        public float SecondaryForceMultiplier = -1f;
        public float BackstabBonus;
        public float BlockArmor;
        /// <summary>
        /// The axes pair BlockForce 20 with BlockForcePerLevel 5, Skorafell sets 10 with an
        /// explicit 0, and JokullTindur sets 15 with no per-level value.
        /// </summary>
        public float BlockForce, BlockForcePerLevel;
        public float ParryBonus;
        /// <summary>
        /// Durability is 300 in every entry except AshenFangs, which has 400; only Emberfang adds
        /// DurabilityPerLevel, at 50.
        /// </summary>
        public float Durability, DurabilityPerLevel;

        // recipe
        public string CopyRecipeFrom;
        /// <summary>
        /// Works together with CopyRecipeFrom. Emberfang copies from AxeBlackMetal and JokullTindur
        /// from SwordSilver, and both also set KeepOwnRequirements. The other three entries leave
        /// CopyRecipeFrom null.
        /// </summary>
        public bool KeepOwnRequirements;
        /// <summary>
        /// Each RequirementConfig takes the item, the amount, the amount per upgrade level and
        /// whether the item is recovered. FetidMyra's Iron entry (40, 20) asks for 40 iron to craft
        /// and 20 for each upgrade.
        /// </summary>
        public RequirementConfig[] Requirements;
        /// <summary>
        /// Holds a station name; AshenFangs gives a literal "blackforge" where the other entries
        /// use a CraftingStations constant.
        /// </summary>
        public string Station = CraftingStations.Forge;
        /// <summary>
        /// Entries run from 1 for FetidMyra and AshenFangs, to 2 for Emberfang, to 3 for
        /// JokullTindur and Skorafell.
        /// </summary>
        public int MinStationLevel = 1;

        // model
        public string ModelFile;
        public string TextureFile;
        /// <summary>
        /// Only Emberfang and AshenFangs name an emission map, and each sets EmissionIntensity to
        /// 1.5, the same as the default.
        /// </summary>
        public string EmissionFile;     // optional
        public string IconFile;
        /// <summary>
        /// Entries range from 0.48 for FetidMyra to 1.0 for AshenFangs, with the dagger entries
        /// using the larger values.
        /// </summary>
        public float ModelScale = 0.5f;
        public Vector3 HandOffset;
        public Vector3 HandRotation;
        public float GripHeight = 0.25f;
        public float EmissionIntensity = 1.5f;

        // what the weapon shows when its model is left out
        public bool UseBuiltInFallback = true;
        /// <summary>
        /// Only the two axe entries keep UseBuiltInFallback on, and no entry overrides these two
        /// built-in placement values.
        /// </summary>
        public Vector3 HandOffsetBuiltIn = new Vector3(0f, 0.1f, 0.04f);
        public Vector3 HandRotationBuiltIn = Vector3.zero;

        // where it sits when no attach point is found and it falls to the back.
        public bool AlignHolster;
        /// <summary>
        /// AlignHolster is switched on by exactly the three dagger entries, and none of them sets
        /// HolsterRotation or HolsterOffset, so both stay at Vector3.zero.
        /// </summary>
        public Vector3 HolsterRotation;
        public Vector3 HolsterOffset;
    }

    /// <summary>
    /// Holds no state; All is its only member.
    /// </summary>
    internal static class WeaponDefinitions
    {
        /// <summary>
        /// Returns a new array of new WeaponDef objects on each call, so changes a caller makes to
        /// one result don't show up in the next. The order is FetidMyra, Emberfang, JokullTindur,
        /// Skorafell, AshenFangs.
        /// </summary>
        internal static WeaponDef[] All()
        {
            return new[]
            {
                new WeaponDef
                {
                    // Key, PrefabName and DisplayName are set separately: here Key and DisplayName
                    // match, while Emberfang's Key differs from its displayed name "Hels Grin".
                    Key = "FetidMyra",
                    PrefabName = "SwampDualAxes",
                    DisplayName = "FetidMyra",
                    Description = "Weathered iron axes, pulled from the bog and sharpened for a fight.",
                    Slash = 55f, SlashPerLevel = 5f,
                    Chop = 45f, ChopPerLevel = 4f,
                    Poison = 15f, PoisonPerLevel = 5f,
                    BlockArmor = 20f,
                    BlockForce = 20f, BlockForcePerLevel = 5f,
                    ParryBonus = 2f,
                    Durability = 300f,
                    Station = CraftingStations.Forge, MinStationLevel = 1,
                    Requirements = new[]
                    {
                        new RequirementConfig("ElderBark", 20, 0, true),
                        new RequirementConfig("Iron", 40, 20, true),
                        new RequirementConfig("Guck", 5, 2, true),
                        new RequirementConfig("LeatherScraps", 10, 0, true),
                    },
                    ModelFile = "FetidMyra.obj", TextureFile = "FetidMyra.png", IconFile = "FetidMyra_icon.png",
                    ModelScale = 0.48f, GripHeight = 0.28f,
                    HandOffset = new Vector3(0.01f, 0.09f, 0.05f),
                    HandRotation = new Vector3(0f, -10f, -40f),
                },
                new WeaponDef
                {
                    Key = "Emberfang",
                    PrefabName = "PlainsDualAxes",
                    DisplayName = "Hels Grin",
                    Description = "Black metal axes with embers still burning deep in the steel.",
                    Slash = 80f, SlashPerLevel = 5f,
                    Chop = 60f, ChopPerLevel = 3f,
                    Pierce = 15f, PierceLevel = 3f,
                    Fire = 8f,
                    BackstabBonus = 3f,
                    BlockArmor = 39f,
                    BlockForce = 20f, BlockForcePerLevel = 5f,
                    ParryBonus = 2f,
                    Durability = 300f, DurabilityPerLevel = 50f,
                    CopyRecipeFrom = "AxeBlackMetal",
                    KeepOwnRequirements = true,
                    Station = CraftingStations.Forge, MinStationLevel = 2,
                    Requirements = new[]
                    {
                        new RequirementConfig("BlackMetal", 20, 10, true),
                        new RequirementConfig("SurtlingCore", 2, 0, true),
                        new RequirementConfig("LinenThread", 5, 5, true),
                        new RequirementConfig("FineWood", 8, 0, true),
                    },
                    ModelFile = "Emberfang.obj", TextureFile = "Emberfang.png",
                    EmissionFile = "Emberfang_emission.png", IconFile = "Emberfang_icon.png",
                    ModelScale = 0.50f, GripHeight = 0.24f, EmissionIntensity = 1.5f,
                    HandOffset = new Vector3(0.01f, 0.10f, 0.02f),
                    HandRotation = new Vector3(0f, 5f, -10f),
                },
                new WeaponDef
                {
                    Key = "JokullTindur",
                    PrefabName = "MountainDualDaggers",
                    DisplayName = "Jökull & Tindur",
                    Description = "Twin daggers of glacier ice and silver, cold enough to burn.",
                    BasePrefab = "KnifeSkollAndHati",
                    Slash = 16f, SlashPerLevel = 3f,
                    Pierce = 16f, PierceLevel = 3f,
                    Spirit = 6f, SpiritLevel = 3f,
                    Frost = 6f, FrostLevel = 3f,
                    KeepBaseBlock = true,
                    BlockForce = 15f, ParryBonus = 4.5f,
                    AttackStamina = 8f, SecondaryStamina = 20f,
                    Durability = 300f,
                    CopyRecipeFrom = "SwordSilver",
                    KeepOwnRequirements = true,
                    Station = CraftingStations.Forge, MinStationLevel = 3,
                    Requirements = new[]
                    {
                        new RequirementConfig("Silver", 20, 10, true),
                        new RequirementConfig("LeatherScraps", 5, 0, true),
                        new RequirementConfig("FreezeGland", 10, 0, true),
                        new RequirementConfig("Obsidian", 10, 5, true),
                    },
                    UseBuiltInFallback = false, AlignHolster = true,
                    ModelFile = "JokullTindur.obj", TextureFile = "JokullTindur.png", IconFile = "JokullTindur_icon.png",
                    ModelScale = 0.85f, GripHeight = 0.20f,
                    HandOffset = new Vector3(0f, 0.10f, 0.04f),
                    HandRotation = new Vector3(0f, 0f, 0f),
                },
                new WeaponDef
                {
                    Key = "Skorafell",
                    PrefabName = "EikthyrDualDaggers",
                    DisplayName = "Skorafell",
                    Description = "Twin daggers carved from Eikthyr's antlers, still crackling with the storm.",
                    BasePrefab = "KnifeSkollAndHati",
                    Slash = 8f, SlashPerLevel = 2f,
                    Pierce = 8f, PierceLevel = 2f,
                    Lightning = 6f, LightningLevel = 2f,
                    BackstabBonus = 6f,
                    BlockArmor = 6f, BlockForce = 10f, BlockForcePerLevel = 0f,
                    ParryBonus = 3f,
                    AttackStamina = 5f, SecondaryStamina = 14f,
                    Durability = 300f,
                    Station = CraftingStations.Workbench, MinStationLevel = 3, FlatStationLevel = true,
                    Requirements = new[]
                    {
                        new RequirementConfig("DeerHide", 5, 0, true),
                        new RequirementConfig("BoneFragments", 10, 5, true),
                        new RequirementConfig("HardAntler", 2, 1, true),
                        new RequirementConfig("LeatherScraps", 2, 0, true),
                    },
                    UseBuiltInFallback = false, AlignHolster = true,
                    ModelFile = "Skorafell.obj", TextureFile = "Skorafell.png", IconFile = "Skorafell_icon.png",
                    ModelScale = 0.92f, GripHeight = 0.20f,
                    HandOffset = new Vector3(0f, 0.095f, 0.035f),
                    HandRotation = new Vector3(0f, 8f, -12f),
                },
                new WeaponDef
                {
                    Key = "AshenFangs",
                    PrefabName = "AshlandsDualDaggers",
                    DisplayName = "Ashen Fangs",
                    Description = "Twin daggers forged from flametal and charred bone, still smouldering.",
                    BasePrefab = "KnifeSkollAndHati",
                    Slash = 55f, SlashPerLevel = 5f,
                    Pierce = 55f, PierceLevel = 5f,
                    Fire = 40f, FireLevel = 4f,
                    Spirit = 10f, SpiritLevel = 0f,
                    BackstabBonus = 6f,
                    KeepBaseBlock = true,
                    AttackStamina = 10f, SecondaryStamina = 25f,
                    Knockback = 12f,
                    StaggerPrimary = 90f,
                    SecondaryForceMultiplier = 0f,
                    StaggerSecondary = 130f,
                    Durability = 400f,
                    Station = "blackforge", MinStationLevel = 1,
                    Requirements = new[]
                    {
                        new RequirementConfig("Obsidian", 20, 0, true),
                        new RequirementConfig("CharredBone", 20, 5, true),
                        new RequirementConfig("AskHide", 5, 0, true),
                        new RequirementConfig("FlametalNew", 30, 10, true),
                    },
                    UseBuiltInFallback = false, AlignHolster = true,
                    ModelFile = "AshenFangs.obj", TextureFile = "AshenFangs.png", EmissionFile = "AshenFangs_emission.png",
                    EmissionIntensity = 1.5f, IconFile = "AshenFangs_icon.png",
                    ModelScale = 1.0f, GripHeight = 0.18f,
                    HandOffset = new Vector3(0f, 0.095f, 0.034f),
                    HandRotation = new Vector3(0f, -5f, -8f),
                },
            };
        }
    }
}
