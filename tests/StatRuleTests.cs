/*
 * These tests register hand-made WeaponDef values through Game.Register and check how the
 * definition drives config entries, stats, recipes and logged failures. Def gives a baseline:
 * durability 100, 3 Wood plus 1 per level with the last flag set, and Workbench at level 4. Each
 * test uses its own key so the prefab names never clash.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using DualWeapons;
using Jotunn.Configs;
using Xunit;

namespace Tests
{
    public class StatRuleTests
    {
        static WeaponDef Def(string key) => new WeaponDef
        {
            Key = key, PrefabName = key + "Twins", DisplayName = key, Description = "test",
            Durability = 100, Requirements = new[] { new RequirementConfig("Wood", 3, 1, true) },
            Station = CraftingStations.Workbench, MinStationLevel = 4
        };

        [Fact]
        public void ConfigEntriesAndStatsFollowTheDefinition()
        {
            WeaponDef def = Def("RulePair");
            def.Slash = 30f;
            // Fire is 0 but FireLevel is 2, so one part of the pair is positive.
            def.Fire = 0f; def.FireLevel = 2f;
            def.KeepBaseBlock = true; def.ParryBonus = 3f;
            def.StaggerPrimary = 60f; def.StaggerSecondary = 120f;
            var s = Game.Register(def, out ConfigFile cfg);
            // The file is saved before it is read, so every bound entry appears in the text.
            cfg.Save();
            string text = File.ReadAllText(cfg.ConfigFilePath);
            // Either part of a damage pair positive: both entries; neither: none.
            Assert.Contains("Fire = 0", text);
            Assert.Contains("FirePerLevel = 2", text);
            Assert.DoesNotContain("Frost", text);
            // KeepBaseBlock: the base block stays, only a given parry bonus is set.
            Assert.DoesNotContain("BlockArmor", text);
            Assert.DoesNotContain("BlockForce", text);
            // With KeepBaseBlock, the block power stays at 10 and only the timed block bonus takes
            // the given 3.
            Assert.Equal(10f, s.m_blockPower);
            Assert.Equal(3f, s.m_timedBlockBonus);
            Assert.Equal(2f, s.m_damagesPerLevel.m_fire);
            // Stagger is the tooltip value over the damage it rests on times the attack's multiplier.
            Assert.Equal(60f / (30f * 1f), s.m_attack.m_staggerMultiplier, 4);
            Assert.Equal(120f / (30f * 2f), s.m_secondaryAttack.m_staggerMultiplier, 4);
        }

        [Fact]
        public void RecipeIsCopiedFromTheNamedItemOrBuiltIn()
        {
            WeaponDef copy = Def("RuleCopy"), keep = Def("RuleKeep"), missing = Def("RuleMissing");
            copy.CopyRecipeFrom = keep.CopyRecipeFrom = "SwordIron";
            keep.KeepOwnRequirements = true;
            missing.CopyRecipeFrom = "NoSuchSword";
            Game.Register(copy, out _);
            Game.Register(keep, out _);
            string log = Game.Log(() => Game.Register(missing, out _));
            Assert.Contains("RuleMissing: could not read the recipe of NoSuchSword", log);

            // The recipes are read in a new world, so they are checked as that world builds them.
            Game.InNewWorld(db =>
            {
                Recipe c = Game.Recipe("RuleCopyTwins", db), k = Game.Recipe("RuleKeepTwins", db), m = Game.Recipe("RuleMissingTwins", db);
                // RuleCopy takes SwordIron's forge level 2 and its resources, with the upgrade
                // item appended.
                Assert.Equal(("forge", 2), (c.m_craftingStation.name, c.m_minStationLevel));
                Assert.Equal(new[] { "Wood", "Iron", "LeatherScraps", "Upgrader2Weapon" }, c.m_resources.Select(q => q.m_resItem.name));
                Assert.Equal(("forge", 2), (k.m_craftingStation.name, k.m_minStationLevel));
                // RuleKeep takes the station but keeps its own 3 Wood with 1 per level.
                Assert.Equal(new[] { "Wood 3 1" }, k.m_resources.Select(q => q.m_resItem.name + " " + q.m_amount + " " + q.m_amountPerLevel));
                // An unreadable source leaves the definition's Workbench level 4 and Wood only.
                Assert.Equal(("piece_workbench", 4), (m.m_craftingStation.name, m.m_minStationLevel));
                Assert.Equal(new[] { "Wood" }, m.m_resources.Select(q => q.m_resItem.name));
            });
        }

        [Fact]
        public void UnknownSourceItemsAreLoggedAndLeftAlone()
        {
            WeaponDef def = Def("RuleUnknown");
            def.Slash = 20f;
            def.ClassFrom = "NoSuchSword";
            def.HitEffectsFrom = "NoSuchMace";
            ItemDrop.ItemData.SharedData s = null;
            string log = Game.Log(() => s = Game.Register(def, out _));
            Assert.Contains("could not find NoSuchSword to copy its weapon type from", log);
            Assert.Contains("could not find NoSuchMace for its on-hit effects", log);
            // After the failed lookups, the skill stays Axes and no on-hit spawn is set.
            Assert.Equal(Skills.SkillType.Axes, s.m_skillType);
            Assert.Null(s.m_spawnOnHit);
        }
    }
}
