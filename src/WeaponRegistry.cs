/*
 * Builds one DualWeapon per definition at startup, binds the Debug config switches, and puts off
 * registering the weapons until the vanilla prefabs are available. A Harmony postfix on
 * Recipe.GetRequiredStationLevel pins the station level for items listed in FlatLevelItems, and
 * OnConfigReloaded passes config reloads on to every weapon. It also provides shared logging with
 * a verbose switch, and a recursive dump of a transform tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace DualWeapons
{
    /// <summary>
    /// Keeps every DualWeapon and registers them all, along with the debug settings
    /// and the prefab hierarchy dump.
    /// </summary>
    internal static class WeaponRegistry
    {
        /// <summary>
        /// Filled once by Init in definition order; Register and OnConfigReloaded walk it in that
        /// same order.
        /// </summary>
        private static readonly List<DualWeapon> Weapons = new List<DualWeapon>();
        private static ConfigEntry<bool> _verbose;
        private static ConfigEntry<bool> _logHierarchy;

        /// <summary>
        /// False until Init has bound the entry.
        /// </summary>
        internal static bool LogHierarchy => _logHierarchy != null && _logHierarchy.Value;

        /// <summary>
        /// Keeps the required station level of recipes whose item is in FlatLevelItems
        /// at the recipe's own minimum, so upgrading them needs no higher station level.
        /// </summary>
        internal static void PatchStationLevel(Harmony harmony)
        {
            try
            {
                var target = AccessTools.Method(typeof(Recipe), nameof(Recipe.GetRequiredStationLevel));
                // AccessTools.Method returns null when the method doesn't exist, so a missing
                // method only logs and leaves recipes untouched instead of throwing.
                if (target == null)
                {
                    Log("could not find Recipe.GetRequiredStationLevel, upgrades will need higher station levels as usual");
                    return;
                }
                harmony.Patch(target,
                    postfix: new HarmonyMethod(typeof(WeaponRegistry).GetMethod(nameof(StationLevelPostfix),
                        System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)));
            }
            catch (Exception e)
            {
                Log("could not patch the station level check: " + e.Message);
            }
        }

        private static void StationLevelPostfix(Recipe __instance, ref int __result)
        {
            if (__instance != null && __instance.m_item != null && FlatLevelItems.Contains(__instance.m_item.name))
            {
                // Replaces whatever the game computed for any upgrade level: a recipe with
                // m_minStationLevel 3 needs level 3 at every quality, and a minimum of 0 is raised
                // to 1.
                __result = Mathf.Max(1, __instance.m_minStationLevel);
            }
        }

        /// <summary>Prefabs whose recipe stays at its own minimum station level.</summary>
        internal static readonly HashSet<string> FlatLevelItems = new HashSet<string>();

        internal static void Init(ConfigFile cfg)
        {
            // Copied into a plain bool once, so Settings.Bind keeps using the startup value even
            // after a config reload.
            Settings.Expose = cfg.Bind("Debug", "ShowWeaponSettings", false,
                "Show the settings of every weapon (stats, hand placement, model size) in this file. " +
                "Needs a game restart after changing. Off = the weapons use their built-in values and " +
                "nothing else is written.").Value;
            _verbose = cfg.Bind("Debug", "Verbose", false,
                "Also log routine progress messages (icon loaded, models replaced, config reloaded). " +
                "Warnings and errors are always logged.");
            _logHierarchy = cfg.Bind("Debug", "LogPrefabHierarchy", false,
                "Writes the structure of each base weapon prefab to the BepInEx log " +
                "(for finding out how a model attaches).");

            foreach (var def in WeaponDefinitions.All())
            {
                Weapons.Add(new DualWeapon(cfg, def));
            }

            PrefabManager.OnVanillaPrefabsAvailable += Register;
        }

        private static void Register()
        {
            // Unsubscribing first means a later firing of the event does not register the weapons
            // a second time.
            PrefabManager.OnVanillaPrefabsAvailable -= Register;
            foreach (var w in Weapons)
            {
                // Each weapon is guarded separately, so a failing registration is logged in full
                // and the remaining weapons still register.
                try
                {
                    w.Register();
                }
                catch (Exception e)
                {
                    Log("could not register a weapon: " + e);
                }
            }
        }

        /// <summary>
        /// Called when the config file on disk changes. Bound entries update on their
        /// own; this re-copies whatever is built from them.
        /// </summary>
        internal static void OnConfigReloaded()
        {
            foreach (var w in Weapons)
            {
                w.OnConfigReloaded();
            }
        }

        internal static void Verbose(string msg)
        {
            // Logs nothing before Init has bound the Verbose entry, and follows config reloads
            // because the entry is read on each call.
            if (_verbose != null && _verbose.Value)
            {
                Log(msg);
            }
        }

        internal static void Log(string msg)
        {
            Jotunn.Logger.LogInfo("[" + Plugin.Name + "] >> " + msg);
        }

        internal static void Dump(Transform t, int depth)
        {
            // Components that come back null are shown as "null" instead of throwing.
            string comps = string.Join(", ", t.GetComponents<Component>().Select(c => c == null ? "null" : c.GetType().Name).ToArray());
            string mesh = "";
            var mf = t.GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null)
            {
                mesh = " mesh=" + mf.sharedMesh.name + " verts=" + mf.sharedMesh.vertexCount;
            }
            var rend = t.GetComponent<Renderer>();
            if (rend != null)
            {
                mesh += " mats=" + string.Join("|", rend.sharedMaterials.Select(m => m == null ? "null" : m.name).ToArray());
            }
            // Indents two spaces per level, so a grandchild at depth 2 is preceded by four spaces.
            Jotunn.Logger.LogInfo("[" + Plugin.Name + "] " + new string(' ', depth * 2) + t.name + " [" + comps + "]" + mesh + " pos=" + t.localPosition + " rot=" + t.localEulerAngles);
            // Recurses depth-first, printing each child right after its parent with a depth one
            // higher.
            for (int i = 0; i < t.childCount; i++)
            {
                Dump(t.GetChild(i), depth + 1);
            }
        }
    }
}
