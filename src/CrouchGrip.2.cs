/*
 * A Harmony postfix on Player.Awake attaches one CrouchGrip to every player, and Init copies the
 * config switch into the static Enabled. Each component's LateUpdate first finds the left finger
 * bones, with a limited number of retries. After that it reads the equipped item hashes from
 * VisEquipment through reflection and the crouch state from the player or animator. It stores the
 * grip pose while the player stands and blends it in while crouching. Whether an item takes both
 * hands is cached by item hash in a static dictionary shared by all players.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace DualWeapons
{
    /// <summary>
    /// Holding a two-hand item while crouching should keep the left hand closed round
    /// it, but the game's sneak animation opens the left fingers. While holding such an
    /// item and not crouching, the left fingers' local rotations are stored; while
    /// crouching they are blended back in every frame, after the animator, and the
    /// blend is released again once the player stops crouching.
    /// </summary>
    [DefaultExecutionOrder(32000)]
    internal class CrouchGrip : MonoBehaviour
    {
        /// <summary>
        /// Static, so one switch covers every player; while false, LateUpdate only resets the
        /// blend.
        /// </summary>
        internal static bool Enabled = true;

        // item hash -> whether the item takes both hands
        private static readonly Dictionary<int, bool> TwoHanded = new Dictionary<int, bool>();
        /// <summary>
        /// Built lazily by DualNames and never rebuilt.
        /// </summary>
        private static HashSet<string> _dualNames;

        /// <summary>
        /// Private VisEquipment fields; if either is missing, Hash returns 0 and that hand reads as
        /// empty.
        /// </summary>
        private static readonly FieldInfo FLeftHash = AccessTools.Field(typeof(VisEquipment), "m_currentLeftItemHash");
        private static readonly FieldInfo FRightHash = AccessTools.Field(typeof(VisEquipment), "m_currentRightItemHash");
        /// <summary>
        /// Animator bool used as a second crouch signal when Player.IsCrouching says no.
        /// </summary>
        private static readonly int CrouchParam = Animator.StringToHash("crouching");

        /// <summary>
        /// Fifteen bones, index-aligned with FingerNames, _fingers and _grip.
        /// </summary>
        private static readonly HumanBodyBones[] FingerBones = {
            HumanBodyBones.LeftThumbProximal, HumanBodyBones.LeftThumbIntermediate,
            HumanBodyBones.LeftThumbDistal, HumanBodyBones.LeftIndexProximal,
            HumanBodyBones.LeftIndexIntermediate, HumanBodyBones.LeftIndexDistal,
            HumanBodyBones.LeftMiddleProximal, HumanBodyBones.LeftMiddleIntermediate,
            HumanBodyBones.LeftMiddleDistal, HumanBodyBones.LeftRingProximal,
            HumanBodyBones.LeftRingIntermediate, HumanBodyBones.LeftRingDistal,
            HumanBodyBones.LeftLittleProximal, HumanBodyBones.LeftLittleIntermediate,
            HumanBodyBones.LeftLittleDistal
        };

        // node names for the same bones, in the order above, used when the animator
        // has no bone to give
        private static readonly string[] FingerNames = {
            "LeftHandThumb1", "LeftHandThumb2", "LeftHandThumb3",
            "LeftHandIndex1", "LeftHandIndex2", "LeftHandIndex3",
            "LeftHandMiddle1", "LeftHandMiddle2", "LeftHandMiddle3",
            "LeftHandRing1", "LeftHandRing2", "LeftHandRing3",
            "LeftHandPinky1", "LeftHandPinky2", "LeftHandPinky3"
        };

        private Player _player;
        private VisEquipment _vis;
        private Animator _anim;
        private Transform[] _fingers;
        /// <summary>
        /// Stored upright rotations, one per entry of _fingers.
        /// </summary>
        private Quaternion[] _grip;
        /// <summary>
        /// True once _grip holds rotations for the current hold; cleared when the left hand
        /// empties.
        /// </summary>
        private bool _haveGrip;
        /// <summary>
        /// Weight from 0 to 1 of the stored grip over the animator pose.
        /// </summary>
        private float _blend;
        /// <summary>
        /// Counts FindBones calls; at 20, LateUpdate stops searching.
        /// </summary>
        private int _tries;
        private bool _ready;
        private bool _loggedActive;

        internal static void Init(ConfigFile cfg)
        {
            Enabled = cfg.Bind("General", "Off-hand grip when crouching", true,
                "Keep the left hand closed round a dual weapon (or any two-handed item) while crouching; "
                + "the game's sneak animation opens it.").Value;
        }

        internal static void Patch(Harmony harmony)
        {
            // If Awake is not found, nothing is patched and no player gets the component.
            MethodInfo awake = AccessTools.Method(typeof(Player), "Awake");
            if (awake != null)
                harmony.Patch(awake, postfix: new HarmonyMethod(
                    typeof(CrouchGrip).GetMethod("PlayerAwake", BindingFlags.Static | BindingFlags.NonPublic)));
        }

        private static void PlayerAwake(Player __instance)
        {
            try
            {
                // The check avoids a second component if Awake runs again on the same object.
                if (__instance != null && __instance.GetComponent<CrouchGrip>() == null)
                    __instance.gameObject.AddComponent<CrouchGrip>();
            }
            catch (System.Exception) { }
        }

        private static HashSet<string> DualNames
        {
            get
            {
                if (_dualNames != null) return _dualNames;
                // Two fixed names plus every defined prefab and base prefab. If WeaponDefinitions
                // throws, the names gathered so far are cached anyway.
                var names = new HashSet<string> { "AxeEarly", "KnifeSkollAndHati" };
                try
                {
                    foreach (WeaponDef def in WeaponDefinitions.All())
                    {
                        if (!string.IsNullOrEmpty(def.PrefabName)) names.Add(def.PrefabName);
                        if (!string.IsNullOrEmpty(def.BasePrefab)) names.Add(def.BasePrefab);
                    }
                }
                catch (System.Exception) { }
                _dualNames = names;
                return names;
            }
        }

        private static int Hash(FieldInfo f, VisEquipment v)
        {
            // 0 stands for no item, so a missing field, a missing VisEquipment or a non-int value
            // reads as an empty hand.
            if (f == null || v == null) return 0;
            object value = f.GetValue(v);
            return value is int ? (int)value : 0;
        }

        private static bool UsesBothHands(int hash)
        {
            bool both;
            if (TwoHanded.TryGetValue(hash, out both)) return both;
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(hash) : null;
            // An unknown prefab returns false without caching, so it is looked up again later.
            if (prefab == null) return false;
            both = DualNames.Contains(prefab.name);
            ItemDrop drop = prefab.GetComponent<ItemDrop>();
            // Names not in DualNames still count when the item type is TwoHandedWeapon or
            // TwoHandedWeaponLeft.
            if (!both && drop != null)
            {
                ItemDrop.ItemData.ItemType type = drop.m_itemData.m_shared.m_itemType;
                both = type == ItemDrop.ItemData.ItemType.TwoHandedWeapon
                       || type == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft;
            }
            TwoHanded[hash] = both;
            return both;
        }

        private bool HoldingLeft()
        {
            try
            {
                int left = Hash(FLeftHash, _vis);
                int right = Hash(FRightHash, _vis);
                // Any left-hand item counts; a right-hand item counts only if it takes both hands.
                if (left != 0) return true;
                if (right == 0) return false;
                return UsesBothHands(right);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        private bool FindBones()
        {
            _player = GetComponent<Player>();
            _vis = GetComponent<VisEquipment>();
            _anim = GetComponentInChildren<Animator>();
            _fingers = new Transform[FingerBones.Length];
            _grip = new Quaternion[FingerBones.Length];
            Dictionary<string, Transform> byName = null;
            int found = 0;
            for (int i = 0; i < FingerBones.Length; i++)
            {
                Transform bone = null;
                try
                {
                    if (_anim != null && _anim.isHuman)
                        bone = _anim.GetBoneTransform(FingerBones[i]);
                }
                catch (System.Exception) { }
                if (bone == null)
                {
                    // The name table is built at most once per call, and only if a bone lookup
                    // fails; the first transform with each name wins.
                    if (byName == null)
                    {
                        byName = new Dictionary<string, Transform>();
                        foreach (Transform t in GetComponentsInChildren<Transform>(true))
                            if (!byName.ContainsKey(t.name)) byName[t.name] = t;
                    }
                    byName.TryGetValue(FingerNames[i], out bone);
                }
                _fingers[i] = bone;
                if (bone != null) found++;
            }
            // Six of the fifteen bones are enough to go on; missing ones stay null and are skipped
            // later.
            bool ok = found >= 6;
            _tries++;
            // Logs only for the local player, on success or on the twentieth and last try.
            if (_player != null && _player == Player.m_localPlayer && (ok || _tries == 20))
                WeaponRegistry.Log(string.Format(
                    "crouch grip: {0}/{1} left finger bones found (animator: {2}, humanoid: {3})",
                    found, FingerBones.Length,
                    _anim != null ? _anim.name : "none", _anim != null && _anim.isHuman));
            return ok;
        }

        private bool IsCrouching()
        {
            bool crouch = false;
            try
            {
                crouch = _player.IsCrouching();
            }
            catch (System.Exception) { }
            // The animator bool is read only when the player reports no crouch, so either source
            // can set crouching.
            if (!crouch && _anim != null)
            {
                try
                {
                    crouch = _anim.GetBool(CrouchParam);
                }
                catch (System.Exception) { }
            }
            return crouch;
        }

        // every frame, after the animator: store the left fingers' rotations while
        // holding a two-hand item upright, and blend them back in while crouching.
        private void LateUpdate()
        {
            if (!Enabled)
            {
                _blend = 0f;
                return;
            }
            if (!_ready)
            {
                // The first try runs at once; later tries wait for frames divisible by 30, and
                // searching stops after 20 tries.
                if (_tries >= 20 || (_tries > 0 && Time.frameCount % 30 != 0)) return;
                _ready = FindBones();
                if (!_ready) return;
            }
            if (_player == null) return;
            bool hasLeft = HoldingLeft();
            bool crouch = IsCrouching();
            // The grip is sampled only after _blend is back at 0, so the stored rotations are read
            // while no blend is being applied.
            if (hasLeft && !crouch && _blend <= 0f)
            {
                for (int i = 0; i < _fingers.Length; i++) if (_fingers[i] != null) _grip[i] = _fingers[i].localRotation;
                _haveGrip = true;
            }
            if (!hasLeft)
            {
                // Dropping the item clears the grip, so the next item must be seen upright before
                // any blend.
                _haveGrip = false;
            }
            // Logged once per component, for the local player only.
            if (hasLeft && crouch && !_loggedActive
                && _player == Player.m_localPlayer)
            {
                _loggedActive = true;
                WeaponRegistry.Log(string.Format(
                    "crouch grip: crouching with a two-hand item, grip stored: {0}",
                    _haveGrip));
            }

            float target = hasLeft && crouch && _haveGrip ? 1f : 0f;
            // Moves 6 units per second, so a full blend in or out takes about 1/6 s; at 60 fps
            // that is 0.1 per frame.
            _blend = Mathf.MoveTowards(_blend, target, Time.deltaTime * 6f);
            if (_blend > 0f && _haveGrip)
            {
                // Slerp from the animator's rotation toward the stored grip by _blend; at 1 the
                // grip replaces the sneak pose.
                for (int i = 0; i < _fingers.Length; i++)
                    if (_fingers[i] != null)
                        _fingers[i].localRotation = Quaternion.Slerp(
                            _fingers[i].localRotation, _grip[i], _blend);
            }
        }
    }
}
