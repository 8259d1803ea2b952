using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Entities;
using UnityEngine;

namespace DualWeapons
{
    /// <summary>
    /// Gives the mace weapons their own swings. The clips ride in one asset
    /// bundle next to the DLL ('dualmace_anims') or embedded in it.
    ///
    /// Per player, and only while a mace is in the right hand, the player's
    /// animator gets an override controller whose clips named in
    /// [Animations] VanillaClips (and SecondaryClip for the heavy attack) are
    /// replaced by the maces' clips. Every other clip keeps animating as
    /// before, and without a mace in the hand the original clips are put back.
    /// The game's events on a replaced clip are copied onto the mace clip, so
    /// the swing deals damage and chains like the game's own.
    /// </summary>
    internal static class MaceAnimations
    {
        private const string BundleName = "dualmace_anims";
        private const string HeavyClipName = "DualMace_Heavy";
        private static readonly string[] ClipNames =
        {
            "DualMace_Swing1_Left", "DualMace_Swing2_Right", "DualMace_Swing3_Left", "DualMace_Finisher_Both"
        };

        // Preference order of the event names that mark the hit in the
        // game's clip.
        private static readonly string[] HitEventPreference = { "Hit", "OnAttackTrigger", "Trigger", "Attack" };

        private static ConfigEntry<string> _vanillaClips, _hitEvent;
        private static ConfigEntry<string> _secondaryClip;
        private static ConfigEntry<bool> _enabled, _logClips;
        private static ConfigEntry<float> _chainDelay;
        private static readonly HashSet<string> Items = new HashSet<string>();

        private static AssetBundle _bundle;
        private static AnimationClip[] _clips;
        private static AnimationClip _heavy;
        private static bool _loadFailed;

        // Per player animator: its override controller, the clip pairs for
        // the plain and the mace state, and which of them is applied.
        private class PlayerState
        {
            public AnimatorOverrideController Override;
            public List<KeyValuePair<AnimationClip, AnimationClip>> BasePairs;
            public List<KeyValuePair<AnimationClip, AnimationClip>> MacePairs;
            public bool Applied;
            public bool Dumped;
            // Three replacements of the controller by someone else inside 30
            // seconds put the custom swings to sleep for two minutes.
            public int Replaced;
            public float FirstReplaced;
            public float PausedUntil;
            public readonly HashSet<string> Seen = new HashSet<string>();
        }

        // Keyed by the animator itself so dropped players are not held on to.
        private static readonly Dictionary<Animator, PlayerState> States = new Dictionary<Animator, PlayerState>();
        // Where the mace clips put their own hits, read once per clip.
        private static readonly Dictionary<AnimationClip, float[]> HitTimes = new Dictionary<AnimationClip, float[]>();
        // Where a mace clip puts its own 'Chain' event, if it has one.
        private static readonly Dictionary<AnimationClip, float> ChainTimes = new Dictionary<AnimationClip, float>();
        private static bool _mappingProblemLogged;
        private static bool _setupLogged;
        private static float _timer;
        private static Animator _localAnimator;
        // The right-hand item is read through Humanoid.GetRightItem, or the
        // m_rightItem field where that method is not found.
        private static MethodInfo _getRightItem;
        private static FieldInfo _rightItemField;
        private static bool _rightItemLookedUp;

        // How many swings the combo has, read back from the number of names
        // in [Animations] VanillaClips: 3 or 4.
        internal static int ComboLength
        {
            get
            {
                var names = _vanillaClips != null ? _vanillaClips.Value : null;
                if (string.IsNullOrEmpty(names)) return 3;
                var count = names.Split(',').Count(x => x.Trim().Length > 0);
                // Blank entries are not counted. Example: "a,,b,c" gives 3, and five names give 4.
                return count >= 3 ? Math.Min(count, 4) : 3;
            }
        }

