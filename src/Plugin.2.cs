/*
 * Entry point of the mod: it sets up mace animations, clip capture, the weapon registry and crouch
 * grip from the BepInEx config, then applies Harmony patches. After that it watches the config
 * file and reloads it once edits have settled. The watcher callback only sets two volatile fields.
 * Update counts the delay down on the main thread, then calls Config.Reload followed by
 * WeaponRegistry.OnConfigReloaded. Opt and Settings give options that are either fixed values or
 * live config entries. ThumbGrip curls player thumbs around maces, and Upgraders appends idol
 * requirements to recipes once items are registered.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace DualWeapons
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "PeltaLix.DualWeapons";
        public const string Name = "DualWeapons";
        public const string Version = "1.3.2";

        /// <summary>
        /// Held for the plugin's lifetime; its Changed handler runs on a thread-pool thread rather
        /// than Unity's main thread.
        /// </summary>
        private FileSystemWatcher _watcher;
        /// <summary>
        /// Volatile because the watcher thread writes it and Update reads it on the main thread.
        /// </summary>
        private volatile bool _reloadPending;
        /// <summary>
        /// Seconds left before a pending reload. Each change event resets it to 0.5, so events at 0
        /// s and 0.3 s make the reload run about 0.8 s after the first.
        /// </summary>
        private volatile float _reloadDelay;

        /// <summary>
        /// Every module that takes Config is initialised before any Harmony patch is applied. All
        /// patches share one Harmony instance whose id is the plugin Guid.
        /// </summary>
        private void Awake()
        {
            MaceAnimations.Init(Config);
            ClipCapture.Init(Config);
            WeaponRegistry.Init(Config);
            Harmony harmony = new Harmony(Guid);
            WeaponRegistry.PatchStationLevel(harmony);
            HeavyAttack.Patch(harmony);
            ThumbGrip.Patch(harmony);
            CrouchGrip.Init(Config);
            CrouchGrip.Patch(harmony);
            WatchConfig();
            Logger.LogInfo(Name + " " + Version + " loaded");
        }

        private void WatchConfig()
        {
            try
            {
                string path = Config.ConfigFilePath;
                // The filter is the config's own file name, so other files in the same directory
                // raise no events.
                _watcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path));
                // Only size and last-write changes are reported; renames and attribute changes are
                // ignored.
                _watcher.NotifyFilter = NotifyFilters.Size | NotifyFilters.LastWrite;
                // a save can write the file several times in quick succession
                _watcher.Changed += (s, e) => { _reloadDelay = 0.5f; _reloadPending = true; };
                // No events are raised until this is set, which happens after the handler is
                // attached.
                _watcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                // The plugin still loads if watching fails, but edits then need a restart to take
                // effect.
                Logger.LogWarning("Could not watch the config file: " + ex.Message);
            }
        }

        /// <summary>
        /// MaceAnimations and ClipCapture are ticked every frame before the reload check. Unscaled
        /// time keeps the debounce counting in real seconds even when the game's time scale is 0.
        /// </summary>
        private void Update()
        {
            MaceAnimations.Tick(Time.unscaledDeltaTime);
            ClipCapture.Tick();
            if (!_reloadPending) return;
            _reloadDelay -= Time.unscaledDeltaTime;
            if (_reloadDelay > 0f) return;
            // The flag is cleared before reloading, so a reload that throws is not retried each
            // frame; only a new file change schedules another attempt.
            _reloadPending = false;
            try
            {
                // The file is reloaded before the registry is notified, so the registry reads the
                // fresh values.
                Config.Reload();
                WeaponRegistry.OnConfigReloaded();
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Config reload failed: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// An option that reads its bound config entry when it has one, and otherwise returns the fixed
    /// value it was built with.
    /// </summary>
    internal sealed class Opt<T>
    {
        private readonly ConfigEntry<T> _entry;
        private readonly T _value;

        internal Opt(T value, ConfigEntry<T> entry = null)
        {
            _value = value;
            _entry = entry;
        }

        /// <summary>
        /// The value is not cached, so a bound option reflects a config reload on the next read.
        /// </summary>
        internal T Value { get { return _entry != null ? _entry.Value : _value; } }
    }

    internal static class Settings
    {
        /// <summary>
        /// Read only at the moment Bind runs. When it is false, no config entries are created and
        /// each option keeps its default. Changing it later does not bind or unbind options that
        /// already exist.
        /// </summary>
        internal static bool Expose;

        internal static Opt<T> Fixed<T>(T value)
        {
            return new Opt<T>(value);
        }

        /// <summary>
        /// A non-null range is passed to ConfigDescription as the acceptable values for the entry.
        /// </summary>
        internal static Opt<T> Bind<T>(ConfigFile cfg, string section, string key, T value,
            string description, AcceptableValueBase range = null)
        {
            if (!Expose) return new Opt<T>(value);
            return new Opt<T>(value, cfg.Bind(section, key, value, new ConfigDescription(description, range)));
        }
    }

    /// While a mace is held, an iterative pass bends the thumb bones so the thumb tip
    /// reaches toward the tip of the index finger. Bones come from the humanoid avatar
    /// when there is one, otherwise they are looked up by name under the player.
    internal class ThumbGrip : MonoBehaviour
    {
        /// <summary>
        /// Maces are matched by shared-data reference. MaceNames matches the item's m_name, which
        /// also catches items whose shared data is a different instance with the same name.
        /// </summary>
        internal static readonly HashSet<ItemDrop.ItemData.SharedData> Maces =
            new HashSet<ItemDrop.ItemData.SharedData>();
        internal static readonly HashSet<string> MaceNames = new HashSet<string>();
        /// <summary>
        /// Field references give direct access to the humanoid's private equipped-item fields on
        /// every frame.
        /// </summary>
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> RightRef =
            AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_rightItem");
        private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> LeftRef =
            AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_leftItem");

        private Humanoid _human;
        private Transform[] _right;
        private Transform[] _left;
        /// <summary>
        /// Bones are looked up once per component, on the first frame a mace is held. A hand whose
        /// lookup fails stays null and is skipped from then on.
        /// </summary>
        private bool _searched;
        /// <summary>
        /// Static, so it counts across all players: only the first two Find calls log their result.
        /// </summary>
        private static int _logged;

        private static bool IsMace(ItemDrop.ItemData item)
        {
            return item != null && item.m_shared != null
                && (Maces.Contains(item.m_shared) || MaceNames.Contains(item.m_shared.m_name));
        }

        /// <summary>
        /// If Player.Awake cannot be resolved, no component is added and the grip never runs.
        /// </summary>
        internal static void Patch(Harmony harmony)
        {
            MethodInfo awake = AccessTools.Method(typeof(Player), "Awake");
            if (awake != null)
                harmony.Patch(awake, postfix: new HarmonyMethod(typeof(ThumbGrip).GetMethod(
                    "PlayerAwake", BindingFlags.Static | BindingFlags.NonPublic)));
        }

        /// <summary>
        /// The postfix gives each player one ThumbGrip; the check prevents adding a second one.
        /// </summary>
        private static void PlayerAwake(Player __instance)
        {
            if (__instance.GetComponent<ThumbGrip>() == null)
                __instance.gameObject.AddComponent<ThumbGrip>();
        }

        private void Awake()
        {
            _human = GetComponent<Humanoid>();
        }

        /// <summary>
        /// Returns thumb proximal, intermediate and distal, then index proximal and intermediate,
        /// in the order Curl unpacks them. Each slot tries the humanoid avatar first, then a name
        /// search; for example, side "Left" with "Thumb2" looks for "LeftHandThumb2". The method
        /// returns null if any slot is still missing.
        /// </summary>
        private Transform[] Find(string side)
        {
            bool right = side == "Right";
            HumanBodyBones[] bones = right
                ? new[] { HumanBodyBones.RightThumbProximal, HumanBodyBones.RightThumbIntermediate,
                    HumanBodyBones.RightThumbDistal, HumanBodyBones.RightIndexProximal, HumanBodyBones.RightIndexIntermediate }
                : new[] { HumanBodyBones.LeftThumbProximal, HumanBodyBones.LeftThumbIntermediate,
                    HumanBodyBones.LeftThumbDistal, HumanBodyBones.LeftIndexProximal, HumanBodyBones.LeftIndexIntermediate };
            string[] names = { "Thumb1", "Thumb2", "Thumb3", "Index1", "Index2" };
            Animator anim = GetComponentInChildren<Animator>();
            Transform[] found = new Transform[5];
            for (int i = 0; i < 5; ++i)
            {
                if (anim != null && anim.isHuman) found[i] = anim.GetBoneTransform(bones[i]);
                if (found[i] == null) found[i] = FindDeep(transform, side + "Hand" + names[i]);
            }
            if (_logged < 2)
            {
                ++_logged;
                bool ok = Array.TrueForAll(found, x => x != null);
                if (!ok) WeaponRegistry.Log("thumb grip " + side + ": bones not found; hand children: " + HandChildren(anim, right));
                else WeaponRegistry.Verbose("thumb grip " + side + ": " + string.Join(", ", Array.ConvertAll(found, x => x.name)));
                if (!ok) return null;
            }
            return Array.TrueForAll(found, x => x != null) ? found : null;
        }

        /// <summary>
        /// Diagnostic only: it lists the hand bone and the names of all its descendants, inactive
        /// ones included.
        /// </summary>
        private string HandChildren(Animator anim, bool right)
        {
            Transform hand = anim != null && anim.isHuman ? anim.GetBoneTransform(right ? HumanBodyBones.RightHand : HumanBodyBones.LeftHand) : null;
            if (hand == null) hand = FindDeep(transform, right ? "RightHand" : "LeftHand");
            if (hand == null) return "(hand not found)";
            System.Text.StringBuilder sb = new System.Text.StringBuilder(hand.name + ":");
            foreach (Transform t in hand.GetComponentsInChildren<Transform>(true)) sb.Append(" " + t.name);
            return sb.ToString();
        }

        /// <summary>
        /// Depth-first search that counts the root itself and returns the first match in child
        /// order.
        /// </summary>
        private static Transform FindDeep(Transform root, string name)
        {
            if (root.name == name) return root;
            for (int i = 0; i < root.childCount; ++i)
            {
                Transform f = FindDeep(root.GetChild(i), name);
                if (f != null) return f;
            }
            return null;
        }

        /// <summary>
        /// Runs after the Animator has posed the bones for the frame, so the curl is applied on top
        /// of that frame's animation.
        /// </summary>
        private void LateUpdate()
        {
            if (_human == null || Maces.Count == 0) return;
            ItemDrop.ItemData r = RightRef(_human);
            ItemDrop.ItemData l = LeftRef(_human);
            bool mace = IsMace(r) || IsMace(l);
            if (!mace) return;
            // Both hands are curled whenever either hand holds a mace.
            if (!_searched) { _right = Find("Right"); _left = Find("Left"); _searched = true; }
            Curl(_right);
            Curl(_left);
        }

        /// <summary>
        /// Iterative IK over the three thumb bones. The tip is estimated as th3 plus `segment`
        /// along th3's local axis, and that axis is captured before any rotation so it turns with
        /// th3. The target lies a quarter segment beyond the index intermediate bone. For example,
        /// a th2–th3 gap of 0.03 gives a segment of 0.024 and puts the target 0.006 past ix2. Each
        /// pass rotates distal, then intermediate, then proximal to aim the tip at the target. Each
        /// step is capped at 25°, so six passes turn a bone at most 150° per frame.
        /// </summary>
        private static void Curl(Transform[] b)
        {
            if (b == null) return;
            Transform th1 = b[0], th2 = b[1], th3 = b[2], ix1 = b[3], ix2 = b[4];
            float segment = Vector3.Distance(th2.position, th3.position) * 0.8f;
            Vector3 target = ix2.position + (ix2.position - ix1.position).normalized * (segment * 0.25f);
            Vector3 axis = th3.InverseTransformDirection(th3.position - th2.position);
            for (int iter = 0; iter < 6; ++iter)
            {
                foreach (Transform t in new[] { th3, th2, th1 })
                {
                    Vector3 from = th3.position + th3.TransformDirection(axis).normalized * segment;
                    Vector3 to = target - t.position;
                    Vector3 v = from - t.position;
                    // When the joint coincides with the tip or the target, the direction is
                    // undefined, so that step is skipped.
                    if (v.sqrMagnitude < 1e-8f || to.sqrMagnitude < 1e-8f) continue;
                    Quaternion d = Quaternion.FromToRotation(v, to);
                    d = Quaternion.RotateTowards(Quaternion.identity, d, 25f);
                    t.rotation = d * t.rotation;
                }
            }
        }
    }

    /// Adds the upgrade idol requirement to a weapon's recipe once items are registered.
    /// The idol is copied from the recipe of another weapon (From), or else the named
    /// item is used directly (Item).
    internal static class Upgraders
    {
        /// <summary>
        /// Prefab and From are matched against a recipe's item object name; Item is looked up as an
        /// item prefab name.
        /// </summary>
        private struct Entry { public string Prefab, From, Item; }
        private static readonly List<Entry> Entries = new List<Entry>();
        /// <summary>
        /// Ensures Apply is subscribed only once, however many entries are added.
        /// </summary>
        private static bool _hooked;

        internal static void Add(string prefab, string from, string item)
        {
            Entries.Add(new Entry { Prefab = prefab, From = from, Item = item });
            if (_hooked) return;
            _hooked = true;
            ItemManager.OnItemsRegistered += Apply;
        }

        /// <summary>
        /// Runs on every items-registered event. Each entry's failure is logged separately, so one
        /// bad entry does not stop the others.
        /// </summary>
        private static void Apply()
        {
            ObjectDB db = ObjectDB.instance;
            if (db == null || db.m_recipes == null) return;
            foreach (Entry e in Entries)
            {
                try { ApplyOne(db, e); }
                catch (Exception ex) { WeaponRegistry.Log(e.Prefab + ": could not add the Forge of Potential idol: " + ex.Message); }
            }
        }

        /// <summary>
        /// Returns the first recipe for the named item that has at least one requirement; recipes
        /// with no requirements are passed over.
        /// </summary>
        private static Recipe Find(ObjectDB db, string itemName)
        {
            return System.Linq.Enumerable.FirstOrDefault(db.m_recipes, r => r != null && r.m_item != null && r.m_item.name == itemName && r.m_resources != null && r.m_resources.Length > 0);
        }

        private static void ApplyOne(ObjectDB db, Entry e)
        {
            Recipe recipe = Find(db, e.Prefab);
            if (recipe == null) return;
            // If the recipe already has an upgrader resource, the entry is skipped, so a repeated
            // Apply adds no duplicates.
            if (Array.Exists(recipe.m_resources, r => r != null && r.m_upgraderResource)) return;

            List<Piece.Requirement> extras = new List<Piece.Requirement>();
            // Upgrader resources copied from the From recipe take precedence; Item is used only
            // when From yields none.
            if (!string.IsNullOrEmpty(e.From))
            {
                Recipe from = Find(db, e.From);
                if (from != null)
                    foreach (Piece.Requirement r in from.m_resources)
                        if (r != null && r.m_upgraderResource && r.m_resItem != null)
                            extras.Add(Copy(r));
            }
            if (extras.Count == 0 && !string.IsNullOrEmpty(e.Item))
            {
                GameObject prefab = db.GetItemPrefab(e.Item);
                ItemDrop idol = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (idol != null)
                    extras.Add(new Piece.Requirement { m_resItem = idol, m_amount = 1, m_amountPerLevel = 0,
                        m_recover = false, m_upgraderResource = true });
            }
            if (extras.Count == 0)
            {
                WeaponRegistry.Log(e.Prefab + ": no Forge of Potential idol found (" + e.From + " / " + e.Item + ")");
                return;
            }
            // The extras are appended after the recipe's existing requirements.
            recipe.m_resources = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(recipe.m_resources, extras));
            WeaponRegistry.Log(e.Prefab + ": Forge of Potential idol " + string.Join(", ", System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(extras, r => r.m_resItem.name + " x" + r.m_amount + " (+" + r.m_amountPerLevel + "/level)")))
                + (string.IsNullOrEmpty(e.From) ? "" : " from " + e.From));
        }

        /// <summary>
        /// Copies every public and non-public instance field one by one, so the added requirement
        /// is a separate object from the source recipe's entry. Reference-typed fields such as the
        /// item still point to the same objects.
        /// </summary>
        private static Piece.Requirement Copy(Piece.Requirement src)
        {
            Piece.Requirement r = new Piece.Requirement();
            foreach (System.Reflection.FieldInfo f in typeof(Piece.Requirement).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
                f.SetValue(r, f.GetValue(src));
            return r;
        }
    }
}
