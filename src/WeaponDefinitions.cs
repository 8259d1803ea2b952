/*
 * Builds the mod's full table of twin weapons as WeaponDef objects, one per weapon, and hands it
 * to whoever calls All. Each entry pairs combat numbers with crafting data, made of a station
 * name, a station level and Jotunn RequirementConfig materials, and with asset file names, scale
 * and hand-placement vectors. Nothing is cached or shared, because the single method builds a
 * fresh array on every call. The entries fall into families by the BasePrefab they name: none for
 * the axes, KnifeSkollAndHati for the daggers, AxeEarly for the maces and swords, and
 * FistFenrirClaw for the fists.
 */
using Jotunn.Configs;
using UnityEngine;

namespace DualWeapons
{
    /// <summary>
    /// The class has no fields or state; All is its only member. Because both the class and the
    /// method are internal, any code in the assembly can call it at any time, in any order.
    /// </summary>
    internal static class WeaponDefinitions
    {
        /// <summary>
        /// Returns seventeen entries in a fixed order: two axes, three daggers, five maces, five
        /// swords and two fists. The result is never null or empty. Each call constructs new
        /// WeaponDef and RequirementConfig objects, so a caller that edits a returned entry or the
        /// array changes only its own copy. Two calls yield distinct objects, which compare unequal
        /// by reference. Every Key and every PrefabName appears exactly once in the list.
        /// </summary>
        internal static WeaponDef[] All()
        {
            // The new[] infers WeaponDef[] from its elements. Any property an entry leaves out
            // keeps whatever default WeaponDef declares; for example, FetidMyra sets no
            // BasePrefab, stamina or EmissionFile. The per-level names are not uniform. Slash,
            // Chop, Poison, Blunt, HeavyBlunt, HeavyPoison, BlockForce and Durability use a
            // PerLevel suffix, while Pierce, Spirit, Frost, Fire and Lightning use a Level suffix,
            // as in PierceLevel and FireLevel. A new entry must use the exact property name. Some
            // increments are written out as 0 next to their base value, such as Bergvofur's
            // BluntPerLevel, AshenFangs' SpiritLevel and Skorafell's BlockForcePerLevel.
            return new[]
            {
            new WeaponDef
            {
                // Every entry names its ModelFile, TextureFile, IconFile and any EmissionFile
                // after Key, not after DisplayName; Emberfang, for instance, displays as "Hels
                // Grin". Renaming a Key therefore means renaming its asset files as well. Each
                // RequirementConfig takes an item name, an amount, an amount per level and a
                // recover flag, and the flag is true everywhere here. For example, ("Iron", 40,
                // 20, true) asks for 40 Iron to craft and gives 20 as the per-level amount.
                // ("ElderBark", 20, 0, true) gives 0 per level, so it adds nothing beyond the
                // first craft.
                Key = "FetidMyra",
                PrefabName = "SwampDualAxes",
                DisplayName = "FetidMyra",
                Description = "Weathered iron axes, pulled from the bog and sharpened for a fight.",
                Slash = 55, SlashPerLevel = 5,
                Chop = 45, ChopPerLevel = 4,
                Poison = 15, PoisonPerLevel = 5,
                BlockArmor = 20, BlockForce = 20, BlockForcePerLevel = 5, ParryBonus = 2,
                Durability = 300,
                Station = CraftingStations.Forge, MinStationLevel = 1,
                UpgraderFrom = "AxeIron", UpgraderItem = "Upgrader2Weapon",
                Requirements = new[]
                {
                    new RequirementConfig("ElderBark", 20, 0, true),
                    new RequirementConfig("Iron", 40, 20, true),
                    new RequirementConfig("Guck", 5, 2, true),
                    new RequirementConfig("LeatherScraps", 10, 0, true)
                },
                ModelFile = "FetidMyra.obj",
                TextureFile = "FetidMyra.jpg",
                IconFile = "FetidMyra_icon.png",
                ModelScale = 0.48f,
                GripHeight = 0.28f,
                HandOffset = new Vector3(0.01f, 0.09f, 0.05f),
                HandRotation = new Vector3(0f, -10f, -40f)
            },
            new WeaponDef
            {
                Key = "Emberfang",
                PrefabName = "PlainsDualAxes",
                DisplayName = "Hels Grin",
                Description = "Black metal axes with embers still burning deep in the steel.",
                Slash = 80, SlashPerLevel = 5,
                Chop = 60, ChopPerLevel = 3,
                Pierce = 15, PierceLevel = 3,
                Fire = 8, BackstabBonus = 3,
                BlockArmor = 39, BlockForce = 20, BlockForcePerLevel = 5, ParryBonus = 2,
                Durability = 300, DurabilityPerLevel = 50,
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
                ModelFile = "Emberfang.obj",
                TextureFile = "Emberfang.jpg",
                EmissionFile = "Emberfang_emission.png",
                IconFile = "Emberfang_icon.png",
                ModelScale = 0.5f,
                GripHeight = 0.24f,
                EmissionIntensity = 1.5f,
                HandOffset = new Vector3(0.01f, 0.10f, 0.02f),
                HandRotation = new Vector3(0f, 5f, -10f)
            },
            new WeaponDef
            {
                Key = "JokullTindur",
                PrefabName = "MountainDualDaggers",
                DisplayName = "Jökull & Tindur",
                Description = "Twin daggers of glacier ice and silver, cold enough to burn.",
                BasePrefab = "KnifeSkollAndHati",
                Slash = 16, SlashPerLevel = 3,
                Pierce = 16, PierceLevel = 3,
                Spirit = 6, SpiritLevel = 3,
                Frost = 6, FrostLevel = 3,
                KeepBaseBlock = true,
                BlockForce = 15, ParryBonus = 4.5f,
                AttackStamina = 8, SecondaryStamina = 20,
                Durability = 300,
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
                UseBuiltInFallback = false,
                AlignHolster = true,
                ModelFile = "JokullTindur.obj",
                TextureFile = "JokullTindur.jpg",
                IconFile = "JokullTindur_icon.png",
                ModelScale = 0.85f,
                GripHeight = 0.20f,
                HandOffset = new Vector3(0f, 0.10f, 0.04f),
                HandRotation = new Vector3(0f, 0f, 0f)
            },
            new WeaponDef
            {
                Key = "Skorafell",
                PrefabName = "EikthyrDualDaggers",
                DisplayName = "Skorafell",
                Description = "Twin daggers carved from Eikthyr's antlers, still crackling with the storm.",
                BasePrefab = "KnifeSkollAndHati",
                Slash = 8, SlashPerLevel = 2,
                Pierce = 8, PierceLevel = 2,
                Lightning = 6, LightningLevel = 2,
                BackstabBonus = 6,
                BlockArmor = 6, BlockForce = 10, BlockForcePerLevel = 0, ParryBonus = 3,
                AttackStamina = 5, SecondaryStamina = 14,
                Durability = 300,
                Station = CraftingStations.Workbench, MinStationLevel = 3,
                UpgraderFrom = "KnifeFlint", UpgraderItem = "Upgrader0Weapon",
                FlatStationLevel = true,
                Requirements = new[]
                {
                    new RequirementConfig("DeerHide", 5, 0, true),
                    new RequirementConfig("BoneFragments", 10, 5, true),
                    new RequirementConfig("HardAntler", 2, 1, true),
                    new RequirementConfig("LeatherScraps", 2, 0, true)
                },
                UseBuiltInFallback = false,
                AlignHolster = true,
                ModelFile = "Skorafell.obj",
                TextureFile = "Skorafell.jpg",
                IconFile = "Skorafell_icon.png",
                ModelScale = 0.92f,
                GripHeight = 0.20f,
                HandOffset = new Vector3(0f, 0.095f, 0.035f),
                HandRotation = new Vector3(0f, 8f, -12f)
            },
            new WeaponDef
            {
                Key = "AshenFangs",
                PrefabName = "AshlandsDualDaggers",
                DisplayName = "Ashen Fangs",
                Description = "Twin daggers forged from flametal and charred bone, still smouldering.",
                BasePrefab = "KnifeSkollAndHati",
                Slash = 55, SlashPerLevel = 5,
                Pierce = 55, PierceLevel = 5,
                Fire = 40, FireLevel = 4,
                Spirit = 10, SpiritLevel = 0,
                BackstabBonus = 6,
                KeepBaseBlock = true,
                AttackStamina = 10, SecondaryStamina = 25,
                Knockback = 12, StaggerPrimary = 90, SecondaryForceMultiplier = 0, StaggerSecondary = 130,
                Durability = 400,
                Station = "blackforge", MinStationLevel = 1,
                UpgraderItem = "Upgrader6Weapon",
                Requirements = new[]
                {
                    new RequirementConfig("Obsidian", 20, 0, true),
                    new RequirementConfig("CharredBone", 20, 5, true),
                    new RequirementConfig("AskHide", 5, 0, true),
                    new RequirementConfig("FlametalNew", 30, 10, true)
                },
                UseBuiltInFallback = false,
                AlignHolster = true,
                ModelFile = "AshenFangs.obj",
                TextureFile = "AshenFangs.jpg",
                EmissionFile = "AshenFangs_emission.png",
                EmissionIntensity = 1.5f,
                IconFile = "AshenFangs_icon.png",
                ModelScale = 1.0f,
                GripHeight = 0.18f,
                HandOffset = new Vector3(0f, 0.095f, 0.034f),
                HandRotation = new Vector3(0f, -5f, -8f)
            },
            new WeaponDef
            {
                Key = "Barrskogr",
                PrefabName = "BlackForestDualMaces",
                DisplayName = "Barrskógr",
                Description = "Twin spiked maces of dark wood and bronze, made to break whatever the Black Forest throws at you.",
                BasePrefab = "AxeEarly",
                DualMaceAnimations = true,
                Blunt = 36, BluntPerLevel = 3,
                BlockArmor = 16, BlockForce = 20, BlockForcePerLevel = 5, ParryBonus = 2,
                AttackStamina = 8, SecondaryStamina = 20,
                Durability = 300,
                CopyRecipeFrom = "MaceBronze", KeepOwnRequirements = true,
                Station = CraftingStations.Forge, MinStationLevel = 1,
                UpgraderFrom = "MaceBronze", UpgraderItem = "Upgrader1Weapon",
                Requirements = new[]
                {
                    new RequirementConfig("Bronze", 20, 10, true),
                    new RequirementConfig("FineWood", 8, 0, true),
                    new RequirementConfig("LeatherScraps", 5, 0, true)
                },
                UseBuiltInFallback = false,
                AlignHolster = true,
                ModelFile = "Barrskogr.obj",
                TextureFile = "Barrskogr.jpg",
                IconFile = "Barrskogr_icon.png",
                ModelScale = 0.38f,
                GripHeight = 0.16f,
                HandOffset = new Vector3(0f, 0.10f, 0.04f),
                HandRotation = new Vector3(0f, 0f, 0f)
            },
            new WeaponDef
            {
                Key = "Floamolar",
                PrefabName = "SwampDualMaces",
                DisplayName = "Flóamolar",
                Description = "Twin bog-iron hammers caged around glowing swamp rot. Every blow leaves poison behind.",
                BasePrefab = "AxeEarly",
                DualMaceAnimations = true,
                Blunt = 45, BluntPerLevel = 6,
                Poison = 15, PoisonPerLevel = 3,
                HeavyBlunt = 110, HeavyBluntPerLevel = 15,
                HeavyPoison = 25, HeavyPoisonPerLevel = 5,
                StaggerPrimary = 65, StaggerSecondary = 300,
                BlockArmor = 24, BlockForce = 32, BlockForcePerLevel = 5, ParryBonus = 2,
                AttackStamina = 12, SecondaryStamina = 25,
                Durability = 400,
                Station = CraftingStations.Forge, MinStationLevel = 2,
                Requirements = new[]
                {
                    new RequirementConfig("Iron", 40, 20, true),
                    new RequirementConfig("Root", 5, 0, true),
                    new RequirementConfig("Guck", 15, 5, true),
                    new RequirementConfig("Ooze", 5, 0, true)
                },
                UpgraderFrom = "MaceIron", UpgraderItem = "Upgrader2Weapon",
                UseBuiltInFallback = false,
                AlignHolster = true,
                ModelFile = "Floamolar.obj",
                TextureFile = "Floamolar.jpg",
                EmissionFile = "Floamolar_emission.png",
                EmissionIntensity = 1.5f,
                IconFile = "Floamolar_icon.png",
                ModelScale = 0.36f,
                GripHeight = 0.30f,
                HandOffset = new Vector3(0f, 0.10f, 0.04f),
                HandRotation = new Vector3(0f, 0f, 0f)
            },
            new WeaponDef
            {
                Key = "Bergvofur",
                PrefabName = "MountainDualMaces",
                DisplayName = "Bergvofur",
                Description = "Twin silver hammers bound in frozen wolfhide, humming with the cold spirits of the peaks.",
                BasePrefab = "AxeEarly",
                DualMaceAnimations = true,
                Blunt = 20, BluntPerLevel = 0,
                Frost = 30, FrostLevel = 7,
                Spirit = 30, SpiritLevel = 7,
                BackstabBonus = 3,
                Knockback = 90, StaggerPrimary = 40,
                BlockArmor = 32, BlockForce = 25, BlockForcePerLevel = 5, ParryBonus = 2,
                AttackStamina = 15, SecondaryStamina = 28,
                Durability = 400,
                Station = CraftingStations.Forge, MinStationLevel = 2,
                Requirements = new[]
                {
                    new RequirementConfig("Silver", 40, 20, true),
                    new RequirementConfig("FreezeGland", 10, 5, true),
                    new RequirementConfig("WolfPelt", 10, 0, true),
                    new RequirementConfig("YmirRemains", 10, 0, true)
                },
                UpgraderFrom = "MaceSilver", UpgraderItem = "Upgrader3Weapon",
                UseBuiltInFallback = false,
                AlignHolster = true,
                ModelFile = "Bergvofur.obj",
                TextureFile = "Bergvofur.jpg",
                EmissionFile = "Bergvofur_emission.png",
                EmissionIntensity = 1.5f,
                IconFile = "Bergvofur_icon.png",
                ModelScale = 0.34f,
                GripHeight = 0.35f,
                HandOffset = new Vector3(0f, 0.10f, 0.04f),
                HandRotation = new Vector3(0f, 0f, 0f)
            },
            new WeaponDef
            {
                Key = "Salgaddar",
                PrefabName = "PlainsDualMaces",
                DisplayName = "Sálgaddar",
                Description = "Twin spiked maces of black metal, their caged hearts burning with stolen souls.",
                BasePrefab = "AxeEarly",
                DualMaceAnimations = true,
                Blunt = 40, BluntPerLevel = 0,
                Pierce = 35, PierceLevel = 5,
                Spirit = 10, SpiritLevel = 5,
                Fire = 10, FireLevel = 5,
                StaggerPrimary = 80,
                BlockArmor = 40, BlockForce = 30, BlockForcePerLevel = 5, ParryBonus = 2,
                AttackStamina = 16, SecondaryStamina = 32,
                Durability = 400,
                Station = CraftingStations.Forge, MinStationLevel = 3,
                Requirements = new[]
                {
                    new RequirementConfig("BjornHide", 10, 0, true),
                    new RequirementConfig("Silver", 20, 10, true),
                    new RequirementConfig("BlackMetal", 20, 10, true),
                    new RequirementConfig("SurtlingCore", 2, 0, true)
                },
                UpgraderFrom = "MaceNeedle", UpgraderItem = "Upgrader4Weapon",
                UseBuiltInFallback = false,
                AlignHolster = true,
                ModelFile = "Salgaddar.obj",
                TextureFile = "Salgaddar.jpg",
                EmissionFile = "Salgaddar_emission.png",
                EmissionIntensity = 1.5f,
                IconFile = "Salgaddar_icon.png",
                ModelScale = 0.38f,
                GripHeight = 0.22f,
                HandOffset = new Vector3(0f, 0.10f, 0.04f),
                HandRotation = new Vector3(0f, 0f, 0f)
            },
            new WeaponDef
            {
                Key = "Eldskruggar",
                PrefabName = "AshlandsDualMaces",
                DisplayName = "Eldskruggar",
                Description = "Twin flametal maces that crack with storm fire. Every blow calls lightning down on the next foe.",
                BasePrefab = "AxeEarly",
                DualMaceAnimations = true,
                Blunt = 80, BluntPerLevel = 8,
                Fire = 35, FireLevel = 8,
                Lightning = 25, LightningLevel = 4,
                Spirit = 10, SpiritLevel = 3,
                Knockback = 150, StaggerPrimary = 500,
                BlockArmor = 50, BlockForce = 32, BlockForcePerLevel = 5, ParryBonus = 2,
                AttackStamina = 18, SecondaryStamina = 35,
                Durability = 500,
                HitEffectsFrom = "MaceEldner",
                Station = "blackforge", MinStationLevel = 3,
                Requirements = new[]
                {
                    new RequirementConfig("MoltenCore", 2, 0, true),
                    new RequirementConfig("CharredBone", 20, 0, true),
                    new RequirementConfig("FlametalNew", 30, 15, true),
                    new RequirementConfig("AskHide", 4, 0, true)
                },
                UpgraderFrom = "MaceEldner", UpgraderItem = "Upgrader6Weapon",
                UseBuiltInFallback = false,
                AlignHolster = true,
                ModelFile = "Eldskruggar.obj",
                TextureFile = "Eldskruggar.jpg",
                EmissionFile = "Eldskruggar_emission.png",
                EmissionIntensity = 1.5f,
                IconFile = "Eldskruggar_icon.png",
                ModelScale = 0.34f,
                GripHeight = 0.33f,
                HandOffset = new Vector3(0f, 0.10f, 0.04f),
                HandRotation = new Vector3(0f, 0f, 0f)
            },
            new WeaponDef
            {
                Key = "Hrausthorn",
                PrefabName = "MeadowsDualSwords",
                DisplayName = "Hrausthorn",
                Description = "Twin swords of antler and bone, carved with a Sowilo rune that crackles with the first storm of spring.",
                BasePrefab = "AxeEarly", ClassFrom = "SwordBronze",
                Slash = 15, SlashPerLevel = 3,
                Lightning = 6, LightningLevel = 2,
                BackstabBonus = 2.5f,
                StaggerPrimary = 26,
                BlockArmor = 8, BlockForce = 12, BlockForcePerLevel = 5, ParryBonus = 2,
                AttackStamina = 6, SecondaryStamina = 15,
                Durability = 300,
                Station = CraftingStations.Workbench, MinStationLevel = 2,
                Requirements = new[]
                {
                    new RequirementConfig("BoneFragments", 10, 5, true),
                    new RequirementConfig("LeatherScraps", 4, 0, true),
                    new RequirementConfig("HardAntler", 4, 2, true),
                    new RequirementConfig("DeerHide", 6, 0, true)
                },
                UpgraderFrom = "KnifeFlint", UpgraderItem = "Upgrader0Weapon",
                UseBuiltInFallback = false,
                AlignHolster = true,
                ModelFile = "Hrausthorn.obj",
                TextureFile = "Hrausthorn.jpg",
                EmissionFile = "Hrausthorn_emission.png",
                EmissionIntensity = 1.5f,
                IconFile = "Hrausthorn_icon.png",
                ModelScale = 0.45f,
                GripHeight = 0.13f,
                HandOffset = new Vector3(0f, 0.10f, 0.04f),
                HandRotation = new Vector3(0f, 0f, 0f)
            },
            new WeaponDef
            {
                Key = "Eirskogar",
                PrefabName = "BlackForestDualSwords",
                DisplayName = "Eirskógar",
                Description = "Twin bronze swords forged around smouldering surtling cores, still warm from the fire that made them.",
                BasePrefab = "AxeEarly", ClassFrom = "SwordBronze",
                Slash = 30, SlashPerLevel = 4,
                Fire = 6, FireLevel = 2,
                BackstabBonus = 3,
                StaggerPrimary = 32, StaggerSecondary = 90,
                BlockArmor = 12, BlockForce = 15, BlockForcePerLevel = 5, ParryBonus = 2,
                AttackStamina = 7, SecondaryStamina = 14,
                Durability = 400,
                Station = CraftingStations.Forge, MinStationLevel = 1,
                Requirements = new[]
                {
                    new RequirementConfig("BoneFragments", 8, 5, true),
                    new RequirementConfig("Bronze", 20, 10, true),
                    new RequirementConfig("SurtlingCore", 2, 1, true),
                    new RequirementConfig("TrollHide", 4, 0, true)
                },
                UpgraderFrom = "SwordBronze", UpgraderItem = "Upgrader1Weapon",
                UseBuiltInFallback = false,
                AlignHolster = true,
                ModelFile = "Eirskogar.obj",
                TextureFile = "Eirskogar.jpg",
                EmissionFile = "Eirskogar_emission.png",
                EmissionIntensity = 1.5f,
                IconFile = "Eirskogar_icon.png",
                ModelScale = 0.45f,
                GripHeight = 0.21f,
                HandOffset = new Vector3(0f, 0.10f, 0.04f),
                HandRotation = new Vector3(0f, 0f, 0f)
            },
            new WeaponDef
            {
                Key = "Fenormar",
                PrefabName = "SwampDualSwords",
                DisplayName = "Fenormar",
                Description = "Twin iron swords pulled from the bog, their edges weeping a slow poison.",
                BasePrefab = "AxeEarly", ClassFrom = "SwordIron",
                Slash = 45, SlashPerLevel = 4,
                Poison = 10, PoisonPerLevel = 5,
                Pierce = 10, PierceLevel = 2,
                StaggerPrimary = 50, StaggerSecondary = 140,
                BlockArmor = 18, BlockForce = 20, BlockForcePerLevel = 5, ParryBonus = 2,
                AttackStamina = 9, SecondaryStamina = 18,
                Durability = 400,
                Station = CraftingStations.Forge, MinStationLevel = 2,
                Requirements = new[]
                {
                    new RequirementConfig("Iron", 30, 15, true),
                    new RequirementConfig("Guck", 10, 5, true),
                    new RequirementConfig("ElderBark", 10, 0, true),
                    new RequirementConfig("Ooze", 10, 5, true)
                },
                UpgraderFrom = "SwordIron", UpgraderItem = "Upgrader2Weapon",
                UseBuiltInFallback = false,
                AlignHolster = true,
                ModelFile = "Fenormar.obj",
                TextureFile = "Fenormar.jpg",
                EmissionFile = "Fenormar_emission.png",
                EmissionIntensity = 1.5f,
                IconFile = "Fenormar_icon.png",
                ModelScale = 0.45f,
                GripHeight = 0.18f,
                HandOffset = new Vector3(0f, 0.10f, 0.04f),
                HandRotation = new Vector3(0f, 0f, 0f)
            },
            new WeaponDef
            {
                Key = "Berghrim",
                PrefabName = "MountainDualSwords",
                DisplayName = "Berghrím",
                Description = "Twin silver swords etched with frost-runes, bound in wolf fur against the mountain cold.",
                BasePrefab = "AxeEarly", ClassFrom = "SwordSilver",
                Slash = 60, SlashPerLevel = 6,
                Spirit = 25, SpiritLevel = 5,
                Frost = 20, FrostLevel = 5,
                StaggerPrimary = 60, StaggerSecondary = 200,
                BlockArmor = 25, BlockForce = 20, BlockForcePerLevel = 5, ParryBonus = 2,
                AttackStamina = 12, SecondaryStamina = 22,
                Durability = 300,
                Station = CraftingStations.Forge, MinStationLevel = 2,
                Requirements = new[]
                {
                    new RequirementConfig("Silver", 30, 15, true),
                    new RequirementConfig("Obsidian", 10, 0, true),
                    new RequirementConfig("FreezeGland", 20, 5, true),
                    new RequirementConfig("WolfPelt", 10, 2, true)
                },
                UpgraderFrom = "SwordSilver", UpgraderItem = "Upgrader3Weapon",
                UseBuiltInFallback = false,
                AlignHolster = true,
                ModelFile = "Berghrim.obj",
                TextureFile = "Berghrim.jpg",
                EmissionFile = "Berghrim_emission.png",
                EmissionIntensity = 1.5f,
                IconFile = "Berghrim_icon.png",
                ModelScale = 0.45f,
                GripHeight = 0.13f,
                HandOffset = new Vector3(0f, 0.10f, 0.04f),
                HandRotation = new Vector3(0f, 0f, 0f)
            },
            new WeaponDef
            {
                Key = "Hyminglitnir",
                PrefabName = "PlainsDualSwords",
                DisplayName = "Hyminglitnir",
                Description = "Twin black metal swords set with burning rubies, their edges bright as the sky over the plains.",
                BasePrefab = "AxeEarly", ClassFrom = "SwordBlackmetal",
                Slash = 80, SlashPerLevel = 6,
                Fire = 10, FireLevel = 2,
                Spirit = 5, SpiritLevel = 2,
                BackstabBonus = 3,
                StaggerPrimary = 90, StaggerSecondary = 270,
                BlockArmor = 36, BlockForce = 22, BlockForcePerLevel = 5, ParryBonus = 2.5f,
                AttackStamina = 15, SecondaryStamina = 30,
                Durability = 400,
                Station = CraftingStations.Forge, MinStationLevel = 2,
                Requirements = new[]
                {
                    new RequirementConfig("Ruby", 4, 0, true),
                    new RequirementConfig("BlackMetal", 30, 15, true),
                    new RequirementConfig("LoxPelt", 4, 2, true),
                    new RequirementConfig("LinenThread", 20, 0, true)
                },
                UpgraderFrom = "SwordBlackmetal", UpgraderItem = "Upgrader4Weapon",
                UseBuiltInFallback = false,
                AlignHolster = true,
                ModelFile = "Hyminglitnir.obj",
                TextureFile = "Hyminglitnir.jpg",
                EmissionFile = "Hyminglitnir_emission.png",
                EmissionIntensity = 1.5f,
                IconFile = "Hyminglitnir_icon.png",
                ModelScale = 0.45f,
                GripHeight = 0.11f,
                HandOffset = new Vector3(0f, 0.10f, 0.04f),
                HandRotation = new Vector3(0f, 0f, 0f)
            },
            new WeaponDef
            {
                Key = "Galtarhnefar",
                PrefabName = "MeadowsDualFists",
                DisplayName = "Galtarhnefar",
                Description = "Bristled boar hide and tusk lashed over each fist. The meadows hit back.",
                BasePrefab = "FistFenrirClaw",
                Blunt = 10, BluntPerLevel = 2,
                Pierce = 6, PierceLevel = 1,
                BlockArmor = 6, BlockForce = 10, BlockForcePerLevel = 0, ParryBonus = 2,
                AttackStamina = 5, SecondaryStamina = 14,
                Durability = 300,
                Station = CraftingStations.Workbench, MinStationLevel = 2,
                UpgraderFrom = "KnifeFlint", UpgraderItem = "Upgrader0Weapon",
                Requirements = new[]
                {
                    new RequirementConfig("LeatherScraps", 8, 4, true),
                    new RequirementConfig("Flint", 6, 3, true),
                    new RequirementConfig("DeerHide", 4, 0, true),
                    new RequirementConfig("Wood", 4, 0, true)
                },
                UseBuiltInFallback = false,
                AlignHolster = true,
                ModelFile = "Galtarhnefar.obj",
                TextureFile = "Galtarhnefar.jpg",
                IconFile = "Galtarhnefar_icon.png",
                ModelScale = 1.5f,
                GripHeight = 0.5f,
                HandOffset = new Vector3(-0.01f, 0.035f, 0f),
                BendWithWrist = true,
                HandRotation = new Vector3(0f, 0f, 0f)
            },
            new WeaponDef
            {
                Key = "Myrhnefar",
                PrefabName = "SwampDualFists",
                DisplayName = "Mýrhnefar",
                Description = "Iron knuckles left to rust in the bog, spiked with draugr bone and slick with guck.",
                BasePrefab = "FistFenrirClaw",
                Blunt = 36, BluntPerLevel = 4,
                Pierce = 12, PierceLevel = 2,
                Poison = 12, PoisonPerLevel = 4,
                BlockArmor = 18, BlockForce = 18, BlockForcePerLevel = 4, ParryBonus = 2,
                AttackStamina = 8, SecondaryStamina = 20,
                Durability = 300,
                Station = CraftingStations.Forge, MinStationLevel = 2,
                UpgraderFrom = "MaceIron", UpgraderItem = "Upgrader2Weapon",
                Requirements = new[]
                {
                    new RequirementConfig("Iron", 20, 10, true),
                    new RequirementConfig("ElderBark", 10, 0, true),
                    new RequirementConfig("Guck", 5, 2, true),
                    new RequirementConfig("WitheredBone", 4, 0, true)
                },
                UseBuiltInFallback = false,
                AlignHolster = true,
                ModelFile = "Myrhnefar.obj",
                TextureFile = "Myrhnefar.jpg",
                EmissionFile = "Myrhnefar_emission.png",
                EmissionIntensity = 1.6f,
                IconFile = "Myrhnefar_icon.png",
                ModelScale = 1.5f,
                GripHeight = 0.18f,
                HandOffset = new Vector3(0.0556f, 0.04f, 0.0115f),
                BendWithWrist = true,
                WristBendFront = 0.05f,
                WristBendBack = 0.05f,
                HandRotation = new Vector3(0f, 0f, 0f),
                DripPoints = new[]
                {
                    new Vector3(-0.1197f, -0.0458f, -0.0328f),
                    new Vector3(-0.1208f, -0.0045f, -0.0325f),
                    new Vector3(-0.1147f, 0.0372f, -0.0325f)
                }
            }
            };
        }
    }
}