        internal static void Init(ConfigFile cfg)
        {
            _enabled = cfg.Bind("Animations", "UseCustomMaceAnimations", true,
                "Play the custom dual-mace swing animations for the mace weapons. Off = they use the dagger animations.");
            _vanillaClips = cfg.Bind("Animations", "VanillaClips",
                "DualAxes Attack 1,DualAxes Attack 2 2,DualAxes Attack 3 2",
                "The exact names of the game's swing clips to replace, separated by commas, in the order swing 1, swing 2, swing 3, finisher. With 3 names the mace combo is swing 1 (left), swing 2 (right) and the overhead finisher. The mace weapons are built on the dual axes, whose combo has 4 swings: DualAxes Attack 1, DualAxes Attack 2 2, DualAxes Attack 3 2 and DualAxes Attack 4. Empty = nothing is replaced.");
            // Older default values are moved to the current default.
            if (_vanillaClips.Value == "Knife Attack Combo (1),Knife Attack Combo (2),Knife Attack Combo (3)" ||
                _vanillaClips.Value == "DualAxes Attack 1,DualAxes Attack 2 2,DualAxes Attack 3 2,DualAxes Attack 4")
                _vanillaClips.Value = "DualAxes Attack 1,DualAxes Attack 2 2,DualAxes Attack 3 2";
            _secondaryClip = cfg.Bind("Animations", "SecondaryClip", "DualAxes Attack Cleave",
                "The exact name of the game's heavy (secondary) attack clip that the mace heavy attack replaces. Empty = the heavy attack is not replaced.");
            _hitEvent = cfg.Bind("Animations", "HitEventName", "",
                "Name of the animation event that makes the swing deal damage. Empty = copy it from the game's own clip.");
            // Only used for mace clips that have no Chain event of their own.
            _chainDelay = cfg.Bind("Animations", "ChainDelay", 0.25f,
                "Seconds after the hit before the next swing of the combo can be chained. Higher = the character settles back towards the guard stance before the next swing starts, lower = a faster, more continuous combo.");
            _logClips = cfg.Bind("Animations", "LogClips", false,
                "Write the game's animation clip names, and the clips that play while attacking with a mace weapon, to the log.");
        }

        internal static void AddItem(string prefabName)
        {
            Items.Add(prefabName);
        }

        // =====================================================
        //  Driving the custom animations
        // =====================================================

        internal static void Tick(float dt)
        {
            if (Items.Count == 0 || _loadFailed) return;
            if (_enabled != null && !_enabled.Value) return;
            try
            {
                // Observe runs every frame so short attack clips are not missed. Everything below
                // is throttled to once every 0.25 s.
                if (_logClips.Value && (UnityEngine.Object)_localAnimator != null && (UnityEngine.Object)Player.m_localPlayer != null) Observe(Player.m_localPlayer, _localAnimator);
                _timer -= dt;
                if (_timer > 0f) return;
                _timer = 0.25f;
                var all = Player.GetAllPlayers();
                if (all != null)
                {
                    // The casts make == use Unity's operator, under which a destroyed object also
                    // equals null. The same holds for the casts throughout this file.
                    foreach (var p in all) if ((UnityEngine.Object)p != null) Update(p);
                }
                CleanUp();
            }
            catch (Exception ex)
            {
                WeaponRegistry.Log("mace animation update failed: " + ex);
                // After any exception, _loadFailed keeps Tick from doing anything further for the
                // rest of the session.
                _loadFailed = true;
            }
        }

