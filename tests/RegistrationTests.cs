/*
 * These tests check plugin start-up and registration. They cover the config file and when its
 * sections appear, and the immediate write of a changed setting. They also cover the registered
 * items' stats and recipes, the single upgrade item in each recipe, and the crafting station level
 * needed for each quality.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using DualWeapons;
using ValheimHost;
using Xunit;

namespace Tests
{
    public class RegistrationTests
    {
        public RegistrationTests() { Game.Start(); }

        [Fact]
        public void LoadWritesTheConfigFileWithItsSections()
        {
            // A new install, started by the host example itself: the general sections only.
            string output = Game.RunHost("");
            Assert.Contains("DualWeapons 1.4.0 loaded", output);
            // Finds the host's "Config file: " line and reads the file at the path that follows
            // the prefix.
            string fresh = File.ReadAllText(output.Split('\n').Single(l => l.StartsWith("Config file: ")).Substring("Config file: ".Length).Trim());
            foreach (string section in new[] { "[Debug]", "[Animations]", "[Capture]", "[General]" }) Assert.Contains(section, fresh);
            // Without ShowWeaponSettings, no weapon section such as [FetidMyra] is written.
            Assert.DoesNotContain("[FetidMyra]", fresh);

            // With ShowWeaponSettings on before start, the weapon sections are written too.
            string text = File.ReadAllText(Game.ConfigPath);
            foreach (string section in new[] { "[Animations]", "[General]", "[FetidMyra]", "[FetidMyra Model]", "[FetidMyra Hand]" }) Assert.Contains(section, text);

            // A setting changed while the game runs, as a settings menu does, is written to the file.
            ConfigEntry<bool> verbose = World.Loader.transform.GetComponent<Plugin>().Config.Bind("Debug", "Verbose", false);
            try
            {
                verbose.Value = true;
                // The file is read right after the set with no Save call, so the write has to
                // happen on the set itself.
                Assert.Contains("Verbose = true", File.ReadAllText(Game.ConfigPath));
            }
            finally { verbose.Value = false; }
        }

        [Fact]
        public void WeaponsAreRegisteredWithTheirTableStatsAndRecipe()
        {
            // 17 of the definitions are found as prefabs in the object database.
            Assert.Equal(17, WeaponDefinitions.All().Count(d => World.Db.GetItemPrefab(d.PrefabName) != null));
            var s = Game.Shared("SwampDualMaces");
            Assert.Equal("Flóamolar", s.m_name);
            Assert.Equal(45f, s.m_damages.m_blunt);
            Assert.Equal(6f, s.m_damagesPerLevel.m_blunt);
            Assert.Equal(15f, s.m_damages.m_poison);
            Assert.Equal(0f, s.m_damages.m_slash);
            Assert.Equal(400f, s.m_maxDurability);
            Assert.Equal(Skills.SkillType.Clubs, s.m_skillType);
            Recipe r = Game.Recipe("SwampDualMaces");
            Assert.Equal("forge", r.m_craftingStation.name);
            Assert.Equal(2, r.m_minStationLevel);
            // Each entry reads as name, amount and amount per level; for example, Iron takes 40
            // plus 20 per level.
            Assert.Equal(new[] { "Iron 40 20", "Root 5 0", "Guck 15 5", "Ooze 5 0", "Upgrader2Weapon 2 1" },
                r.m_resources.Select(q => q.m_resItem.name + " " + q.m_amount + " " + q.m_amountPerLevel));
            // The base item keeps its own data.
            Assert.Equal(40f, Game.Shared("AxeEarly").m_damages.m_slash);
        }

        [Fact]
        public void IdolIsAppendedOnceFromTheUpgraderRecipeOrTheItem()
        {
            foreach (WeaponDef d in WeaponDefinitions.All())
                Assert.Single(Game.Recipe(d.PrefabName).m_resources, q => q.m_upgraderResource);
            // Copied from AxeIron's recipe, amounts included.
            var copied = Game.Recipe("SwampDualAxes").m_resources.Single(q => q.m_upgraderResource);
            Assert.Equal(("Upgrader2Weapon", 2, 1), (copied.m_resItem.name, copied.m_amount, copied.m_amountPerLevel));
            // KnifeFlint's recipe has no idol, so one Upgrader0Weapon is made; no UpgraderFrom at all likewise.
            var made = Game.Recipe("EikthyrDualDaggers").m_resources.Single(q => q.m_upgraderResource);
            // When no idol can be copied, one is made with amount 1, nothing per level, and no
            // recovery.
            Assert.Equal(("Upgrader0Weapon", 1, 0, false), (made.m_resItem.name, made.m_amount, made.m_amountPerLevel, made.m_recover));
            Assert.Equal("Upgrader6Weapon", Game.Recipe("AshlandsDualDaggers").m_resources.Single(q => q.m_upgraderResource).m_resItem.name);
        }

        [Fact]
        public void FlatItemsKeepTheirStationLevelWhileOthersRise()
        {
            Recipe flat = Game.Recipe("EikthyrDualDaggers"), other = Game.Recipe("SwampDualMaces");
            // Qualities 1 to 4 all need level 3 for the flat item; the other starts at its minimum
            // of 2 and rises by one per quality, giving 2, 3, 4, 5.
            Assert.Equal(new[] { 3, 3, 3, 3 }, Enumerable.Range(1, 4).Select(flat.GetRequiredStationLevel));
            Assert.Equal(new[] { 2, 3, 4, 5 }, Enumerable.Range(1, 4).Select(other.GetRequiredStationLevel));
        }
    }
}
