using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using DualWeapons;
using UnityEngine;
using ValheimHost;
using Xunit;

namespace Tests
{
    public class AnimationTests : IDisposable
    {
        Player _player;

        public AnimationTests() { Game.Start(); }

        public void Dispose() { if (_player != null) UnityEngine.Object.Destroy(_player.gameObject); }

        Animator Hold(string prefab)
        {
            if (_player == null) _player = Program.Spawn("Animated");
            Program.Hold(_player, prefab);
            return _player.GetComponentInChildren<Animator>();
        }

        string Swing(bool secondary) => Program.Swing(_player, secondary).PlayingClip.name;

        static ConfigEntry<string> VanillaClips =>
            World.Loader.transform.GetComponent<Plugin>().Config.Bind("Animations", "VanillaClips", "");

        [Fact]
        public void MaceSwingsPlayTheBundleClipsInComboOrder()
        {
            Hold("BlackForestDualMaces");
            Assert.Equal(new[] { "DualMace_Swing1_Left", "DualMace_Swing2_Right", "DualMace_Finisher_Both", "DualMace_Swing1_Left" },
                new[] { Swing(false), Swing(false), Swing(false), Swing(false) });
            Assert.Equal("DualMace_Heavy", Swing(true));
            // Something else in hand: the game's clips again.
            Hold("SwampDualAxes");
            Assert.Equal(new[] { "DualAxes Attack 1", "DualAxes Attack 2 2" }, new[] { Swing(false), Swing(false) });
            Assert.Equal("DualAxes Attack Cleave", Swing(true));
        }

        [Fact]
        public void CaptureWritesEachNewClipAndRestoresThePose()
        {
            Hold("MaceBronze");
            Transform spine = PlayerRig.Find(_player, "Spine");
            Quaternion rest = spine.localRotation;
            string dir = Path.Combine(Game.Root, "DualWeapons_capture");
            Swing(false);
            Swing(false);
            string[] files = Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            Assert.Equal(new[] { "Mace Attack 1.txt", "Mace Attack 2.txt" }, files.Select(f => f.Substring(3)));
            string[] lines = File.ReadAllLines(Path.Combine(dir, files[0]));
            Assert.Equal(new[] { "clip Mace Attack 1", "length 1.2" }, lines.Take(2));
            Assert.StartsWith("muscles ", lines[2]);
            Assert.Contains("event Hit 0.5", lines);
            string[] frames = lines.Where(l => l.StartsWith("F ")).ToArray();
            Assert.Equal(Mathf.CeilToInt(1.2f * 30f) + 1, frames.Length);
            Assert.StartsWith("F 0.03333 ", frames[1]);
            // The clip turns the spine 30 degrees by its end; the pose found before is put back.
            int spineY = 9 + Array.IndexOf(lines[2].Substring("muscles ".Length).Split('|'), "Spine Y");
            Assert.Equal("0", frames[0].Split(' ')[spineY]);
            Assert.Equal("0.16667", frames[frames.Length - 1].Split(' ')[spineY]);
            Assert.True(Quaternion.Angle(rest, spine.localRotation) < 0.1f);
            // A clip already written is not written again.
            Swing(false);
            Swing(false);
            Assert.Equal(3, Directory.GetFiles(dir).Length);
        }

        // The swings a new player makes with a twin mace of the test's own, registered while the names are set.
        string[] Combo(string key, string names, int swings)
        {
            VanillaClips.Value = names;
            WeaponDef def = WeaponDefinitions.All().Single(d => d.PrefabName == "BlackForestDualMaces");
            def.Key = key;
            def.PrefabName = key + "Maces";
            Game.Register(def, out _);
            string[] clips = null;
            Game.InNewWorld(db =>
            {
                Hold(def.PrefabName);
                clips = Enumerable.Range(0, swings).Select(_ => Swing(false)).ToArray();
            });
            Dispose();
            _player = null;
            return clips;
        }