        private static void Update(Player player)
        {
            var animator = player.GetComponentInChildren<Animator>();
            if ((UnityEngine.Object)animator == null || (UnityEngine.Object)animator.runtimeAnimatorController == null) return;
            if ((UnityEngine.Object)player == Player.m_localPlayer) _localAnimator = animator;
            var right = RightItem(player);
            // A mace is recognised by its drop prefab name being one passed to AddItem.
            var mace = right != null && (UnityEngine.Object)right.m_dropPrefab != null && Items.Contains(right.m_dropPrefab.name);

            PlayerState state;
            if (!States.TryGetValue(animator, out state))
            {
                state = new PlayerState();
                States[animator] = state;
            }
            // The player's clips are logged the first time a mace is seen,
            // only when verbose logging is on.
            if (mace && !state.Dumped && _logClips.Value)
            {
                state.Dumped = true;
                Dump(animator, right);
            }
            // Something else put its own controller on the animator: ours is
            // gone and is set up again later.
            if ((UnityEngine.Object)state.Override != null &&
                (UnityEngine.Object)animator.runtimeAnimatorController != state.Override)
            {
                state.Override = null;
                state.Applied = false;
                // The third replacement inside half a minute puts the mace
                // setup to sleep for two minutes.
                if (state.Replaced == 0 || Time.time - state.FirstReplaced > 30.0f)
                {
                    state.Replaced = 0;
                    state.FirstReplaced = Time.time;
                }
                state.Replaced++;
                if (state.Replaced >= 3)
                {
                    state.PausedUntil = Time.time + 120.0f;
                    state.Replaced = 0;
                    WeaponRegistry.Log("mace animations: another mod keeps replacing the animation controller on " + player.GetPlayerName() + ", custom mace swings paused for 2 minutes");
                }
            }

            // An override is only ever installed for a player once a mace is in the hand.
            if ((UnityEngine.Object)state.Override == null)
            {
                // Only set up with a mace in the hand, not paused and not
                // in the middle of an attack.
                if (!mace || Time.time < state.PausedUntil || player.InAttack()) return;
                if (!Setup(animator, state)) return;
            }

            if (mace == state.Applied) return;
            // A swing in progress keeps the clips it started with.
            if (player.InAttack()) return;
            state.Override.ApplyOverrides(mace ? state.MacePairs : state.BasePairs);
            state.Applied = mace;
        }

        // Builds an override controller over the player's controller, keeping
        // the overrides an existing override controller already had, and
        // prepares the clip pairs for the plain and the mace state.
        private static bool Setup(Animator animator, PlayerState state)
        {
            var names = _vanillaClips.Value;
            // An empty list, or one made only of commas and blanks, installs nothing. Setup is
            // then tried again on each later tick.
            if (string.IsNullOrEmpty(names) || string.IsNullOrEmpty(names.Replace(",", "").Trim())) return false;
            if (!LoadBundle()) return false;

            var runtime = animator.runtimeAnimatorController;
            var existing = runtime as AnimatorOverrideController;
            // The new override is built on the underlying controller, not on the existing
            // override. The existing override's replacements are copied into the list by their
            // original clip, so they keep playing.
            var baseController = (UnityEngine.Object)existing != null ? existing.runtimeAnimatorController : runtime;
            var newOverride = new AnimatorOverrideController(baseController);
            newOverride.name = "DualMace_Override";
            var overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
            // GetOverrides lists one pair per clip of the base controller. A fresh override has a
            // null Value in each pair, meaning the clip plays unchanged.
            newOverride.GetOverrides(overrides);
            if ((UnityEngine.Object)existing != null)
            {
                var prior = new List<KeyValuePair<AnimationClip, AnimationClip>>();
                existing.GetOverrides(prior);
                var priorByClip = new Dictionary<AnimationClip, AnimationClip>();
                foreach (var pair in prior)
                    if ((UnityEngine.Object)pair.Key != null && (UnityEngine.Object)pair.Value != null) priorByClip[pair.Key] = pair.Value;
                for (int i = 0; i < overrides.Count; i++)
                {
                    AnimationClip existingReplacement;
                    if ((UnityEngine.Object)overrides[i].Key != null && priorByClip.TryGetValue(overrides[i].Key, out existingReplacement))
                        overrides[i] = new KeyValuePair<AnimationClip, AnimationClip>(overrides[i].Key, existingReplacement);
                }
            }

            // Names are looked up among the original clips (the Keys), so a name still finds the
            // game's clip even when another controller had replaced it.
            var native = FindTargets(overrides.Select(p => p.Key).Where(c => (UnityEngine.Object)c != null).Distinct().ToList(), names);
            if (native == null) return false;

            var hitName = _hitEvent.Value;
            var pairs = new Dictionary<AnimationClip, AnimationClip>();
            // With four names every mace clip gets a game clip; with three,
            // the maces' third swing stays out and the finisher takes the
            // game's third clip.
            var slots = native.Count >= _clips.Length ? new[] { 0, 1, 2, 3 } : new[] { 0, 1, 3 };
            for (int i = 0; i < Math.Min(native.Count, slots.Length); i++)
            {
                var theirs = native[i];
                var ours = _clips[slots[i]];
                SetEvents(ours, theirs, hitName);
                // Keyed by the game clip, so a clip named twice keeps only the last mace clip
                // given for it.
                pairs[theirs] = ours;
                if (!_setupLogged) WeaponRegistry.Log("mace animation: " + theirs.name + " -> " + ours.name);
            }
            // The maces' heavy attack replaces the game's secondary clip,
            // found by name among the player's clips.
            var heavyName = _secondaryClip.Value == null ? "" : _secondaryClip.Value.Trim();
            if ((UnityEngine.Object)_heavy != null && heavyName.Length > 0)
            {
                var native2 = overrides.Select(p => p.Key).FirstOrDefault(c => (UnityEngine.Object)c != null && c.name == heavyName);
                if ((UnityEngine.Object)native2 != null)
                {
                    SetEvents(_heavy, native2, hitName);
                    pairs[native2] = _heavy;
                    if (!_setupLogged) WeaponRegistry.Log("mace animation: " + native2.name + " -> " + _heavy.name + " (heavy attack)");
                }
                else if (!_setupLogged)
                    WeaponRegistry.Log("mace animations: [Animations] SecondaryClip '" + heavyName + "' was not found");
            }

            // BasePairs includes whatever an earlier override controller had set. Going back to
            // the plain state restores those clips, not necessarily the game's raw ones.
            state.BasePairs = new List<KeyValuePair<AnimationClip, AnimationClip>>(overrides);
            state.MacePairs = new List<KeyValuePair<AnimationClip, AnimationClip>>(overrides);
            for (int i = 0; i < state.MacePairs.Count; i++)
            {
                AnimationClip theirs;
                if ((UnityEngine.Object)state.MacePairs[i].Key != null && pairs.TryGetValue(state.MacePairs[i].Key, out theirs))
                    state.MacePairs[i] = new KeyValuePair<AnimationClip, AnimationClip>(state.MacePairs[i].Key, theirs);
            }
            // The override starts in the plain state with Applied false. Update then swaps the
            // mace pairs in during the same call, because Setup only runs when not attacking.
            newOverride.ApplyOverrides(state.BasePairs);
            _setupLogged = true;

            // Override is stored before it is assigned, so the next tick's replacement check
            // compares against it.
            state.Override = newOverride;
            state.Applied = false;
            animator.runtimeAnimatorController = newOverride;
            return true;
        }

