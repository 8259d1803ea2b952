/*
 * Spawns drop emitters and glow lights on a character's hand bones for the weapon key it is given.
 * SetPoints stores the points under a key and increments a static version shared by all instances.
 * Each instance compares that version in LateUpdate and rebuilds: it clears its old pieces, finds
 * the hand bones on its SkinnedMeshRenderer, adds one emitter per point on each hand and one light
 * per hand. The pieces are tracked in _spawned, which lets them be toggled and destroyed together.
 * The drop material is created once and shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DualWeapons
{
    // Green poison drops falling from points on both hands, with a faint green point light per hand. The points are
    // set per weapon key in the right hand's local space and mirrored for the left hand.
    internal class PoisonDrip : MonoBehaviour
    {
        /// <summary>
        /// The array is stored as given. Changing any key's points makes every instance rebuild,
        /// not only those that use the key.
        /// </summary>
        internal static void SetPoints(string key, Vector3[] rightHandPoints)
        {
            Points[key] = rightHandPoints;
            _version++;
        }

        public string Key;

        readonly List<GameObject> _spawned = new List<GameObject>();
        /// <summary>
        /// The version starts at 0 and only grows, so -1 forces a build on the first LateUpdate
        /// that finds bones.
        /// </summary>
        int _builtVersion = -1;
        static int _version;
        static Material _material;
        SkinnedMeshRenderer _smr;

        // Drip points per weapon key, in the right hand's local space.
        static readonly Dictionary<string, Vector3[]> Points = new Dictionary<string, Vector3[]>();

        void Start()
        {
            _smr = GetComponent<SkinnedMeshRenderer>();
        }

        // Rebuilds whenever the points change. Building waits for the first frame the bones exist on.
        void LateUpdate()
        {
            if (_builtVersion == _version) return;
            if (_smr == null || _smr.bones == null) return;
            Build();
        }

        void Build()
        {
            Clear();
            Vector3[] pts;
            if (string.IsNullOrEmpty(Key) || !Points.TryGetValue(Key, out pts) || pts == null)
            {
                // Marked as built, so a key without points does not retry every frame; Clear has
                // already removed the old pieces.
                _builtVersion = _version;
                return;
            }
            Transform rh = null, lh = null;
            foreach (Transform t in _smr.bones)
            {
                if (t == null) continue;
                if (t.name == "RightHand") rh = t;
                else if (t.name == "LeftHand") lh = t;
            }
            // The version is not recorded here, so the search is repeated on the next frame until
            // both hands exist.
            if (rh == null || lh == null) return;
            foreach (Vector3 p in pts)
            {
                Spawn(rh, p);
                // Mirrored by negating x in the left bone's space; for example, (0.02, -0.05,
                // 0.01) becomes (-0.02, -0.05, 0.01).
                Spawn(lh, new Vector3(-p.x, p.y, p.z));
            }
            SpawnLight(rh, pts);
            SpawnLight(lh, Mirror(pts));
            _builtVersion = _version;
        }

        static Vector3[] Mirror(Vector3[] pts)
        {
            Vector3[] m = new Vector3[pts.Length];
            for (int i = 0; i < pts.Length; i++) m[i] = new Vector3(-pts[i].x, pts[i].y, pts[i].z);
            return m;
        }

        static readonly Color DripColor = new Color(0.55f, 1f, 0.15f, 0.9f);

        void Spawn(Transform bone, Vector3 local)
        {
            GameObject go = new GameObject("DualWeapons_PoisonDrip");
            go.transform.SetParent(bone, false);
            go.transform.localPosition = local;
            go.transform.localRotation = Quaternion.identity;
            go.layer = gameObject.layer;

            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            // Stopped and cleared right after creation, because Unity rejects a change of duration
            // while a system is playing.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            ParticleSystem.MainModule main = ps.main;
            main.duration = 1f;
            main.loop = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.45f, 0.8f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0f, 0.03f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.018f, 0.028f);
            main.startColor = DripColor;
            main.gravityModifier = 0.55f;
            // World space leaves released drops falling where they were emitted, instead of moving
            // with the hand.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Local;
            main.maxParticles = 4;
            main.playOnAwake = true;

            ParticleSystem.EmissionModule em = ps.emission;
            // Between 0.25 and 0.6 drops per second means one drop every 1.7 to 4 seconds per
            // point. With lifetimes of at most 0.8 s, the cap of four is seldom reached.
            em.rateOverTime = new ParticleSystem.MinMaxCurve(0.25f, 0.6f);

            ParticleSystem.ShapeModule shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.004f;

            ParticleSystem.ColorOverLifetimeModule col = ps.colorOverLifetime;
            col.enabled = true;
            Gradient grad = new Gradient();
            grad.SetKeys(
                new GradientColorKey[] { new GradientColorKey(new Color(0.65f, 1f, 0.2f), 0f), new GradientColorKey(new Color(0.3f, 0.7f, 0.05f), 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.95f, 0.1f), new GradientAlphaKey(0.85f, 0.75f), new GradientAlphaKey(0f, 1f) });
            col.color = grad;

            ParticleSystem.SizeOverLifetimeModule size = ps.sizeOverLifetime;
            size.enabled = true;
            size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 0.6f), new Keyframe(0.2f, 1f), new Keyframe(1f, 0.7f)));

            // Stretched along the fall.
            ParticleSystemRenderer ren = go.GetComponent<ParticleSystemRenderer>();
            ren.renderMode = ParticleSystemRenderMode.Stretch;
            ren.velocityScale = 0.015f;
            ren.lengthScale = 1.2f;
            ren.sharedMaterial = DropMaterial();
            ren.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            ren.receiveShadows = false;

            ps.Play();
            _spawned.Add(go);
        }

        void SpawnLight(Transform bone, Vector3[] pts)
        {
            if (pts.Length == 0) return;
            Vector3 mid = Vector3.zero;
            foreach (Vector3 p in pts) mid += p;
            GameObject go = new GameObject("DualWeapons_PoisonGlow");
            go.transform.SetParent(bone, false);
            // The light sits at the average of the points; for example, (0, 0, 0) and (0.02, 0, 0)
            // give (0.01, 0, 0).
            go.transform.localPosition = mid / pts.Length;

            Light l = go.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = new Color(0.45f, 1f, 0.15f);
            l.range = 0.6f;
            l.intensity = 0.7f;
            l.shadows = LightShadows.None;
            _spawned.Add(go);
        }

        // Additive shared material with a procedural soft circle.
        static Material DropMaterial()
        {
            if (_material != null) return _material;
            // Tries each shader name in turn and uses the first one found.
            Shader shader = Shader.Find("Legacy Shaders/Particles/Additive") ?? Shader.Find("Particles/Additive") ?? Shader.Find("Sprites/Default");
            Texture2D tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.name = "DualWeapons_drop";
            for (int y = 0; y < 32; y++) for (int x = 0; x < 32; x++)
            {
                // Maps pixel centres to the range -1 to 1 and takes v as one minus the distance
                // from the centre, followed by a smoothstep. A distance of 0.75 gives v = 0.25,
                // which becomes 0.156. Corners lie beyond distance 1 and stay transparent.
                float dx = (x + 0.5f) / 32f * 2f - 1f, dy = (y + 0.5f) / 32f * 2f - 1f;
                float v = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy));
                v = v * v * (3f - 2f * v);
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, v));
            }
            tex.Apply();
            _material = new Material(shader);
            _material.name = "DualWeapons_PoisonDrip";
            _material.mainTexture = tex;
            // Set only when the chosen shader has this property.
            if (_material.HasProperty("_TintColor")) _material.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
            return _material;
        }

        void Clear()
        {
            // Pieces can already be gone, for example when the bone holding them was destroyed;
            // Unity's null check catches that.
            foreach (GameObject go in _spawned) if (go != null) Object.Destroy(go);
            _spawned.Clear();
        }

        // The pieces are children of the hand bones, not of this object, so its enabled state is passed on to them.
        void OnEnable()
        {
            foreach (GameObject go in _spawned) if (go != null) go.SetActive(true);
        }

        void OnDisable()
        {
            foreach (GameObject go in _spawned) if (go != null) go.SetActive(false);
        }

        void OnDestroy()
        {
            // The pieces live under the hand bones and would outlive this component, so they are
            // destroyed with it.
            Clear();
        }
    }
}
