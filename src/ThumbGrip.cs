/*
 * A postfix on Player.Awake adds this component to every player. After animation, LateUpdate
 * checks both held items against the registered mace data or names. If either item is a mace, it
 * finds the thumb and index bones once per player and curls the thumbs of both hands. Each hand's
 * bones are an array in the order thumb 1 to 3, index 1 to 2. The array is null when any bone is
 * missing, and Curl then skips that hand.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace DualWeapons
{
    // Curls the thumb around the shaft while a mace is held. After the animator has written its pose, the thumb
    // bones are turned step by step so that a point past the thumb tip reaches a pivot just beyond the index
    // finger's second joint.
    internal class ThumbGrip : MonoBehaviour
    {
        // Bones are found once: the humanoid animator's bones first, then transforms with the right names.
        Humanoid _human;
        Transform[] _right;
        Transform[] _left;
        bool _searched;
        /// <summary>
        /// Static, so verbose or failure logging happens only for the first two bone searches
        /// across all players.
        /// </summary>
        static int _logged;

        static bool IsMace(ItemDrop.ItemData item)
        {
            // Shared data is matched by reference first; the name covers copies that have their
            // own shared data.
            return item != null && item.m_shared != null &&
                   (Maces.Contains(item.m_shared) || MaceNames.Contains(item.m_shared.m_name));
        }

        internal static readonly HashSet<ItemDrop.ItemData.SharedData> Maces = new HashSet<ItemDrop.ItemData.SharedData>();

        // Name fallback for copies of the maces that carry their own shared data.
        internal static readonly HashSet<string> MaceNames = new HashSet<string>();

        internal static void Patch(Harmony harmony)
        {
            var awake = AccessTools.Method(typeof(Player), "Awake");
            // If Player.Awake cannot be found, nothing is patched and no player gets the
            // component.
            if (awake == null) return;
            harmony.Patch(awake, postfix: new HarmonyMethod(typeof(ThumbGrip).GetMethod("PlayerAwake", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)));
        }

        static void PlayerAwake(Player __instance)
        {
            // Guards against adding a second copy.
            if (__instance.GetComponent<ThumbGrip>() == null)
                __instance.gameObject.AddComponent<ThumbGrip>();
        }

        void Awake() { _human = GetComponent<Humanoid>(); }

        Transform[] Find(string side)
        {
            bool right = side == "Right";
            HumanBodyBones[] bones =
            {
                right ? HumanBodyBones.RightThumbProximal : HumanBodyBones.LeftThumbProximal,
                right ? HumanBodyBones.RightThumbIntermediate : HumanBodyBones.LeftThumbIntermediate,
                right ? HumanBodyBones.RightThumbDistal : HumanBodyBones.LeftThumbDistal,
                right ? HumanBodyBones.RightIndexProximal : HumanBodyBones.LeftIndexProximal,
                right ? HumanBodyBones.RightIndexIntermediate : HumanBodyBones.LeftIndexIntermediate,
            };
            string[] names =
            {
                "Thumb1", "Thumb2", "Thumb3", "Index1", "Index2"
            };

            Animator anim = GetComponentInChildren<Animator>();
            var found = new Transform[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                if (anim != null && anim.isHuman) found[i] = anim.GetBoneTransform(bones[i]);
                // The name fallback looks for names such as "RightHandThumb1" anywhere below the
                // player.
                if (found[i] == null) found[i] = FindDeep(transform, side + "Hand" + names[i]);
            }

            if (_logged < 2)
            {
                _logged++;
                bool all = System.Array.TrueForAll(found, x => x != null);
                if (!all)
                    WeaponRegistry.Log("thumb grip " + side + ": bones not found; hand children: " + HandChildren(anim, right));
                else
                    WeaponRegistry.Verbose("thumb grip " + side + ": " + string.Join(", ", System.Array.ConvertAll(found, x => x.name)));
                // Both paths return null when any bone is missing; this branch only adds the log
                // line.
                if (!all) return null;
            }

            return System.Array.TrueForAll(found, x => x != null) ? found : null;
        }

        string HandChildren(Animator anim, bool right)
        {
            Transform hand = (anim != null && anim.isHuman) ? anim.GetBoneTransform(right ? HumanBodyBones.RightHand : HumanBodyBones.LeftHand) : null;
            if (hand == null) hand = FindDeep(transform, right ? "RightHand" : "LeftHand");
            if (hand == null) return "(hand not found)";
            var sb = new System.Text.StringBuilder(hand.name + ":");
            foreach (Transform t in hand.GetComponentsInChildren<Transform>(true)) sb.Append(" " + t.name);
            return sb.ToString();
        }

        static Transform FindDeep(Transform root, string name)
        {
            // Searches depth first and returns the first match, checking the node itself before
            // its children.
            if (root.name == name) return root;
            for (int i = 0; i < root.childCount; i++)
            {
                Transform t = FindDeep(root.GetChild(i), name);
                if (t != null) return t;
            }
            return null;
        }

        /// <summary>
        /// Reads the humanoid's non-public held-item fields directly.
        /// </summary>
        static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> RightRef = AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_rightItem");
        static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> LeftRef = AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_leftItem");

        void LateUpdate()
        {
            if (_human == null || Maces.Count == 0) return;
            var right = RightRef(_human);
            var left = LeftRef(_human);
            if (!(IsMace(right) || IsMace(left))) return;
            if (!_searched)
            {
                _right = Find("Right");
                _left = Find("Left");
                // Set even when a search returns null, so a hand with missing bones is never
                // searched or curled again for this player.
                _searched = true;
            }
            Curl(_right);
            // Both hands are curled when either of them holds a mace.
            Curl(_left);
        }

        static void Curl(Transform[] b)
        {
            if (b == null) return;
            Transform thumb1 = b[0], thumb2 = b[1], thumb3 = b[2], index1 = b[3], index2 = b[4];
            // The target sits a little beyond the index finger's second joint, along the finger.
            float reachLength = Vector3.Distance(thumb2.position, thumb3.position) * 0.8f;
            Vector3 fingerPivot = index2.position + (index2.position - index1.position).normalized * (reachLength * 0.25f);
            // The thumb tip's direction in its own bone space, so it turns with the bones below.
            Vector3 residual = thumb3.InverseTransformDirection(thumb3.position - thumb2.position);
            // Each pass turns each bone from the tip inward so that the line from the bone to the
            // reach point aims at the pivot. With 25 degrees as the limit, a bone can turn by at
            // most 150 degrees in total.
            for (int pass = 0; pass < 6; pass++)
            {
                foreach (Transform t in new[] { thumb3, thumb2, thumb1 })
                {
                    Vector3 thumbDir = thumb3.position + thumb3.TransformDirection(residual).normalized * reachLength - t.position;
                    Vector3 fingerDir = fingerPivot - t.position;
                    // Skips bones whose vectors are shorter than 0.0001, where the rotation's
                    // direction would be undefined.
                    if (thumbDir.sqrMagnitude < 0.00000001f || fingerDir.sqrMagnitude < 0.00000001f) continue;
                    Quaternion q = Quaternion.FromToRotation(thumbDir, fingerDir);
                    // At most 25 degrees per bone and pass.
                    q = Quaternion.RotateTowards(Quaternion.identity, q, 25f);
                    // The rotation is applied in world space, on top of the animated pose.
                    t.rotation = q * t.rotation;
                }
            }
        }
    }
}