        private static void CleanUp()
        {
            List<Animator> gone = null;
            // Destroyed animators are collected first, because removing keys while enumerating the
            // dictionary throws.
            foreach (var animator in States.Keys)
            {
                if ((UnityEngine.Object)animator == null)
                {
                    if (gone == null) gone = new List<Animator>();
                    gone.Add(animator);
                }
            }
            if (gone != null)
                foreach (var animator in gone) States.Remove(animator);
        }

        private static List<AnimationClip> FindTargets(List<AnimationClip> all, string names)
        {
            var found = new List<AnimationClip>();
            var missing = new List<string>();
            foreach (var raw in names.Split(','))
            {
                var name = raw.Trim();
                if (name.Length == 0) continue;
                var clip = all.FirstOrDefault(x => x.name == name);
                if ((UnityEngine.Object)clip != null) found.Add(clip);
                else missing.Add(name);
            }
            // Every name must be found, and at least three are needed.
            if (missing.Count > 0 || found.Count < 3)
            {
                if (!_mappingProblemLogged)
                {
                    _mappingProblemLogged = true;
                    WeaponRegistry.Log("mace animations: [Animations] VanillaClips needs 3 or 4 exact clip names. Not found: " + (missing.Count > 0 ? string.Join(", ", missing.ToArray()) : "(too few names)"));
                }
                return null;
            }
            return found;
        }

