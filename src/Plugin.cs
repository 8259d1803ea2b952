/*
 * Loads the settings, starts the components and their Harmony patches, then reloads the config
 * file whenever it changes on disk. Config entries are bound in Awake before the watcher starts.
 * The watcher's events run on a separate thread and only set two volatile flags. Update, on the
 * main thread, counts the delay down and performs the reload. Each change restarts a half-second
 * countdown, so a burst of writes causes only one reload.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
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
        public const string Version = "1.4.0";

        System.IO.FileSystemWatcher _watcher;
        volatile bool _reloadPending;
        volatile float _reloadDelay;

        void Awake()
        {
            // Set before any entry is bound, so binding or assigning entries does not write the
            // file on each call; turned back on once the file is written below.
            Config.SaveOnConfigSet = false;
            MaceAnimations.Init(Config);
            ClipCapture.Init(Config);
            WeaponRegistry.Init(Config);
            // A single Harmony id is shared by all the patches below.
            Harmony harmony = new Harmony(Guid);
            WeaponRegistry.PatchStationLevel(harmony);
            HeavyAttack.Patch(harmony);
            ThumbGrip.Patch(harmony);

            CrouchGrip.Init(Config);
            CrouchGrip.Patch(harmony);

            Config.Save();
            Config.SaveOnConfigSet = true;
            WatchConfig();
            Logger.LogInfo(Name + " " + Version + " loaded");
        }

        void WatchConfig()
        {
            try
            {
                string path = Config.ConfigFilePath;
                _watcher = new System.IO.FileSystemWatcher(System.IO.Path.GetDirectoryName(path), System.IO.Path.GetFileName(path));
                _watcher.NotifyFilter = System.IO.NotifyFilters.Size | System.IO.NotifyFilters.LastWrite;
                // Every event restarts the countdown; for example, writes 0.1 s apart reload 0.5 s
                // after the last one.
                _watcher.Changed += delegate { _reloadDelay = 0.5f; _reloadPending = true; };
                _watcher.EnableRaisingEvents = true;
            }
            catch (Exception e)
            {
                Logger.LogWarning("Could not watch the config file: " + e.Message);
            }
        }

        void Update()
        {
            MaceAnimations.Tick(Time.unscaledDeltaTime);
            ClipCapture.Tick();

            if (!_reloadPending) return;
            // Unscaled time keeps the countdown running when the game's time scale is zero.
            _reloadDelay -= Time.unscaledDeltaTime;
            if (_reloadDelay > 0f) return;
            // Cleared before reloading, so a failing reload is not retried every frame; a later
            // file change sets it again.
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
