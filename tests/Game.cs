using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using DualWeapons;
using Jotunn.Managers;
using UnityEngine;
using ValheimHost;

namespace Tests
{
    // The plug-in started once for all tests, the way the host example starts it, with
    // ShowWeaponSettings on in the config file before start.
    internal static class Game
    {
        internal static string Root, ConfigPath;

        internal static void Start()
        {
            if (Root != null) return;
            Root = Path.Combine(Path.GetTempPath(), "dw-game-" + Guid.NewGuid().ToString("N"));
            ConfigPath = Path.Combine(Root, "config", Plugin.Guid + ".cfg");
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, "[Debug]\nShowWeaponSettings = true\n");
            World.LoadPlugins(Root);
            World.StartGame();
            Engine.Frame(1f / 30f);
        }

        internal static ItemDrop.ItemData.SharedData Shared(string prefab) =>
            World.Db.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared;

        internal static Recipe Recipe(string prefab) => World.Db.m_recipes.First(r => r.m_item != null && r.m_item.name == prefab);

        /// <summary>Registers a weapon of the test's own, bound to a config file of its own.</summary>
        internal static ItemDrop.ItemData.SharedData Register(WeaponDef def, out ConfigFile cfg) =>
            Register(def, out cfg, out _).GetComponent<ItemDrop>().m_itemData.m_shared;

        internal static GameObject Register(WeaponDef def, out ConfigFile cfg, out DualWeapon weapon)
        {
            Start();
            cfg = new ConfigFile(Path.Combine(Root, "config", def.Key + ".cfg"), false);
            weapon = new DualWeapon(cfg, def);
            weapon.Register();
            return PrefabManager.Cache.GetPrefab<GameObject>(def.PrefabName);
        }

        /// <summary>Runs frames until the condition holds or the seconds run out.</summary>
        internal static bool RunUntil(Func<bool> done, float seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                Engine.Frame(1f / 30f);
                System.Threading.Thread.Sleep(5);
            }
            return true;
        }

        /// <summary>Everything written to the console while the action runs.</summary>
        internal static string Log(Action action)
        {
            TextWriter before = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try { action(); }
            finally { Console.SetOut(before); }
            return sw.ToString();
        }
    }
}