        // Copies the game clip's events onto the mace clip. The game's hit
        // events land on the mace clip's own hits; events before the game's
        // first hit keep their distance to the first mace hit, later ones
        // their distance from the game's last hit to the last mace hit.
        private static void SetEvents(AnimationClip ours, AnimationClip vanilla, string configuredHitName)
        {
            float[] hits;
            // The mace clip's own Hit and Chain times are read only once, before the first
            // SetEvents call overwrites ours.events. Reading them again later would find the
            // copied game events instead of the clip's original ones.
            if (!HitTimes.TryGetValue(ours, out hits))
            {
                var oldEvents = ours.events ?? new AnimationEvent[0];
                hits = oldEvents.Where(x => x.functionName == "Hit").Select(x => x.time).OrderBy(x => x).ToArray();
                // Without Hit events on the mace clip, its first event of any kind, or else half
                // its length, serves as the one hit. Example: length 1.2 with no events gives 0.6.
                if (hits.Length == 0) hits = new[] { oldEvents.Length != 0 ? oldEvents[0].time : ours.length * 0.5f };
                HitTimes[ours] = hits;
                var recovery = oldEvents.FirstOrDefault(x => x.functionName == "Chain");
                if (recovery != null) ChainTimes[ours] = recovery.time;
            }
            var first = hits[0];
            var last = hits[hits.Length - 1];

            var theirs = vanilla.events ?? new AnimationEvent[0];
            string hitName = null;
            var hitTime = 0f;
            foreach (var preferred in HitEventPreference)
            {
                var e = theirs.FirstOrDefault(x => x.functionName == preferred);
                if (e != null) { hitName = preferred; hitTime = e.time; break; }
            }
            var copied = new List<AnimationEvent>();
            // None of the preferred hit names is on the game clip: only hit events at the mace's
            // own hits are written, and the game clip's other events are not copied.
            if (hitName == null)
            {
                foreach (var hit in hits)
                    copied.Add(new AnimationEvent { functionName = string.IsNullOrEmpty(configuredHitName) ? "Hit" : configuredHitName, time = hit });
            }
            else
            {
                var maxTime = ours.length - 0.01f;
                var next = 0;
                var firstHit = theirs.First(x => x.functionName == hitName);
                var lastHitTime = theirs.Where(x => x.functionName == hitName).Max(x => x.time);
                foreach (var e in theirs)
                {
                    // Speed events and unnamed events are not carried over.
                    if (string.IsNullOrEmpty(e.functionName) || e.functionName == "Speed") continue;
                    // Events up to the game's first hit keep their offset from the first mace hit,
                    // and later ones keep their offset from the last game hit. Example: mace hit
                    // at 0.40, game Hit at 0.30, an event at 0.10 goes to 0.20 and one at 0.50
                    // goes to 0.60.
                    var where = e.time <= hitTime
                        ? first + (e.time - hitTime)
                        : last + (e.time - lastHitTime);
                    if (e.functionName == hitName)
                    {
                        if (next >= hits.Length) { next++; continue; } // more hits than the mace clip has copy nothing
                        where = hits[next]; next++;
                    }
                    if (e.functionName == "Chain")
                    {
                        float recovery;
                        where = ChainTimes.TryGetValue(ours, out recovery) ? recovery : Mathf.Min(last + Mathf.Max(0.02f, _chainDelay.Value), ours.length - 0.06f);
                    }
                    where = Mathf.Clamp(where, 0.01f, maxTime);
                    // The configured HitEventName, when set, replaces the game's hit name. All
                    // other names and parameters are kept.
                    copied.Add(new AnimationEvent { functionName = e.functionName == hitName && !string.IsNullOrEmpty(configuredHitName) ? configuredHitName : e.functionName,
                        time = where, floatParameter = e.floatParameter, intParameter = e.intParameter, stringParameter = e.stringParameter });
                }
                // Mace hits the game clip had no hit event for get a copy of
                // its first one.
                for (; next < hits.Length; next++)
                    copied.Add(new AnimationEvent { functionName = !string.IsNullOrEmpty(configuredHitName) ? configuredHitName : hitName,
                        time = Mathf.Clamp(hits[next], 0.01f, maxTime), floatParameter = firstHit.floatParameter, intParameter = firstHit.intParameter, stringParameter = firstHit.stringParameter });
                // The placement can change the order of events, so they are put back in time
                // order.
                copied.Sort((x, y) => x.time.CompareTo(y.time));
            }
            // The bundle clip is shared by every player's override, so this replaces its events
            // for all of them.
            ours.events = copied.ToArray();
            // Event lists are logged only until the first complete setup sets _setupLogged.
            if (!_setupLogged) WeaponRegistry.Log(ours.name + " events: " + string.Join(", ", copied.Select(e => e.functionName + "@" + e.time.ToString("0.00")).ToArray()));
        }

