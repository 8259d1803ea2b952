/*
 * Returns the full, hard-coded set of fifteen dual-wield weapon definitions as WeaponDef objects
 * built with object initializers. Each entry gathers identity strings, damage and block numbers,
 * crafting station and recipe, upgrade source, and model, texture and hand-placement values. The
 * code here only declares the data; another part of the program reads it. Fields an entry leaves
 * unset keep WeaponDef's defaults, so entries differ in which options they switch on (ClassFrom,
 * DualMaceAnimations, KeepBaseBlock and others).
 */
using Jotunn.Configs;
using UnityEngine;

namespace DualWeapons
{
    /// <summary>
    /// Holds no state: the table lives inside All() rather than in a static field, so every caller
    /// reads the same source data.
    /// </summary>
    internal static class WeaponDefinitions
    {
        /// <summary>
        /// Each call allocates a new array with new WeaponDef, RequirementConfig and Vector3
        /// values. A caller that edits an entry, for example to scale Slash from configuration,
        /// changes only its own copy, and later calls start from these literals again. Entries come
        /// back in source order: Meadows-to-Ashlands axes, then daggers, then maces, then swords.
        /// Code that indexes the result positionally depends on that order.
        /// </summary>
        internal static WeaponDef[] All()
        {
            // The element type is inferred from the WeaponDef initializers, so the result is
            // WeaponDef[]. Within this array a few options appear on only some entries. ClassFrom
            // is set only on the five sword entries. DualMaceAnimations is set only on the five
            // mace entries, which all use BasePrefab "AxeEarly". The two daggers based on
            // "KnifeSkollAndHati" are the only entries with KeepBaseBlock. FlatStationLevel
            // appears only on Skorafell, HitEffectsFrom only on Eldskruggar, and the Heavy* damage
            // values only on Floamolar. AshenFangs sets UpgraderItem without UpgraderFrom. Both
            // Ashlands entries pass the literal "blackforge" as Station instead of a Jotunn
            // CraftingStations constant.
            return new[]
            {
                new WeaponDef // FetidMyra
                {
                    Key = "FetidMyra", PrefabName = "SwampDualAxes", DisplayName = "FetidMyra",
                    Description = "Weathered iron axes, pulled from the bog and sharpened for a fight.",
                    Slash = 55f, SlashPerLevel = 5f, Chop = 45f, ChopPerLevel = 4f, Poison = 15f, PoisonPerLevel = 5f,
                    BlockArmor = 20f, BlockForce = 20f, BlockForcePerLevel = 5f, ParryBonus = 2f, Durability = 300f,
                    Station = CraftingStations.Forge, MinStationLevel = 1,
                    UpgraderFrom = "AxeIron", UpgraderItem = "Upgrader2Weapon",
                    Requirements = new[]
                    {
                        new RequirementConfig("ElderBark", 20, 0, true),
                        new RequirementConfig("Iron", 40, 20, true),
                        new RequirementConfig("Guck", 5, 2, true),
                        new RequirementConfig("LeatherScraps", 10, 0, true)
                    },
                    ModelFile = "FetidMyra.obj", TextureFile = "FetidMyra.png", IconFile = "FetidMyra_icon.png",
                    ModelScale = 0.48f, GripHeight = 0.28f,
                    HandOffset = new Vector3(0.010f, 0.090f, 0.050f), HandRotation = new Vector3(0f, -10f, -40f)
                },
                new WeaponDef // Emberfang
                {
                    Key = "Emberfang", PrefabName = "PlainsDualAxes", DisplayName = "Hels Grin",
                    Description = "Black metal axes with embers still burning deep in the steel.",
                    Slash = 80f, SlashPerLevel = 5f, Chop = 60f, ChopPerLevel = 3f, Pierce = 15f, PierceLevel = 3f,
                    Fire = 8f, BackstabBonus = 3f, BlockArmor = 39f, BlockForce = 20f, BlockForcePerLevel = 5f,
                    ParryBonus = 2f, Durability = 300f, DurabilityPerLevel = 50f,
                    CopyRecipeFrom = "AxeBlackMetal", KeepOwnRequirements = true,
                    Station = CraftingStations.Forge, MinStationLevel = 2,
                    UpgraderFrom = "AxeBlackMetal", UpgraderItem = "Upgrader4Weapon",
                    Requirements = new[]
                    {
                        new RequirementConfig("BlackMetal", 20, 10, true),
                        new RequirementConfig("SurtlingCore", 2, 0, true),
                        new RequirementConfig("LinenThread", 5, 5, true),
                        new RequirementConfig("FineWood", 8, 0, true)
                    },
                    ModelFile = "Emberfang.obj", TextureFile = "Emberfang.png",
                    EmissionFile = "Emberfang_emission.png", IconFile = "Emberfang_icon.png",
                    ModelScale = 0.50f, GripHeight = 0.24f, EmissionIntensity = 1.5f,
                    HandOffset = new Vector3(0.010f, 0.100f, 0.020f), HandRotation = new Vector3(0f, 5f, -10f)
                },
                new WeaponDef // Jokull & Tindur
                {
                    Key = "JokullTindur", PrefabName = "MountainDualDaggers", DisplayName = "J\u00f6kull & Tindur",
                    Description = "Twin daggers of glacier ice and silver, cold enough to burn.",
                    BasePrefab = "KnifeSkollAndHati",
                    Slash = 16f, SlashPerLevel = 3f, Pierce = 16f, PierceLevel = 3f, Spirit = 6f, SpiritLevel = 3f,
                    Frost = 6f, FrostLevel = 3f,
                    KeepBaseBlock = true, BlockForce = 15f, ParryBonus = 4.5f,
                    AttackStamina = 8f, SecondaryStamina = 20f, Durability = 300f,
                    CopyRecipeFrom = "SwordSilver", KeepOwnRequirements = true,
                    Station = CraftingStations.Forge, MinStationLevel = 3,
                    UpgraderFrom = "KnifeSilver", UpgraderItem = "Upgrader3Weapon",
                    Requirements = new[]
                    {
                        new RequirementConfig("Silver", 20, 10, true),
                        new RequirementConfig("LeatherScraps", 5, 0, true),
                        new RequirementConfig("FreezeGland", 10, 0, true),
                        new RequirementConfig("Obsidian", 10, 5, true)
                    },
                    UseBuiltInFallback = false, AlignHolster = true,
                    ModelFile = "JokullTindur.obj", TextureFile = "JokullTindur.png", IconFile = "JokullTindur_icon.png",
                    ModelScale = 0.85f, GripHeight = 0.20f,
                    HandOffset = new Vector3(0f, 0.100f, 0.040f), HandRotation = new Vector3(0f, 0f, 0f)
                },
                new WeaponDef // Skorafell
                {
                    // Plain twin daggers like Vanilla Plus's Skoll & Hati - no blade of their own.
                    Key = "Skorafell", PrefabName = "EikthyrDualDaggers", DisplayName = "Skorafell",
                    Description = "Twin daggers carved from Eikthyr's antlers, still crackling with the storm.",
                    BasePrefab = "KnifeSkollAndHati",
                    Slash = 8f, SlashPerLevel = 2f, Pierce = 8f, PierceLevel = 2f, Lightning = 6f, LightningLevel = 2f,
                    BackstabBonus = 6f,
                    BlockArmor = 6f, BlockForce = 10f, BlockForcePerLevel = 0f, ParryBonus = 3f,
                    AttackStamina = 5f, SecondaryStamina = 14f, Durability = 300f,
                    Station = CraftingStations.Workbench, MinStationLevel = 3,
                    UpgraderFrom = "KnifeFlint", UpgraderItem = "Upgrader0Weapon", FlatStationLevel = true,
                    Requirements = new[]
                    {
                        new RequirementConfig("DeerHide", 5, 0, true),
                        new RequirementConfig("BoneFragments", 10, 5, true),
                        new RequirementConfig("HardAntler", 2, 1, true),
                        new RequirementConfig("LeatherScraps", 2, 0, true)
                    },
                    UseBuiltInFallback = false, AlignHolster = true,
                    ModelFile = "Skorafell.obj", TextureFile = "Skorafell.png", IconFile = "Skorafell_icon.png",
                    ModelScale = 0.92f, GripHeight = 0.20f,
                    HandOffset = new Vector3(0f, 0.095f, 0.035f), HandRotation = new Vector3(0f, 8f, -12f)
                },
                new WeaponDef // Ashen Fangs
                {
                    // Daggers forged of flametal and ash. Crafting/upgraded at the black forge.
                    Key = "AshenFangs", PrefabName = "AshlandsDualDaggers", DisplayName = "Ashen Fangs",
                    Description = "Twin daggers forged from flametal and charred bone, still smouldering.",
                    BasePrefab = "KnifeSkollAndHati",
                    Slash = 55f, SlashPerLevel = 5f, Pierce = 55f, PierceLevel = 5f, Fire = 40f, FireLevel = 4f,
                    Spirit = 10f, SpiritLevel = 0f,
                    BackstabBonus = 6f,
                    KeepBaseBlock = true,
                    AttackStamina = 10f, SecondaryStamina = 25f,
                    Knockback = 12f, StaggerPrimary = 90f, SecondaryForceMultiplier = 0f, StaggerSecondary = 130f,
                    Durability = 400f, Station = "blackforge", MinStationLevel = 1,
                    UpgraderItem = "Upgrader6Weapon",
                    Requirements = new[]
                    {
                        new RequirementConfig("Obsidian", 20, 0, true),
                        new RequirementConfig("CharredBone", 20, 5, true),
                        new RequirementConfig("AskHide", 5, 0, true),
                        new RequirementConfig("FlametalNew", 30, 10, true)
                    },
                    UseBuiltInFallback = false, AlignHolster = true,
                    ModelFile = "AshenFangs.obj", TextureFile = "AshenFangs.png",
                    EmissionFile = "AshenFangs_emission.png", EmissionIntensity = 1.5f, IconFile = "AshenFangs_icon.png",
                    ModelScale = 1.0f, GripHeight = 0.18f,
                    HandOffset = new Vector3(0f, 0.095f, 0.034f), HandRotation = new Vector3(0f, -5f, -8f)
                },
                new WeaponDef // Barrskógr — long spiked wood + bronze maces; like VanillaPlus (axe swings + stagger)
                {
                    PrefabName = "BlackForestDualMaces", DisplayName = "Barrsk\u00f3gr",
                    Key = "Barrskogr", Description = "Twin spiked maces of dark wood and bronze, made to break whatever the Black Forest throws at you.", BasePrefab = "AxeEarly", DualMaceAnimations = true,
                    Blunt = 36f, BluntPerLevel = 3f,
                    BlockArmor = 16f, BlockForce = 20f, BlockForcePerLevel = 5f, ParryBonus = 2f,
                    AttackStamina = 8f, SecondaryStamina = 20f, Durability = 300f,
                    CopyRecipeFrom = "MaceBronze", KeepOwnRequirements = true,
                    Station = CraftingStations.Forge, MinStationLevel = 1,
                    UpgraderFrom = "MaceBronze", UpgraderItem = "Upgrader1Weapon",
                    Requirements = new[]
                    {
                        new RequirementConfig("Bronze", 20, 10, true),
                        new RequirementConfig("FineWood", 8, 0, true),
                        new RequirementConfig("LeatherScraps", 5, 0, true)
                    },
                    UseBuiltInFallback = false, AlignHolster = true,
                    ModelFile = "Barrskogr.obj", TextureFile = "Barrskogr.png", IconFile = "Barrskogr_icon.png",
                    ModelScale = 0.38f, GripHeight = 0.16f,
                    HandOffset = new Vector3(0f, 0.100f, 0.040f), HandRotation = new Vector3(0f, 0f, 0f)
                },
                new WeaponDef // Flóamolar — VanillaPlus-style blunt + poison maces, blocking and parrying
                {
                    PrefabName = "SwampDualMaces", DisplayName = "Fl\u00f3amolar",
                    Key = "Floamolar", Description = "Twin bog-iron hammers caged around glowing swamp rot. Every blow leaves poison behind.", BasePrefab = "AxeEarly", DualMaceAnimations = true,
                    Blunt = 45f, BluntPerLevel = 6f, Poison = 15f, PoisonPerLevel = 3f,
                    HeavyBlunt = 110f, HeavyBluntPerLevel = 15f, HeavyPoison = 25f, HeavyPoisonPerLevel = 5f,
                    StaggerPrimary = 65f, StaggerSecondary = 300f,
                    BlockArmor = 24f, BlockForce = 32f, BlockForcePerLevel = 5f, ParryBonus = 2f,
                    AttackStamina = 12f, SecondaryStamina = 25f, Durability = 400f,
                    Station = CraftingStations.Forge, MinStationLevel = 2,
                    Requirements = new[]
                    {
                        new RequirementConfig("Iron", 40, 20, true),
                        new RequirementConfig("Root", 5, 0, true),
                        new RequirementConfig("Guck", 15, 5, true),
                        new RequirementConfig("Ooze", 5, 0, true)
                    },
                    UpgraderFrom = "MaceIron", UpgraderItem = "Upgrader2Weapon",
                    UseBuiltInFallback = false, AlignHolster = true,
                    ModelFile = "Floamolar.obj", TextureFile = "Floamolar.png",
                    EmissionFile = "Floamolar_emission.png", EmissionIntensity = 1.5f, IconFile = "Floamolar_icon.png",
                    ModelScale = 0.36f, GripHeight = 0.30f,
                    HandOffset = new Vector3(0f, 0.100f, 0.040f), HandRotation = new Vector3(0f, 0f, 0f)
                },
                new WeaponDef // Bergvofur — VanillaPlus blunt + frost/spirit maces, blocking and parrying
                {
                    PrefabName = "MountainDualMaces", DisplayName = "Bergvofur",
                    Key = "Bergvofur", Description = "Twin silver hammers bound in frozen wolfhide, humming with the cold spirits of the peaks.", BasePrefab = "AxeEarly", DualMaceAnimations = true,
                    Blunt = 20f, BluntPerLevel = 0f, Frost = 30f, FrostLevel = 7f, Spirit = 30f, SpiritLevel = 7f,
                    BackstabBonus = 3f, Knockback = 90f, StaggerPrimary = 40f,
                    BlockArmor = 32f, BlockForce = 25f, BlockForcePerLevel = 5f, ParryBonus = 2f,
                    AttackStamina = 15f, SecondaryStamina = 28f, Durability = 400f,
                    Station = CraftingStations.Forge, MinStationLevel = 2,
                    Requirements = new[]
                    {
                        new RequirementConfig("Silver", 40, 20, true),
                        new RequirementConfig("FreezeGland", 10, 5, true),
                        new RequirementConfig("ElderBark", 15, 0, true),
                        new RequirementConfig("WolfPelt", 10, 0, true),
                        new RequirementConfig("YmirRemains", 10, 0, true)
                    },
                    UpgraderFrom = "MaceSilver", UpgraderItem = "Upgrader3Weapon",
                    UseBuiltInFallback = false, AlignHolster = true,
                    ModelFile = "Bergvofur.obj", TextureFile = "Bergvofur.png",
                    EmissionFile = "Bergvofur_emission.png", EmissionIntensity = 1.5f, IconFile = "Bergvofur_icon.png",
                    ModelScale = 0.34f, GripHeight = 0.35f,
                    HandOffset = new Vector3(0f, 0.100f, 0.040f), HandRotation = new Vector3(0f, 0f, 0f)
                },
                new WeaponDef // Sálgaddar — VanillaPlus blunt + pierce/spirit/fire maces, blocking and parrying
                {
                    PrefabName = "PlainsDualMaces", DisplayName = "S\u00e1lgaddar",
                    Key = "Salgaddar", Description = "Twin spiked maces of black metal, their caged hearts burning with stolen souls.", BasePrefab = "AxeEarly", DualMaceAnimations = true,
                    Blunt = 40f, BluntPerLevel = 0f, Pierce = 35f, PierceLevel = 5f, Spirit = 10f, SpiritLevel = 5f, Fire = 10f, FireLevel = 5f,
                    StaggerPrimary = 80f,
                    BlockArmor = 40f, BlockForce = 30f, BlockForcePerLevel = 5f, ParryBonus = 2f,
                    AttackStamina = 16f, SecondaryStamina = 32f, Durability = 400f,
                    Station = CraftingStations.Forge, MinStationLevel = 3,
                    Requirements = new[]
                    {
                        new RequirementConfig("BjornHide", 10, 0, true),
                        new RequirementConfig("Silver", 20, 10, true),
                        new RequirementConfig("BlackMetal", 20, 10, true),
                        new RequirementConfig("SurtlingCore", 2, 0, true),
                        new RequirementConfig("FineWood", 20, 0, true)
                    },
                    UpgraderFrom = "MaceNeedle", UpgraderItem = "Upgrader4Weapon",
                    UseBuiltInFallback = false, AlignHolster = true,
                    ModelFile = "Salgaddar.obj", TextureFile = "Salgaddar.png",
                    EmissionFile = "Salgaddar_emission.png", EmissionIntensity = 1.5f, IconFile = "Salgaddar_icon.png",
                    ModelScale = 0.38f, GripHeight = 0.22f,
                    HandOffset = new Vector3(0f, 0.100f, 0.040f), HandRotation = new Vector3(0f, 0f, 0f)
                },
                new WeaponDef // Eldskruggar — flametal maces from the local Ashlands, crafted at the black forge
                {
                    PrefabName = "AshlandsDualMaces", DisplayName = "Eldskruggar",
                    Key = "Eldskruggar", Description = "Twin flametal maces that crack with storm fire. Every blow calls lightning down on the next foe.", BasePrefab = "AxeEarly", DualMaceAnimations = true,
                    Blunt = 80f, BluntPerLevel = 8f, Fire = 35f, FireLevel = 8f, Lightning = 25f, LightningLevel = 4f, Spirit = 10f, SpiritLevel = 3f,
                    Knockback = 150f, StaggerPrimary = 500f,
                    BlockArmor = 50f, BlockForce = 32f, BlockForcePerLevel = 5f, ParryBonus = 2f,
                    AttackStamina = 18f, SecondaryStamina = 35f, Durability = 500f,
                    HitEffectsFrom = "MaceEldner",
                    Station = "blackforge", MinStationLevel = 3,
                    Requirements = new[]
                    {
                        new RequirementConfig("MoltenCore", 2, 0, true),
                        new RequirementConfig("CharredBone", 20, 0, true),
                        new RequirementConfig("FlametalNew", 30, 15, true),
                        new RequirementConfig("AskHide", 4, 0, true),
                        new RequirementConfig("GemstoneBlue", 2, 1, true),
                        new RequirementConfig("SulfurStone", 10, 0, true)
                    },
                    UpgraderFrom = "MaceEldner", UpgraderItem = "Upgrader6Weapon",
                    UseBuiltInFallback = false, AlignHolster = true,
                    ModelFile = "Eldskruggar.obj", TextureFile = "Eldskruggar.png",
                    EmissionFile = "Eldskruggar_emission.png", EmissionIntensity = 1.5f, IconFile = "Eldskruggar_icon.png",
                    ModelScale = 0.34f, GripHeight = 0.33f,
                    HandOffset = new Vector3(0f, 0.100f, 0.040f), HandRotation = new Vector3(0f, 0f, 0f)
                },
                new WeaponDef // Hrausthorn — antler and bone swords
                {
                    Key = "Hrausthorn", PrefabName = "MeadowsDualSwords", DisplayName = "Hrausthorn",
                    Description = "Twin swords of antler and bone, carved with a Sowilo rune that crackles with the first storm of spring.",
                    BasePrefab = "AxeEarly", ClassFrom = "SwordBronze",
                    Slash = 15f, SlashPerLevel = 3f, Lightning = 6f, LightningLevel = 2f, BackstabBonus = 2.5f,
                    StaggerPrimary = 26f, BlockArmor = 8f, BlockForce = 12f, BlockForcePerLevel = 5f, ParryBonus = 2f,
                    AttackStamina = 6f, SecondaryStamina = 15f, Durability = 300f,
                    Station = CraftingStations.Workbench, MinStationLevel = 2,
                    Requirements = new[]
                    {
                        new RequirementConfig("BoneFragments", 10, 5, true), new RequirementConfig("LeatherScraps", 4, 0, true),
                        new RequirementConfig("HardAntler", 4, 2, true), new RequirementConfig("DeerHide", 6, 0, true)
                    },
                    UpgraderFrom = "KnifeFlint", UpgraderItem = "Upgrader0Weapon",
                    UseBuiltInFallback = false, AlignHolster = true,
                    ModelFile = "Hrausthorn.obj", TextureFile = "Hrausthorn.png",
                    EmissionFile = "Hrausthorn_emission.png", EmissionIntensity = 1.5f, IconFile = "Hrausthorn_icon.png",
                    ModelScale = 0.45f, GripHeight = 0.13f,
                    HandOffset = new Vector3(0f, 0.100f, 0.040f), HandRotation = new Vector3(0f, 0f, 0f)
                },
                new WeaponDef // Eirskogar — bronze swords with surtling-core warmth
                {
                    Key = "Eirskogar", PrefabName = "BlackForestDualSwords", DisplayName = "Eirsk\u00f3gar",
                    Description = "Twin bronze swords forged around smouldering surtling cores, still warm from the fire that made them.",
                    BasePrefab = "AxeEarly", ClassFrom = "SwordBronze",
                    Slash = 30f, SlashPerLevel = 4f, Fire = 6f, FireLevel = 2f, BackstabBonus = 3f,
                    StaggerPrimary = 32f, StaggerSecondary = 90f,
                    BlockArmor = 12f, BlockForce = 15f, BlockForcePerLevel = 5f, ParryBonus = 2f,
                    AttackStamina = 7f, SecondaryStamina = 14f, Durability = 400f,
                    Station = CraftingStations.Forge, MinStationLevel = 1,
                    Requirements = new[]
                    {
                        new RequirementConfig("BoneFragments", 8, 5, true), new RequirementConfig("Bronze", 20, 10, true),
                        new RequirementConfig("SurtlingCore", 2, 1, true), new RequirementConfig("RoundLog", 2, 0, true),
                        new RequirementConfig("TrollHide", 4, 0, true)
                    },
                    UpgraderFrom = "SwordBronze", UpgraderItem = "Upgrader1Weapon",
                    UseBuiltInFallback = false, AlignHolster = true,
                    ModelFile = "Eirskogar.obj", TextureFile = "Eirskogar.png",
                    EmissionFile = "Eirskogar_emission.png", EmissionIntensity = 1.5f, IconFile = "Eirskogar_icon.png",
                    ModelScale = 0.45f, GripHeight = 0.21f,
                    HandOffset = new Vector3(0f, 0.100f, 0.040f), HandRotation = new Vector3(0f, 0f, 0f)
                },
                new WeaponDef // Fenormar — bog-iron swords
                {
                    Key = "Fenormar", PrefabName = "SwampDualSwords", DisplayName = "Fenormar",
                    Description = "Twin iron swords pulled from the bog, their edges weeping a slow poison.",
                    BasePrefab = "AxeEarly", ClassFrom = "SwordIron",
                    Slash = 45f, SlashPerLevel = 4f, Poison = 10f, PoisonPerLevel = 5f, Pierce = 10f, PierceLevel = 2f,
                    StaggerPrimary = 50f, StaggerSecondary = 140f,
                    BlockArmor = 18f, BlockForce = 20f, BlockForcePerLevel = 5f, ParryBonus = 2f,
                    AttackStamina = 9f, SecondaryStamina = 18f, Durability = 400f,
                    Station = CraftingStations.Forge, MinStationLevel = 2,
                    Requirements = new[]
                    {
                        new RequirementConfig("Iron", 30, 15, true), new RequirementConfig("Guck", 10, 5, true),
                        new RequirementConfig("ElderBark", 10, 0, true), new RequirementConfig("Ooze", 10, 5, true)
                    },
                    UpgraderFrom = "SwordIron", UpgraderItem = "Upgrader2Weapon",
                    UseBuiltInFallback = false, AlignHolster = true,
                    ModelFile = "Fenormar.obj", TextureFile = "Fenormar.png",
                    EmissionFile = "Fenormar_emission.png", EmissionIntensity = 1.5f, IconFile = "Fenormar_icon.png",
                    ModelScale = 0.45f, GripHeight = 0.18f,
                    HandOffset = new Vector3(0f, 0.100f, 0.040f), HandRotation = new Vector3(0f, 0f, 0f)
                },
                new WeaponDef // Berghrím — Moder's mountain, with ice runes
                {
                    Key = "Berghrim", PrefabName = "MountainDualSwords", DisplayName = "Berghr\u00edm",
                    Description = "Twin silver swords etched with frost-runes, bound in wolf fur against the mountain cold.",
                    BasePrefab = "AxeEarly", ClassFrom = "SwordSilver",
                    Slash = 60f, SlashPerLevel = 6f, Spirit = 25f, SpiritLevel = 5f, Frost = 20f, FrostLevel = 5f,
                    StaggerPrimary = 60f, StaggerSecondary = 200f,
                    BlockArmor = 25f, BlockForce = 20f, BlockForcePerLevel = 5f, ParryBonus = 2f,
                    AttackStamina = 12f, SecondaryStamina = 22f, Durability = 300f,
                    Station = CraftingStations.Forge, MinStationLevel = 2,
                    Requirements = new[]
                    {
                        new RequirementConfig("Silver", 30, 15, true), new RequirementConfig("Obsidian", 10, 0, true),
                        new RequirementConfig("FreezeGland", 20, 5, true), new RequirementConfig("WolfPelt", 10, 2, true)
                    },
                    UpgraderFrom = "SwordSilver", UpgraderItem = "Upgrader3Weapon",
                    UseBuiltInFallback = false, AlignHolster = true,
                    ModelFile = "Berghrim.obj", TextureFile = "Berghrim.png",
                    EmissionFile = "Berghrim_emission.png", EmissionIntensity = 1.5f, IconFile = "Berghrim_icon.png",
                    ModelScale = 0.45f, GripHeight = 0.13f,
                    HandOffset = new Vector3(0f, 0.100f, 0.040f), HandRotation = new Vector3(0f, 0f, 0f)
                },
                new WeaponDef // Hyminglitnir — Plains, with ruby gems
                {
                    Key = "Hyminglitnir", PrefabName = "PlainsDualSwords", DisplayName = "Hyminglitnir",
                    Description = "Twin black metal swords set with burning rubies, their edges bright as the sky over the plains.",
                    BasePrefab = "AxeEarly", ClassFrom = "SwordBlackmetal",
                    Slash = 80f, SlashPerLevel = 6f, Fire = 10f, FireLevel = 2f, Spirit = 5f, SpiritLevel = 2f,
                    BackstabBonus = 3f, StaggerPrimary = 90f, StaggerSecondary = 270f,
                    BlockArmor = 36f, BlockForce = 22f, BlockForcePerLevel = 5f, ParryBonus = 2.5f,
                    AttackStamina = 15f, SecondaryStamina = 30f, Durability = 400f,
                    Station = CraftingStations.Forge, MinStationLevel = 2,
                    Requirements = new[]
                    {
                        new RequirementConfig("Ruby", 4, 0, true), new RequirementConfig("BlackMetal", 30, 15, true),
                        new RequirementConfig("LoxPelt", 4, 2, true), new RequirementConfig("LinenThread", 20, 0, true),
                        new RequirementConfig("Ectoplasm", 4, 0, true)
                    },
                    UpgraderFrom = "SwordBlackmetal", UpgraderItem = "Upgrader4Weapon",
                    UseBuiltInFallback = false, AlignHolster = true,
                    ModelFile = "Hyminglitnir.obj", TextureFile = "Hyminglitnir.png",
                    EmissionFile = "Hyminglitnir_emission.png", EmissionIntensity = 1.5f, IconFile = "Hyminglitnir_icon.png",
                    ModelScale = 0.45f, GripHeight = 0.11f,
                    HandOffset = new Vector3(0f, 0.100f, 0.040f), HandRotation = new Vector3(0f, 0f, 0f)
                }
            };
        }
    }
}
