/*
 * Adds a CrouchGrip component to every player through a Harmony postfix on Player.Awake. Each
 * instance finds the left-hand finger bones, retrying until the model exists. Every LateUpdate it
 * then checks whether the left hand holds something: any left item, or a right item that uses both
 * hands by name or item type. While the player stands with such an item it snapshots the finger
 * rotations, and while crouching it blends them back over the animated pose. The per-hash two-hand
 * results and the dual-name set are static caches shared by all players.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace DualWeapons
{
    // Keep the off hand closed round a two-hand item while the player is crouching.
    //
    // The game's crouch animation opens the left hand, so the fingers' rotations are captured while
    // standing with the item held and blended back in while crouching.
    [DefaultExecutionOrder(32000)]
    internal class CrouchGrip : MonoBehaviour
    {
        /// <summary>
        /// Copied from the config once in Init, so later edits to the setting do not change it.
        /// </summary>
        internal static bool Enabled = true;

        /// <summary>
        /// Keyed by item prefab hash, filled the first time a prefab resolves and never cleared.
        /// </summary>
        private static readonly Dictionary<int, bool> TwoHanded = new Dictionary<int, bool>();
        private static HashSet<string> _dualNames;

        /// <summary>
        /// Private VisEquipment fields read by reflection; if a field is not found, Hash returns 0
        /// for it.
        /// </summary>
        private static readonly FieldInfo FLeftHash = AccessTools.Field(typeof(VisEquipment), "m_currentLeftItemHash");
        private static readonly FieldInfo FRightHash = AccessTools.Field(typeof(VisEquipment), "m_currentRightItemHash");

        // Thumb / index / middle / ring / pinky, three joints each. The names are the fallback when
        // the animator does not map a bone.
        private static readonly HumanBodyBones[] FingerBones = {
            HumanBodyBones.LeftThumbProximal, HumanBodyBones.LeftThumbIntermediate, HumanBodyBones.LeftThumbDistal,
            HumanBodyBones.LeftIndexProximal, HumanBodyBones.LeftIndexIntermediate, HumanBodyBones.LeftIndexDistal,
            HumanBodyBones.LeftMiddleProximal, HumanBodyBones.LeftMiddleIntermediate, HumanBodyBones.LeftMiddleDistal,
            HumanBodyBones.LeftRingProximal, HumanBodyBones.LeftRingIntermediate, HumanBodyBones.LeftRingDistal,
            HumanBodyBones.LeftLittleProximal, HumanBodyBones.LeftLittleIntermediate, HumanBodyBones.LeftLittleDistal,
        };
        /// <summary>
        /// Index-matched to FingerBones and used only when the Animator gives no transform for that
        /// bone.
        /// </summary>
        private static readonly string[] FingerNames = {
            "LeftHandThumb1", "LeftHandThumb2", "LeftHandThumb3",
            "LeftHandIndex1", "LeftHandIndex2", "LeftHandIndex3",
            "LeftHandMiddle1", "LeftHandMiddle2", "LeftHandMiddle3",
            "LeftHandRing1", "LeftHandRing2", "LeftHandRing3",
            "LeftHandPinky1", "LeftHandPinky2", "LeftHandPinky3",
        };

        internal static void Init(ConfigFile cfg)
        {
            Enabled = cfg.Bind("General", "Off-hand grip when crouching", true, "Keep the left hand closed round a dual weapon (or any two-handed item) while crouching; the game's sneak animation opens it.").Value;
        }

        // The component is attached from Player.Awake, which runs on every player instance the game builds.
        internal static void Patch(HarmonyLib.Harmony harmony)
        {
            var awake = AccessTools.Method(typeof(Player), "Awake");
            // If Awake can't be found, nothing is patched and no player gets the component.
            if (awake != null) harmony.Patch(awake, postfix: new HarmonyMethod(typeof(CrouchGrip), nameof(PlayerAwake)));
        }

        private static void PlayerAwake(Player __instance)
        {
            try
            {
                // Checked first so that a second Awake on the same object does not add a
                // duplicate.
                if (__instance != null && __instance.GetComponent<CrouchGrip>() == null)
                    __instance.gameObject.AddComponent<CrouchGrip>();
            }
            catch (Exception) { }   // never let a grip add break spawning a player
        }

        private static HashSet<string> DualNames
        {
            get
            {
                if (_dualNames != null) return _dualNames;
                // Two fixed names plus every prefab and base prefab from WeaponDefinitions. If
                // that throws, the set keeps what was added before the throw and is still cached.
                var set = new HashSet<string> { "AxeEarly", "KnifeSkollAndHati" };
                try
                {
                    foreach (var d in WeaponDefinitions.All())
                    {
                        if (!string.IsNullOrEmpty(d.PrefabName)) set.Add(d.PrefabName);
                        if (!string.IsNullOrEmpty(d.BasePrefab)) set.Add(d.BasePrefab);
                    }
                }
                catch (Exception) { }
                _dualNames = set;
                return set;
            }
        }

        private static int Hash(FieldInfo f, VisEquipment v)
        {
            // 0 is the "no item" value that HoldingLeft tests for.
            if (f == null || v == null) return 0;
            var value = f.GetValue(v);
            return value is int ? (int)value : 0;
        }

        // Two-hand judged by name or item type, then cached - the item database is not consulted per frame
        private static bool UsesBothHands(int hash)
        {
            if (TwoHanded.TryGetValue(hash, out var known)) return known;
            var prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(hash) : null;
            // Hashes with no prefab are not cached, so they are looked up again next time, for
            // example while ObjectDB is not yet filled.
            if (prefab == null) return false;
            bool two = DualNames.Contains(prefab.name);
            var drop = prefab.GetComponent<ItemDrop>();
            if (!two && drop != null)
            {
                var t = drop.m_itemData.m_shared.m_itemType;
                // Either two-handed item type counts when the name is not in the dual set.
                two = t == ItemDrop.ItemData.ItemType.TwoHandedWeapon || t == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft;
            }
            TwoHanded[hash] = two;
            return two;
        }

        private bool HoldingLeft()
        {
            try
            {
                int l = Hash(FLeftHash, _vis), r = Hash(FRightHash, _vis);
                if (l != 0) return true;                    // off-hand weapon, the pair's shield or torch
                return r != 0 && UsesBothHands(r);          // two-hand main hand sitting in the left palm
            }
            catch (Exception) { return false; }
        }

        private Player _player;
        private VisEquipment _vis;
        private Animator _anim;
        /// <summary>
        /// Fifteen left finger transforms in FingerBones order; any entry may be null.
        /// </summary>
        private Transform[] _fingers;
        /// <summary>
        /// Finger local rotations captured while standing, index-matched to _fingers.
        /// </summary>
        private Quaternion[] _grip;
        private bool _haveGrip;
        /// <summary>
        /// 0 means the plain animated pose and 1 the stored grip; it moves at 6 per second.
        /// </summary>
        private float _blend;
        /// <summary>
        /// FindBones attempts so far; LateUpdate stops retrying at 20.
        /// </summary>
        private int _tries;
        private bool _ready;
        private bool _loggedActive;

        private bool FindBones()
        {
            _player = GetComponent<Player>();
            _vis = GetComponent<VisEquipment>();
            _anim = GetComponentInChildren<Animator>();
            _fingers = new Transform[FingerBones.Length];
            _grip = new Quaternion[FingerBones.Length];

            // The name map is built only when some bone is missing from the Animator, and at most
            // once per call.
            Dictionary<string, Transform> byName = null;
            int found = 0;
            for (int i = 0; i < FingerBones.Length; i++)
            {
                Transform t = null;
                try { if (_anim != null && _anim.isHuman) t = _anim.GetBoneTransform(FingerBones[i]); }
                catch (Exception) { }

                if (t == null)
                {
                    if (byName == null)
                    {
                        byName = new Dictionary<string, Transform>();
                        foreach (var x in GetComponentsInChildren<Transform>(true))
                            if (!byName.ContainsKey(x.name)) byName[x.name] = x;   // first wins
                    }
                    byName.TryGetValue(FingerNames[i], out t);
                }
                _fingers[i] = t;
                if (t != null) found++;
            }

            // Six of the fifteen bones is enough, because LateUpdate skips any finger that is
            // missing.
            bool ok = found >= 6;
            ++_tries;
            // Logged for the local player only, once found or after the last try
            if (_player != null && _player == Player.m_localPlayer && (ok || _tries == 20))
                WeaponRegistry.Log($"crouch grip: {found}/{FingerBones.Length} left finger bones found (animator: {(_anim != null ? _anim.name : "none")}, humanoid: {_anim != null && _anim.isHuman})");
            return ok;
        }

        private static readonly int CrouchParam = Animator.StringToHash("crouching");

        private bool IsCrouching()
        {
            bool crouching = false;
            // The player's own crouch state comes first and the Animator's crouching bool is the
            // fallback; either one being true counts.
            try { crouching = _player.IsCrouching(); } catch (Exception) { }
            if (!crouching && _anim != null)
                try { crouching = _anim.GetBool(CrouchParam); } catch (Exception) { }
            return crouching;
        }

        /// <summary>
        /// The class's high DefaultExecutionOrder runs this after default-order LateUpdates, so
        /// these finger rotations are the last ones written in the frame.
        /// </summary>
        private void LateUpdate()
        {
            if (!Enabled) { _blend = 0f; return; }
            if (!_ready)
            {
                // the player object can be built before its model, try every 30 frames (20 tries) until the rig shows up
                if (_tries >= 20 || (_tries > 0 && Time.frameCount % 30 != 0)) return;
                _ready = FindBones();
                if (!_ready) return;
            }
            if (_player == null) return;

            bool holding = HoldingLeft();
            bool crouching = IsCrouching();

            // Capture the grip while standing with a held item; freeze it the moment we crouch
            if (holding && !crouching && _blend <= 0f)
            {
                // Because _blend must be 0, the snapshot is of the plain animated hand and never
                // of a pose this component has already blended.
                for (int i = 0; i < _fingers.Length; i++)
                    if (_fingers[i] != null) _grip[i] = _fingers[i].localRotation;
                _haveGrip = true;
            }
            // Letting go of the item forgets the grip, so a later crouch waits for a fresh
            // standing snapshot.
            if (!holding) _haveGrip = false;

            if (holding && crouching && !_loggedActive && _player == Player.m_localPlayer)
            {
                _loggedActive = true;
                WeaponRegistry.Log($"crouch grip: crouching with a two-hand item, grip stored: {_haveGrip}");
            }

            // Crouching with no stored grip, such as with an item drawn while already crouched,
            // leaves the target at 0.
            float target = holding && crouching && _haveGrip ? 1f : 0f;
            // At 6 per second, a full blend in or out takes about 0.17 s.
            _blend = Mathf.MoveTowards(_blend, target, Time.deltaTime * 6f);
            if (_blend <= 0f || !_haveGrip) return;

            for (int i = 0; i < _fingers.Length; i++)
                if (_fingers[i] != null)
                    _fingers[i].localRotation = Quaternion.Slerp(_fingers[i].localRotation, _grip[i], _blend);
        }
    }
}
