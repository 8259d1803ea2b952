/*
 * Loads the weapon registry, patches the recipe station-level check, then watches the plugin's
 * config file and reloads it in game whenever it is saved. The watcher callback only arms a short
 * countdown. Update runs on Unity's main thread, counts that countdown down, then reloads the
 * config and lets the registry re-apply it.
 */
using System;
using System.IO;
using BepInEx;
using HarmonyLib;
using Jotunn.Extensions;
using Jotunn.Managers;
using UnityEngine;

namespace DualWeapons
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "PeltaLix.DualWeapons";
        public const string Name = "DualWeapons";
        public const string Version = "1.2.1";

        private FileSystemWatcher _watcher;
        private volatile bool _reloadPending;
        /// <summary>
        /// Shared between the watcher's callback thread and Update, hence volatile. Every change
        /// event resets the countdown to half a second, so a burst of saves within that window
        /// causes a single reload.
        /// </summary>
        private volatile float _reloadDelay;

        private void Awake()
        {
            WeaponRegistry.Init(Config);

            var harmony = new Harmony(Guid);
            WeaponRegistry.PatchStationLevel(harmony);

            WatchConfig();
            Logger.LogInfo("DualWeapons " + Version + " loaded");
        }

        /// <summary>
        /// Reloads the config file as soon as it is saved, so changes show up
        /// without restarting the game.
        /// </summary>
        private void WatchConfig()
        {
            try
            {
                string path = Config.ConfigFilePath;
                _watcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path));
                _watcher.NotifyFilter = NotifyFilters.Size | NotifyFilters.LastWrite;
                _watcher.Changed += delegate
                {
                    _reloadDelay = 0.5f;
                    _reloadPending = true;
                };
                _watcher.EnableRaisingEvents = true;
            }
            catch (Exception e)
            {
                Logger.LogWarning("Could not watch the config file: " + e.Message);
            }
        }

        private void Update()
        {
            if (!_reloadPending)
            {
                return;
            }
            // Unscaled time keeps the countdown running while the game is paused or time-scaled.
            _reloadDelay -= Time.unscaledDeltaTime;
            if (_reloadDelay > 0f)
            {
                return;
            }
            // Cleared before reloading, so a reload that throws is not retried every frame.
            _reloadPending = false;
            try
            {
                Config.Reload();
                WeaponRegistry.OnConfigReloaded();
            }
            catch (Exception e)
            {
                Logger.LogWarning("Config reload failed: " + e.Message);
            }
        }
    }
}
