/*
 * Records the humanoid pose of attack clips played with chosen weapons into text files. Init binds
 * the comma-separated prefab list, and each Tick re-parses it only when the text changes. Tick
 * then checks that the local player is attacking with a listed right-hand item and picks every
 * clip playing on any animator layer with weight of at least 0.5. Each clip name is captured once,
 * in order, by Capture. Capture samples the clip onto the avatar at 30 frames per second and
 * writes the body pose and muscle values. The first exception turns capture off for the rest of
 * the session.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace DualWeapons
{
    internal static class ClipCapture
    {
        private static ConfigEntry<string> _weapons;
        private static HashSet<string> _names = new HashSet<string>();
        /// <summary>
        /// Starts as a non-empty value, so the first Tick parses the list even when the setting is
        /// empty.
        /// </summary>
        private static string _lastList = "\u0001";
        /// <summary>
        /// Clip names already captured, kept across weapons, so a clip shared by two listed weapons
        /// is written only once.
        /// </summary>
        private static readonly HashSet<string> Done = new HashSet<string>();
        private static int _order;
        /// <summary>
        /// Set by the first exception in Tick; after that Tick returns at once.
        /// </summary>
        private static bool _failed;

        internal static void Init(ConfigFile cfg)
        {
            _weapons = cfg.Bind("Capture", "Weapons", "MaceBronze",
                "Prefab names (comma separated) of weapons whose attack animations are recorded to "
                + "BepInEx/DualWeapons_capture while you attack with them. Used to build new "
                + "animations from the game's own. Empty = off.");
        }

        internal static void Tick()
        {
            if (_weapons == null || _failed) return;
            try
            {
                string list = _weapons.Value ?? "";
                if (list != _lastList)
                {
                    _lastList = list;
                    _names = new HashSet<string>();
                    foreach (string n in list.Split(new[] { ',' }))
                    {
                        string t = n.Trim();
                        if (t.Length > 0) _names.Add(t);
                    }
                }
                // An empty or all-blank list means capture is off.
                if (_names.Count == 0) return;
                Player player = Player.m_localPlayer;
                if (player == null || !player.InAttack()) return;
                ItemDrop.ItemData item = MaceAnimations.RightItem(player);
                if (item == null || item.m_dropPrefab == null
                    || !_names.Contains(item.m_dropPrefab.name)) return;
                Animator anim = player.GetComponentInChildren<Animator>();
                if (anim == null || !anim.isHuman || anim.avatar == null) return;
                for (int layer = 0; layer < anim.layerCount; layer++)
                    foreach (AnimatorClipInfo info in anim.GetCurrentAnimatorClipInfo(layer))
                    {
                        // Clips fading in or out with weight under 0.5 are skipped, so blends do
                        // not each produce a capture.
                        if (info.clip == null || info.weight < 0.5f) continue;
                        // HashSet.Add returns false for a name already seen, which skips repeats.
                        if (!Done.Add(info.clip.name)) continue;
                        _order++;
                        WeaponRegistry.Log("capture #" + _order + ": " + item.m_dropPrefab.name
                            + " plays clip '" + info.clip.name + "' on layer " + layer + " ("
                            + info.clip.length.ToString("0.000", CultureInfo.InvariantCulture) + " s)");
                        Capture(anim, info.clip, _order);
                    }
            }
            catch (System.Exception e)
            {
                WeaponRegistry.Log("clip capture failed: " + e);
                _failed = true;
            }
        }

        private static void Capture(Animator anim, AnimationClip clip, int order)
        {
            string dir = Path.Combine(BepInEx.Paths.BepInExRootPath, "DualWeapons_capture");
            Directory.CreateDirectory(dir);
            // The order is padded to two digits, so order 3 with clip "Attack" gives
            // "03_Attack.txt".
            string path = Path.Combine(dir, order.ToString("00") + "_"
                                        + Sanitize(clip.name) + ".txt");
            var handler = new HumanPoseHandler(anim.avatar, anim.transform);
            HumanPose save = default(HumanPose), pose;
            // SampleAnimation below moves the character's transforms, so the current pose is saved
            // here and restored at the end.
            handler.GetHumanPose(ref save);
            var sb = new StringBuilder();
            sb.AppendLine("clip " + clip.name);
            sb.AppendLine("length " + F(clip.length));
            // Column names for the muscle values written on each F line, in the same order.
            sb.AppendLine("muscles " + string.Join("|", HumanTrait.MuscleName));
            foreach (AnimationEvent ev in clip.events) sb.AppendLine("event " + ev.functionName + " " + F(ev.time));
            pose = new HumanPose();
            const float step = 1f / 30f;
            int steps = Mathf.CeilToInt(clip.length / step);
            for (int i = 0; i <= steps; i++)
            {
                // Samples fall at 0, 1/30, 2/30 and so on; the last is clamped to clip.length, so
                // the end pose is written.
                float t = Mathf.Min(i * step, clip.length);
                clip.SampleAnimation(anim.gameObject, t);
                handler.GetHumanPose(ref pose);
                sb.Append("F " + F(t) + " " + F(pose.bodyPosition.x) + " " + F(pose.bodyPosition.y) + " " + F(pose.bodyPosition.z)
                          + " " + F(pose.bodyRotation.x) + " " + F(pose.bodyRotation.y) + " " + F(pose.bodyRotation.z) + " " + F(pose.bodyRotation.w));
                foreach (float m in pose.muscles) sb.Append(" " + F(m));
                sb.AppendLine();
            }
            handler.SetHumanPose(ref save);
            File.WriteAllText(path, sb.ToString());
            WeaponRegistry.Log("capture written: " + path);
        }

        /// <summary>
        /// Invariant culture keeps the decimal point a dot in every locale, with up to five
        /// decimals.
        /// </summary>
        private static string F(float v) => v.ToString("0.#####", CultureInfo.InvariantCulture);

        private static string Sanitize(string s)
        {
            // Each character not allowed in file names becomes an underscore.
            foreach (char c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            return s;
        }
    }
}
