using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using DualWeapons;
using Jotunn.Managers;
using UnityEngine;
using ValheimHost;

namespace Tests
{
    // The plug-in started once for all tests by the host example's own start, with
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
            // An install of an older version: its default swing list is migrated at start.
            File.WriteAllText(ConfigPath, "[Debug]\nShowWeaponSettings = true\n\n[Animations]\n" +
                "VanillaClips = DualAxes Attack 1,DualAxes Attack 2 2,DualAxes Attack 3 2,DualAxes Attack 4\n");
            Program.Start(Root);
        }

        internal static ItemDrop.ItemData.SharedData Shared(string prefab) =>
            World.Db.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared;

        internal static Recipe Recipe(string prefab, ObjectDB db = null) =>
            (db ?? World.Db).m_recipes.First(r => r.m_item != null && r.m_item.name == prefab);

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

        /// <summary>A world loads anew with the items registered since (the host's start of the item database); the shared one is put back after.</summary>
        internal static void InNewWorld(Action<ObjectDB> action)
        {
            ObjectDB db = World.StartDatabase();
            try { action(db); }
            finally
            {
                ObjectDB.instance = World.Db;
                UnityEngine.Object.Destroy(db.gameObject);
            }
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

        /// <summary>
        /// The host example run in a new folder of its own (a copy of the test build, no BepInEx
        /// folder yet), with the files given next to the plug-in; a name ending in .gz is gzipped.
        /// </summary>
        internal static string RunHost(string args, params (string name, string text)[] files)
        {
            string from = Path.GetDirectoryName(typeof(World).Assembly.Location);
            string dir = Path.Combine(Path.GetTempPath(), "dw-host-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            foreach (var (name, text) in files)
            {
                using Stream file = File.Create(Path.Combine(dir, name));
                using Stream to = name.EndsWith(".gz") ? new GZipStream(file, CompressionMode.Compress) : file;
                to.Write(Encoding.UTF8.GetBytes(text));
            }
            var run = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dotnet", "ValheimHost.dll " + args)
                { WorkingDirectory = dir, RedirectStandardOutput = true, UseShellExecute = false });
            string output = run.StandardOutput.ReadToEnd();
            run.WaitForExit();
            if (run.ExitCode != 0) throw new InvalidOperationException("the host example failed:\n" + output);
            return output;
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
