/*
 * Samples attack clips from the local player's Animator into text files. Init binds the weapon
 * list. Tick, called repeatedly, parses the list again whenever its text changes. While the local
 * player attacks with a listed prefab in the right hand, Tick passes each new, mostly-weighted
 * clip to Capture, which writes one humanoid pose per 1/30 s and then restores the pose it found.
 * Recorded clip names are kept for the session, and the first exception stops capturing for good.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace DualWeapons
{
    // Records the attack clips the game plays for a named weapon.
    //
    // This never touches a file the game reads. With 'Weapons' set, time spent attacking with one of
    // those prefabs is sampled from the live Animator into BepInEx/DualWeapons_capture. Leave the
    // list empty to turn it off.
    internal static class ClipCapture
    {
        private static ConfigEntry<string> _weapons;
        private static HashSet<string> _names = new HashSet<string>();
        /// <summary>
        /// Starts out unlike any ordinary list text, so the first Tick builds _names.
        /// </summary>
        private static string _lastList = "\u0001";
        /// <summary>
        /// Clip names already written. The set is never cleared, so a clip is recorded once per
        /// session even when several weapons play it.
        /// </summary>
        private static readonly HashSet<string> Done = new HashSet<string>();
        /// <summary>
        /// A running count that numbers both the log lines and the file names.
        /// </summary>
        private static int _order;
        /// <summary>
        /// Set on the first exception; from then on Tick returns at once.
        /// </summary>
        private static bool _failed;

        internal static void Init(ConfigFile cfg)
        {
            _weapons = cfg.Bind("Capture", "Weapons", "MaceBronze",
                "Prefab names (comma separated) of weapons whose attack animations are recorded to " +
                "BepInEx/DualWeapons_capture while you attack with them. Used to build new animations " +
                "from the game's own. Empty = off.");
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
                    foreach (string n in list.Split(','))
                        if (n.Trim().Length > 0) _names.Add(n.Trim());
                }
                if (_names.Count == 0) return;

                Player p = Player.m_localPlayer;
                if (p == null || !p.InAttack()) return;
                ItemDrop.ItemData wep = MaceAnimations.RightItem(p);
                if (wep == null || wep.m_dropPrefab == null || !_names.Contains(wep.m_dropPrefab.name)) return;

                Animator anim = p.GetComponentInChildren<Animator>();
                if (anim == null || !anim.isHuman || anim.avatar == null) return;

                for (int layer = 0; layer < anim.layerCount; layer++)
                    foreach (AnimatorClipInfo info in anim.GetCurrentAnimatorClipInfo(layer))
                    {
                        // Clips weighted under one half are mostly faded in or out, so they are
                        // skipped.
                        if (info.clip == null || info.weight < 0.5f) continue;
                        // Add returns false for a name already in the set, so one call both checks
                        // and records the clip.
                        if (!Done.Add(info.clip.name)) continue;
                        _order++;
                        WeaponRegistry.Log("capture #" + _order + ": " + wep.m_dropPrefab.name
                            + " plays clip '" + info.clip.name + "' on layer " + layer
                            + " (" + info.clip.length.ToString("0.000", CultureInfo.InvariantCulture) + " s)");
                        Capture(anim, info.clip, _order);
                    }
            }
            catch (Exception e) { WeaponRegistry.Log("clip capture failed: " + e); _failed = true; }
        }

        private static void Capture(Animator anim, AnimationClip clip, int order)
        {
            string dir = Path.Combine(BepInEx.Paths.BepInExRootPath, "DualWeapons_capture");
            Directory.CreateDirectory(dir);
            // The two-digit order prefix makes the files sort in capture order, and clip names are
            // cleaned into valid file names.
            string path = Path.Combine(dir, order.ToString("00") + "_" + Sanitize(clip.name) + ".txt");

            // Humanoid muscle output rather than a raw transform dump
            var handler = new HumanPoseHandler(anim.avatar, anim.transform);
            var rest = new HumanPose();
            // The pose as the game left it, put back once sampling ends.
            handler.GetHumanPose(ref rest);

            var sb = new StringBuilder();
            sb.AppendLine("clip " + clip.name);
            sb.AppendLine("length " + Flt(clip.length));
            // The header lists the muscle names in the same order as the values on each F line.
            sb.AppendLine("muscles " + string.Join("|", HumanTrait.MuscleName));
            foreach (AnimationEvent ev in clip.events)
                sb.AppendLine("event " + ev.functionName + " " + Flt(ev.time));

            const float FrameTime = 1f / 30f;      // one line per frame at 30 FPS
            // The last sample's time is clamped to the clip length, so the end pose is always
            // written; a 0.5 s clip gives about 15 steps and so about 16 lines.
            int n = Mathf.CeilToInt(clip.length / FrameTime);
            var pose = new HumanPose();
            for (int i = 0; i <= n; i++)
            {
                float t = Mathf.Min(i * FrameTime, clip.length);
                // SampleAnimation moves the live model, which is why the rest pose is restored
                // afterwards.
                clip.SampleAnimation(anim.gameObject, t);
                handler.GetHumanPose(ref pose);
                // Each line holds the time, the body position xyz, the body rotation xyzw, and
                // then every muscle value.
                sb.Append("F " + Flt(t)
                    + " " + Flt(pose.bodyPosition.x) + " " + Flt(pose.bodyPosition.y) + " " + Flt(pose.bodyPosition.z)
                    + " " + Flt(pose.bodyRotation.x) + " " + Flt(pose.bodyRotation.y)
                    + " " + Flt(pose.bodyRotation.z) + " " + Flt(pose.bodyRotation.w));
                foreach (float v in pose.muscles) sb.Append(" " + Flt(v));
                sb.AppendLine();
            }
            handler.SetHumanPose(ref rest);  // leave the model where the game had it
            File.WriteAllText(path, sb.ToString());
            WeaponRegistry.Log("capture written: " + path);
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal mark on any system locale; up to five
        /// decimals are kept and trailing zeros dropped.
        /// </summary>
        private static string Flt(float v) => v.ToString("0.#####", CultureInfo.InvariantCulture);

        private static string Sanitize(string s)
        {
            foreach (char c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            return s;
        }
    }
}
