// Stand-in for the Unity engine's animation classes: animators with a humanoid bone map, bool
// parameters and the clip that plays; controllers and override controllers; clips holding a
// length, events and Euler angle curves; humanoid poses read from and written to the rig's transforms;
// and asset bundles.
//
// The stand-in cannot read a real engine bundle. AssetBundle.LoadFromMemory reads a plain text
// format of its own: a first line "UnityFS-standin 1", then one clip a line:
//   clip <name> <length> [<event name>@<time> ...]
// A name with spaces is written with %20. Bytes in any other form give null, as the
// engine does for a bundle built by another version.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal, LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
        LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal, LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
        LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
        RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal, RightRingIntermediate, RightRingDistal,
        RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
        UpperChest, LastBone
    }

    /// <summary>A humanoid avatar: which transform name each human bone has.</summary>
    public sealed class Avatar : Object
    {
        internal readonly Dictionary<HumanBodyBones, string> Bones;
        public bool isValid => true;
        public bool isHuman => Bones.Count > 0;

        Avatar(string name, IDictionary<HumanBodyBones, string> bones) { this.name = name; Bones = new Dictionary<HumanBodyBones, string>(bones); }

        /// <summary>What the engine's avatar import does: maps human bones to transform names.</summary>
        public static Avatar Create(string name, IDictionary<HumanBodyBones, string> bones) => new Avatar(name, bones);
    }

    public class AnimationEvent
    {
        public string functionName = "";
        public float time, floatParameter;
        public int intParameter;
        public string stringParameter = "";
    }

    public sealed class AnimationClip : Object
    {
        AnimationEvent[] _events = new AnimationEvent[0];
        public float length;
        public bool legacy, isLooping;
        public bool isHumanMotion = true;

        public AnimationEvent[] events
        {
            get { return _events.Select(Copy).ToArray(); }
            set { _events = value.Select(Copy).ToArray(); }
        }

        static AnimationEvent Copy(AnimationEvent e) => new AnimationEvent
        {
            functionName = e.functionName, time = e.time, floatParameter = e.floatParameter,
            intParameter = e.intParameter, stringParameter = e.stringParameter
        };

        readonly List<(string path, string property, AnimationCurve curve)> _curves = new List<(string, string, AnimationCurve)>();

        /// <summary>A curve for one Euler angle of a transform ("localEulerAngles.x", ".y" or ".z").</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { _curves.Add((relativePath, propertyName, curve)); }

        /// <summary>Puts the clip's pose at that time onto the object's transforms.</summary>
        public void SampleAnimation(GameObject go, float time)
        {
            foreach (var (path, property, curve) in _curves)
            {
                Transform t = path.Length == 0 ? go.transform : go.transform.Find(path);
                if (t == null) continue;
                Vector3 e = t.localEulerAngles;
                float v = curve.Evaluate(time);
                if (property.EndsWith(".x")) e.x = v; else if (property.EndsWith(".y")) e.y = v; else e.z = v;
                t.localEulerAngles = e;
            }
        }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class RuntimeAnimatorController : Object
    {
        AnimationClip[] _clips;
        Dictionary<string, string> _states;
        protected RuntimeAnimatorController() { }

        /// <summary>A controller with its clips; states maps a state name to the name of its clip.</summary>
        public RuntimeAnimatorController(string name, AnimationClip[] clips, IDictionary<string, string> states = null)
        {
            this.name = name;
            _clips = clips;
            _states = states != null ? new Dictionary<string, string>(states) : new Dictionary<string, string>();
        }

        public virtual AnimationClip[] animationClips => (AnimationClip[])_clips.Clone();

        /// <summary>The clip that plays for the state of that name (a clip's own name is a state too).</summary>
        internal virtual AnimationClip Resolve(string state)
        {
            string clip = _states.TryGetValue(state, out string c) ? c : state;
            return _clips.FirstOrDefault(x => x.name == clip);
        }
    }

    public sealed class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<AnimationClip, AnimationClip> _overrides = new Dictionary<AnimationClip, AnimationClip>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public override AnimationClip[] animationClips =>
            runtimeAnimatorController.animationClips.Select(c => _overrides.TryGetValue(c, out AnimationClip o) && o != null ? o : c).ToArray();

        /// <summary>Every clip of the base controller with its current replacement (or null).</summary>
        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (AnimationClip c in runtimeAnimatorController.animationClips)
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(c, _overrides.TryGetValue(c, out AnimationClip o) ? o : null));
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (var pair in overrides) if (pair.Key != null) _overrides[pair.Key] = pair.Value;
        }

        internal override AnimationClip Resolve(string state)
        {
            AnimationClip c = runtimeAnimatorController.Resolve(state);
            return c != null && _overrides.TryGetValue(c, out AnimationClip o) && o != null ? o : c;
        }
    }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        AnimationClip _playing;
        float _playingUntil;
        public Avatar avatar;
        public RuntimeAnimatorController runtimeAnimatorController;
        public bool applyRootMotion;
        public int layerCount => 1;
        public bool isHuman => avatar != null && avatar.isHuman;

        public Transform GetBoneTransform(HumanBodyBones bone)
        {
            if (!isHuman || !avatar.Bones.TryGetValue(bone, out string name)) return null;
            return GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == name);
        }

        // FNV-1a, so a name always gives the same number.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) { h ^= c; h *= 16777619; }
            return (int)h;
        }

        public bool GetBool(int id) => _bools.TryGetValue(id, out bool b) && b;
        public void SetBool(int id, bool value) { _bools[id] = value; }

        /// <summary>Plays the clip of the state of that name (or its replacement) on layer 0.</summary>
        public void Play(string state)
        {
            _playing = runtimeAnimatorController != null ? runtimeAnimatorController.Resolve(state) : null;
            _playingUntil = Time.time + (_playing != null ? _playing.length : 0f);
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layer)
        {
            if (layer != 0 || _playing == null || Time.time > _playingUntil) return new AnimatorClipInfo[0];
            return new[] { new AnimatorClipInfo { clip = _playing, weight = 1f } };
        }
    }

    public struct HumanPose
    {
        public Vector3 bodyPosition;
        public Quaternion bodyRotation;
        public float[] muscles;
    }

    public static class HumanTrait
    {
        static readonly HumanBodyBones[] MuscleBones = Enum.GetValues(typeof(HumanBodyBones)).Cast<HumanBodyBones>()
            .Where(b => b != HumanBodyBones.Hips && b != HumanBodyBones.LastBone).ToArray();

        internal static HumanBodyBones[] Bones => MuscleBones;

        /// <summary>Three muscles a bone: its turn about X, Y and Z.</summary>
        public static string[] MuscleName { get; } = MuscleBones.SelectMany(b => new[] { b + " X", b + " Y", b + " Z" }).ToArray();
    }

    /// <summary>Reads and writes the humanoid pose from the rig's transforms.</summary>
    public sealed class HumanPoseHandler
    {
        readonly Avatar _avatar;
        readonly Transform _root;

        public HumanPoseHandler(Avatar avatar, Transform root) { _avatar = avatar; _root = root; }

        Transform Bone(HumanBodyBones b) =>
            _avatar.Bones.TryGetValue(b, out string n) ? _root.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == n) : null;

        static float Signed(float a) => (a > 180f ? a - 360f : a) / 180f;
        static float Degrees(float m) => m * 180f;

        public void GetHumanPose(ref HumanPose pose)
        {
            Transform hips = Bone(HumanBodyBones.Hips) ?? _root;
            pose.bodyPosition = hips.position;
            pose.bodyRotation = hips.rotation;
            HumanBodyBones[] bones = HumanTrait.Bones;
            pose.muscles = new float[bones.Length * 3];
            for (int i = 0; i < bones.Length; i++)
            {
                Transform t = Bone(bones[i]);
                if (t == null) continue;
                Vector3 e = t.localEulerAngles;
                pose.muscles[i * 3] = Signed(e.x);
                pose.muscles[i * 3 + 1] = Signed(e.y);
                pose.muscles[i * 3 + 2] = Signed(e.z);
            }
        }

        public void SetHumanPose(ref HumanPose pose)
        {
            Transform hips = Bone(HumanBodyBones.Hips) ?? _root;
            hips.position = pose.bodyPosition;
            hips.rotation = pose.bodyRotation;
            HumanBodyBones[] bones = HumanTrait.Bones;
            for (int i = 0; i < bones.Length && pose.muscles != null && i * 3 + 2 < pose.muscles.Length; i++)
            {
                Transform t = Bone(bones[i]);
                if (t != null) t.localEulerAngles = new Vector3(Degrees(pose.muscles[i * 3]), Degrees(pose.muscles[i * 3 + 1]), Degrees(pose.muscles[i * 3 + 2]));
            }
        }
    }

    public sealed class AssetBundle : Object
    {
        const string Header = "UnityFS-standin 1";
        readonly List<Object> _assets = new List<Object>();

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            string[] lines;
            try { lines = new UTF8Encoding(false, true).GetString(binary).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray(); }
            catch (Exception) { return null; }
            if (lines.Length == 0 || lines[0] != Header) return null;
            var bundle = new AssetBundle();
            foreach (string line in lines.Skip(1))
            {
                string[] t = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (t.Length < 3 || t[0] != "clip" || !float.TryParse(t[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float length)) return null;
                var events = new List<AnimationEvent>();
                foreach (string e in t.Skip(3))
                {
                    int at = e.LastIndexOf('@');
                    if (at <= 0 || !float.TryParse(e.Substring(at + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float time)) return null;
                    events.Add(new AnimationEvent { functionName = e.Substring(0, at), time = time });
                }
                bundle._assets.Add(new AnimationClip { name = Uri.UnescapeDataString(t[1]), length = length, events = events.ToArray() });
            }
            return bundle;
        }

        public T[] LoadAllAssets<T>() where T : Object => _assets.OfType<T>().ToArray();
    }
}