        private static void Dump(Animator animator, ItemDrop.ItemData item)
        {
            var runtime = animator.runtimeAnimatorController;
            var existing = runtime as AnimatorOverrideController;
            var baseController = (UnityEngine.Object)existing != null ? existing.runtimeAnimatorController : runtime;
            var clips = baseController.animationClips;
            WeaponRegistry.Log("clips of the player animator (" + clips.Length + "): " + string.Join(" | ", clips.Select(x => x.name).Distinct().OrderBy(s => s).ToArray()));
            var root = animator.transform;
            var armature = root.Find("Armature");
            var hips = armature != null ? armature.Find("Hips") : null;
            WeaponRegistry.Log("animator: object '" + animator.gameObject.name + "', isHuman " + animator.isHuman + ", avatar '" + (animator.avatar != null ? animator.avatar.name : "none")
                + "' (valid " + (animator.avatar != null && animator.avatar.isValid) + ", human " + (animator.avatar != null && animator.avatar.isHuman)
                + "), applyRootMotion " + animator.applyRootMotion + ", layers " + animator.layerCount);
            WeaponRegistry.Log("rig: root scale " + root.localScale + ", Armature " + (armature != null ? "pos " + armature.localPosition + " rot " + armature.localEulerAngles + " scale " + armature.localScale : "not found under the animator object")
                + ", Hips " + (hips != null ? "pos " + hips.localPosition + " rot " + hips.localEulerAngles + " scale " + hips.localScale : "not found"));

            // The mace clips, for the record.
            LoadBundle();
            foreach (var name in new[] { "DualMace_Swing1_Left", "DualMace_Finisher_Both" })
            {
                var clip = _clips != null ? _clips.FirstOrDefault(x => x.name == name) : null;
                if ((UnityEngine.Object)clip != null)
                    WeaponRegistry.Log("our clip " + name + ": length " + clip.length.ToString("0.000") + ", legacy " + clip.legacy
                        + ", humanMotion " + clip.isHumanMotion + ", looping " + clip.isLooping);
            }

            if (item != null && item.m_shared != null)
            {
                var attack = item.m_shared.m_attack;
                var secondary = item.m_shared.m_secondaryAttack;
                if (attack != null) WeaponRegistry.Log("attack of " + item.m_dropPrefab.name + ": animation '" + attack.m_attackAnimation + "', chain levels " + attack.m_attackChainLevels);
                if (secondary != null) WeaponRegistry.Log("secondary attack of " + item.m_dropPrefab.name + ": animation '" + secondary.m_attackAnimation + "', chain levels " + secondary.m_attackChainLevels);
            }
        }

        // Logs each animation clip that plays on the player's animator while
        // it is performing an attack, once per (layer, clip) pair, so the
        // clips a mace's attacks use can be read off the log afterwards.
        private static void Observe(Player player, Animator animator)
        {
            if ((UnityEngine.Object)animator == null || !player.InAttack()) return;
            var right = RightItem(player);
            if (right == null || (UnityEngine.Object)right.m_dropPrefab == null || !Items.Contains(right.m_dropPrefab.name)) return;
            PlayerState state;
            if (!States.TryGetValue(animator, out state)) return;
            for (int layer = 0; layer < animator.layerCount; layer++)
            {
                foreach (var info in animator.GetCurrentAnimatorClipInfo(layer))
                {
                    // Only clips carrying at least half the layer's weight are logged. Each
                    // layer:clip pair is logged once per animator.
                    if ((UnityEngine.Object)info.clip == null || info.weight < 0.5f) continue;
                    var key = layer + ":" + info.clip.name;
                    if (state.Seen.Add(key)) WeaponRegistry.Log("playing while attacking: layer " + layer + " clip '" + info.clip.name + "'");
                }
            }
        }

