// The host's part: the player's animator controller as the game ships it, holding the attack
// clips of the base weapons (the dual axes' under the names [Animations] defaults to), each with
// its Hit and Chain events, and the states that the items' attacks name.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ValheimHost
{
    public static class Animations
    {
        // Attack animation (state) names, their chain lengths and clip names.
        static readonly (string state, string[] clips)[] Table =
        {
            ("dualaxes", new[] { "DualAxes Attack 1", "DualAxes Attack 2 2", "DualAxes Attack 3 2", "DualAxes Attack 4" }),
            ("dualaxes_secondary", new[] { "DualAxes Attack Cleave" }),
            ("dual_knives", new[] { "Knife Attack Combo (1)", "Knife Attack Combo (2)", "Knife Attack Combo (3)", "Knife Attack Combo (4)" }),
            ("dual_knives_secondary", new[] { "Knife Attack Secondary" }),
            ("fist", new[] { "Fist Attack 1", "Fist Attack 2", "Fist Attack 3" }),
            ("fist_secondary", new[] { "Fist Attack Secondary" }),
            ("swing_axe", new[] { "Axe Attack 1", "Axe Attack 2", "Axe Attack 3" }),
            ("axe_secondary", new[] { "Axe Attack Secondary" }),
            ("knife_stab", new[] { "Knife Stab 1", "Knife Stab 2" }),
            ("knife_secondary", new[] { "Knife Stab Secondary" }),
            ("swing_longsword", new[] { "Sword Attack 1", "Sword Attack 2", "Sword Attack 3" }),
            ("sword_secondary", new[] { "Sword Attack Secondary" }),
            ("mace_swing", new[] { "Mace Attack 1", "Mace Attack 2", "Mace Attack 3" }),
            ("mace_secondary", new[] { "Mace Attack Secondary" }),
            ("swing_sledge", new[] { "Sledge Attack" }),
            ("sledge_secondary", new[] { "Sledge Attack Secondary" }),
        };

        public static RuntimeAnimatorController Controller()
        {
            var clips = new List<AnimationClip>();
            var states = new Dictionary<string, string>();
            foreach (var (state, names) in Table)
                for (int i = 0; i < names.Length; i++)
                {
                    var clip = new AnimationClip { name = names[i], length = 1.2f };
                    var events = new List<AnimationEvent>
                    {
                        new AnimationEvent { functionName = "OnAttackStart", time = 0.05f },
                        new AnimationEvent { functionName = "Hit", time = 0.5f, intParameter = 1 },
                        new AnimationEvent { functionName = "Chain", time = 0.8f },
                        new AnimationEvent { functionName = "Speed", time = 0.9f, floatParameter = 1f },
                    };
                    // The third dual axe swing hits twice; the first one sounds until its very end.
                    if (clip.name == "DualAxes Attack 3 2") events.Add(new AnimationEvent { functionName = "Hit", time = 0.65f, intParameter = 2 });
                    if (clip.name == "DualAxes Attack 1") events.Add(new AnimationEvent { functionName = "OnAttackEnd", time = 1.19f });
                    clip.events = events.ToArray();
                    // The game's swing turns the spine.
                    clip.SetCurve("Armature/Hips/Spine", typeof(Transform), "localEulerAngles.y", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1.2f, 30f)));
                    clips.Add(clip);
                    states[names.Length > 1 ? state + i : state] = clip.name;
                }
            return new RuntimeAnimatorController("PlayerController", clips.ToArray(), states);
        }
    }
}