        [Fact]
        public void SwingNamesDecideTheComboAndTheMapping()
        {
            // The four-name default of an older version was migrated to three names at start.
            Assert.Contains("VanillaClips = DualAxes Attack 1,DualAxes Attack 2 2,DualAxes Attack 3 2" + Environment.NewLine, File.ReadAllText(Game.ConfigPath));
            string before = VanillaClips.Value;
            try
            {
                // A mace registered now takes its combo from the names: a blank one is not counted;
                // with four names the third swing is used and the finisher goes last.
                Assert.Equal(new[] { "DualMace_Swing1_Left", "DualMace_Swing2_Right", "DualMace_Finisher_Both", "DualMace_Swing1_Left" },
                    Combo("RuleBlank", "DualAxes Attack 1,, DualAxes Attack 2 2,DualAxes Attack 3 2", 4));
                Assert.Equal(new[] { "DualMace_Swing1_Left", "DualMace_Swing2_Right", "DualMace_Swing3_Left", "DualMace_Finisher_Both", "DualMace_Swing1_Left" },
                    Combo("RuleFour", before + ",DualAxes Attack 4", 5));
                // A name the controller lacks: nothing is replaced.
                VanillaClips.Value = before + ",No Such Clip";
                string log = Game.Log(() => Hold("BlackForestDualMaces"));
                Assert.Contains("Not found: No Such Clip", log);
                Assert.IsNotType<AnimatorOverrideController>(_player.GetComponentInChildren<Animator>().runtimeAnimatorController);
            }
            finally { VanillaClips.Value = before; }
        }

        [Fact]
        public void GameEventsAreMovedOntoTheBundleClips()
        {
            var map = Program.Overrides(Hold("BlackForestDualMaces")).ToDictionary(p => p.Key.name, p => p.Value);
            // One hit of our own in the middle: the start keeps its distance to the hit, the chain
            // follows by the delay, a late event is clamped inside the clip, Speed is dropped.
            Assert.Equal("OnAttackStart@0.10, Hit@0.55, Chain@0.80, OnAttackEnd@1.09", Program.Events(map["DualAxes Attack 1"]));
            // Two hits of our own for the game's one: the extra hit is added; an early event is clamped.
            Assert.Equal("OnAttackStart@0.01, Hit@0.40, Hit@0.70, Chain@0.95", Program.Events(map["DualAxes Attack 2 2"]));
            Assert.Equal(new[] { 1, 1 }, map["DualAxes Attack 2 2"].events.Where(e => e.functionName == "Hit").Select(e => e.intParameter));
            // Two game hits for our one: the second is dropped; our own Chain time is kept.
            Assert.Equal("OnAttackStart@0.15, Hit@0.60, Chain@1.00", Program.Events(map["DualAxes Attack 3 2"]));
        }

        [Fact]
        public void ControllerTakenOverThreeTimesPausesTheSwings()
        {
            Animator anim = Hold("BlackForestDualMaces");
            RuntimeAnimatorController game = ((AnimatorOverrideController)anim.runtimeAnimatorController).runtimeAnimatorController;
            string log = Game.Log(() =>
            {
                for (int i = 0; i < 3; i++)
                {
                    Assert.IsType<AnimatorOverrideController>(anim.runtimeAnimatorController);
                    anim.runtimeAnimatorController = game;
                    Program.Frames(20);
                }
            });
            Assert.Contains("custom mace swings paused for 2 minutes", log);
            Assert.Same(game, anim.runtimeAnimatorController);
            Assert.Equal("DualAxes Attack 1", Swing(false));
        }

        [Fact]
        public void BundleNextToThePluginIsUsedOrTurnsTheFeatureOff()
        {
            const string head = "UnityFS-standin 1\n";
            string own = Game.RunHost("--hold BlackForestDualMaces", ("dualmace_anims", head +
                "clip DualMace_Swing1_Left 0.9 Hit@0.3\nclip DualMace_Swing2_Right 0.9\nclip DualMace_Swing3_Left 0.9\nclip DualMace_Finisher_Both 0.9\n"));
            Assert.Contains("DualMace_Swing1_Left events: OnAttackStart@0.01, Hit@0.30", own);
            Assert.Contains("plays clip 'DualMace_Swing1_Left'", own);
            // No heavy clip in it: the heavy attack keeps the game's clip.
            Assert.Contains("heavy attack 'dualaxes_secondary' plays clip 'DualAxes Attack Cleave'", own);

            string missing = Game.RunHost("--hold BlackForestDualMaces", ("dualmace_anims", head + "clip DualMace_Swing1_Left 1\n"));
            Assert.Contains("clip 'DualMace_Swing2_Right' is missing from the bundle", missing);
            Assert.Contains("plays clip 'DualAxes Attack 1'", missing);

            string unreadable = Game.RunHost("--hold BlackForestDualMaces", ("dualmace_anims", "not a bundle"));
            Assert.Contains("the bundle could not be loaded", unreadable);
            Assert.Contains("plays clip 'DualAxes Attack 1'", unreadable);
        }
    }
}