        // The equipped right-hand item of a humanoid.
        internal static ItemDrop.ItemData RightItem(Humanoid h)
        {
            if (!_rightItemLookedUp)
            {
                _rightItemLookedUp = true;
                // Looked up once. GetRightItem is preferred, and m_rightItem is only tried when
                // the method is not found.
                _getRightItem = AccessTools.Method(typeof(Humanoid), "GetRightItem");
                if (_getRightItem == null) _rightItemField = AccessTools.Field(typeof(Humanoid), "m_rightItem");
                if (_getRightItem == null && _rightItemField == null) WeaponRegistry.Log("mace animations: could not find the right-hand item of the player");
            }
            if (_getRightItem != null) return _getRightItem.Invoke(h, null) as ItemDrop.ItemData;
            return _rightItemField != null ? _rightItemField.GetValue(h) as ItemDrop.ItemData : null;
        }

        private static bool LoadBundle()
        {
            // _clips is set only after all four named clips were found, so a non-null _clips means
            // every index 0..3 holds a clip. The heavy clip is optional.
            if (_clips != null) return true;
            // A failed load is never retried, and _loadFailed also makes Tick return at once.
            if (_loadFailed) return false;
            try
            {
                var data = ReadBundleBytes();
                if (data == null) { WeaponRegistry.Log("mace animations: '" + BundleName + "' not found next to the DLL or inside it"); _loadFailed = true; return false; }
                _bundle = AssetBundle.LoadFromMemory(data);
                // LoadFromMemory returns null instead of throwing when the data cannot be loaded.
                if ((UnityEngine.Object)_bundle == null) { WeaponRegistry.Log("mace animations: the bundle could not be loaded (built with another Unity version?)"); _loadFailed = true; return false; }
                var all = _bundle.LoadAllAssets<AnimationClip>();
                var ours = new AnimationClip[ClipNames.Length];
                for (int i = 0; i < ClipNames.Length; i++)
                {
                    ours[i] = all.FirstOrDefault(c => (UnityEngine.Object)c != null && c.name == ClipNames[i]);
                    if ((UnityEngine.Object)ours[i] == null)
                    {
                        WeaponRegistry.Log("mace animations: clip '" + ClipNames[i] + "' is missing from the bundle. It holds: " + string.Join(", ", all.Select(c => c.name).ToArray()));
                        _loadFailed = true;
                        return false;
                    }
                }
                _clips = ours;
                _heavy = all.FirstOrDefault(c => (UnityEngine.Object)c != null && c.name == HeavyClipName);
                if ((UnityEngine.Object)_heavy == null) WeaponRegistry.Verbose("mace animations: no '" + HeavyClipName + "' in the bundle, the heavy attack stays the game's");
                WeaponRegistry.Verbose("mace animations: loaded " + ours.Length + " clips from " + BundleName);
                return true;
            }
            catch (Exception ex)
            {
                WeaponRegistry.Log("mace animations: could not load the bundle: " + ex.Message);
                _loadFailed = true;
                return false;
            }
        }

        private static byte[] ReadBundleBytes()
        {
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            var beside = Path.Combine(Path.GetDirectoryName(asm.Location), BundleName);
            if (File.Exists(beside)) return File.ReadAllBytes(beside);
            // A file next to the DLL wins. An embedded resource name is usually prefixed with
            // namespace and folder, hence the match on the suffix after a dot.
            var name = asm.GetManifestResourceNames().FirstOrDefault(n => n.Equals(BundleName, StringComparison.OrdinalIgnoreCase) || n.EndsWith("." + BundleName, StringComparison.OrdinalIgnoreCase));
            if (name == null) return null;
            using (var s = asm.GetManifestResourceStream(name))
            using (var m = new MemoryStream())
            {
                s.CopyTo(m);
                return m.ToArray();
            }
        }
    }
}
