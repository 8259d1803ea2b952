// The host's part for the player: the game's player object with a humanoid rig under its
// animator, spawned as the game spawns it (the object goes live, Player.Awake runs), and the
// game's animation, which writes the pose every frame before the late updates: a closed grip
// while standing, the left hand opened while crouching.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ValheimHost
{
    public static class PlayerRig
    {
        public static readonly string[] Fingers = { "Thumb", "Index", "Middle", "Ring", "Pinky" };

        public static Player Spawn(string name = "Player")
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<VisEquipment>();
            Player player = go.AddComponent<Player>();
            player.m_playerName = name;
            go.AddComponent<PoseDriver>();
            go.AddComponent<BeforeGrips>();
            go.AddComponent<AfterGrips>();

            var visual = new GameObject("Visual");
            visual.transform.SetParent(go.transform, false);
            Animator anim = visual.AddComponent<Animator>();
            anim.runtimeAnimatorController = Animations.Controller();
            var bones = new Dictionary<HumanBodyBones, string> { { HumanBodyBones.Hips, "Hips" } };
            Transform hips = Bone(visual.transform, "Armature/Hips", new Vector3(0f, 1f, 0f));
            Transform spine = Bone(hips, "Spine", new Vector3(0f, 0.3f, 0f));
            bones[HumanBodyBones.Spine] = spine.name;
            foreach (string side in new[] { "Left", "Right" })
            {
                float x = side == "Left" ? -1f : 1f;
                Transform arm = Bone(Bone(spine, side + "Arm", new Vector3(0.2f * x, 0.2f, 0f)), side + "ForeArm", new Vector3(0.3f * x, 0f, 0f));
                Transform hand = Bone(arm, side + "Hand", new Vector3(0.25f * x, 0f, 0f));
                bones[side == "Left" ? HumanBodyBones.LeftHand : HumanBodyBones.RightHand] = hand.name;
                for (int f = 0; f < Fingers.Length; f++)
                {
                    Transform parent = hand;
                    // The thumb sits below the palm and points forward; the fingers continue the hand.
                    Vector3 step = f == 0 ? new Vector3(0.02f * x, -0.02f, 0.02f) : new Vector3(0.03f * x, 0f, 0.03f - f * 0.015f);
                    for (int j = 1; j <= 3; j++)
                    {
                        parent = Bone(parent, side + "Hand" + Fingers[f] + j, j == 1 ? step * 2f : step);
                        bones[(HumanBodyBones)System.Enum.Parse(typeof(HumanBodyBones), side + Human(f) + (j == 1 ? "Proximal" : j == 2 ? "Intermediate" : "Distal"))] = parent.name;
                    }
                }
            }
            anim.avatar = Avatar.Create("PlayerAvatar", bones);
            go.SetActive(true);
            return player;
        }

        static string Human(int finger) => finger == 4 ? "Little" : Fingers[finger];

        static Transform Bone(Transform parent, string path, Vector3 local)
        {
            foreach (string part in path.Split('/'))
            {
                var go = new GameObject(part);
                go.transform.SetParent(parent, false);
                parent = go.transform;
            }
            parent.localPosition = local;
            return parent;
        }

        /// <summary>Equips a copy of the item as the game does from the inventory.</summary>
        public static ItemDrop.ItemData Hold(Player player, string prefab)
        {
            ItemDrop.ItemData source = ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData;
            var item = new ItemDrop.ItemData { m_shared = source.m_shared, m_dropPrefab = source.m_dropPrefab, m_quality = 1 };
            player.EquipItem(item);
            return item;
        }

        public static Transform Find(Player player, string name) =>
            player.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == name);
    }

    /// <summary>The game's animation of the hands, written before the late updates.</summary>
    [DefaultExecutionOrder(-1000)]
    public class PoseDriver : MonoBehaviour
    {
        public static readonly Quaternion Closed = Quaternion.Euler(0f, 0f, 50f), Open = Quaternion.identity;
        static readonly int Crouching = Animator.StringToHash("crouching");
        Player _player;

        void Awake() { _player = GetComponent<Player>(); }

        void Update()
        {
            GetComponentInChildren<Animator>().SetBool(Crouching, _player.IsCrouching());
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
            {
                if (!t.name.Contains("Hand") || t.name.EndsWith("Hand")) continue;
                bool open = t.name.StartsWith("LeftHand") && _player.IsCrouching();
                t.localRotation = t.name.Contains("Thumb") ? Quaternion.Euler(0f, 20f, 0f) : open ? Open : Closed;
            }
        }
    }
}

namespace ValheimHost
{
    /// <summary>The host's measures, taken in the late update before and after the plug-in's grips ran.</summary>
    public static class Probe
    {
        /// <summary>How far the thumb tip (a little past the last thumb joint) lies from the point just past the index finger's second joint.</summary>
        public static float ThumbGap(Player p, string side)
        {
            Transform t2 = PlayerRig.Find(p, side + "HandThumb2"), t3 = PlayerRig.Find(p, side + "HandThumb3");
            Transform i1 = PlayerRig.Find(p, side + "HandIndex1"), i2 = PlayerRig.Find(p, side + "HandIndex2");
            float reach = Vector3.Distance(t2.position, t3.position) * 0.8f;
            Vector3 tip = t3.position + (t3.position - t2.position).normalized * reach;
            Vector3 target = i2.position + (i2.position - i1.position).normalized * (reach * 0.25f);
            return Vector3.Distance(tip, target);
        }

        /// <summary>The largest turn of a left finger joint away from the standing grip.</summary>
        public static float LeftFingersFromGrip(Player p) =>
            p.GetComponentsInChildren<Transform>(true).Where(t => t.name.StartsWith("LeftHand") && !t.name.Contains("Thumb") && !t.name.EndsWith("Hand"))
                .Max(t => Quaternion.Angle(t.localRotation, PoseDriver.Closed));
    }

    [DefaultExecutionOrder(-1)]
    public class BeforeGrips : MonoBehaviour
    {
        public float RightThumb, LeftThumb;
        void LateUpdate() { var p = GetComponent<Player>(); RightThumb = Probe.ThumbGap(p, "Right"); LeftThumb = Probe.ThumbGap(p, "Left"); }
    }

    [DefaultExecutionOrder(32001)]
    public class AfterGrips : MonoBehaviour
    {
        public float RightThumb, LeftThumb, LeftFingers;
        void LateUpdate()
        {
            var p = GetComponent<Player>();
            RightThumb = Probe.ThumbGap(p, "Right");
            LeftThumb = Probe.ThumbGap(p, "Left");
            LeftFingers = Probe.LeftFingersFromGrip(p);
        }
    }
}
