/*
 * Swaps a player's attack clips for the mace clips of a bundled asset file while a registered mace
 * is in the right hand, and swaps them back when it is not. Tick runs every frame and calls Update
 * for every player four times a second. The first time a player holds a mace, Setup builds an
 * AnimatorOverrideController with two override lists: the game's clips and the mace clips. Update
 * then applies whichever list matches the held item, but only between attacks. LoadBundle loads
 * the clips once, and SetEvents moves the game's damage and chain events onto them. Init must run
 * before Tick, because Tick reads the settings it binds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace DualWeapons
{
    /// <summary>
    /// Plays the mace swings and the mace heavy attack.
    ///
    /// The game's swing clips named in the settings, and its heavy (secondary) attack clip, are replaced by the
    /// clips of the bundle through an AnimatorOverrideController. The replacement is active while a player holds
    /// a registered mace weapon and is switched back between two attacks when the player holds something else.
    ///
    /// Only the right-hand weapon is considered.
    /// </summary>
    internal static class MaceAnimations
    {
        /// <summary>
        /// Name of the bundle, used both as the file name next to the DLL and as the suffix of the
        /// embedded resource name.
        /// </summary>
        private const string BundleName = "dualmace_anims";
        /// <summary>
        /// The order matters: Setup maps swings by index (0 to 3), so index 3 must stay the
        /// finisher, and LoadBundle fails unless all four clips are present.
        /// </summary>
        private static readonly string[] ClipNames =
        {
            "DualMace_Swing1_Left",
            "DualMace_Swing2_Right",
            "DualMace_Swing3_Left",
            "DualMace_Finisher_Both"
        };
        /// <summary>
        /// Optional; when the bundle lacks it, the heavy attack keeps the game's clip.
        /// </summary>
        private const string HeavyClipName = "DualMace_Heavy";
        /// <summary>
        /// The settings are bound by Init and stay null until then.
        /// </summary>
        private static ConfigEntry<string> _vanillaClips;
        private static ConfigEntry<string> _hitEvent;
        private static ConfigEntry<bool> _enabled;
        private static ConfigEntry<bool> _logClips;
        private static ConfigEntry<float> _chainDelay;
        private static ConfigEntry<string> _secondaryClip;

        /// <summary>
        /// _loadFailed is never cleared, so a bundle failure or any exception in Tick turns the
        /// whole feature off for the session.
        /// </summary>
        private static AssetBundle _bundle;
        private static AnimationClip[] _clips;
        private static AnimationClip _heavy;
        private static bool _loadFailed;
        /// <summary>
        /// Counts down by the frame time; when it runs out, players are checked and it restarts at
        /// 0.25 s.
        /// </summary>
        private static float _timer;
        /// <summary>
        /// Remembered by Update for the local player so that Observe can run every frame without
        /// searching for the animator.
        /// </summary>
        private static Animator _localAnimator;

        // Names of the event that deals the damage in the game's clips. The first one present is taken.
        private static readonly string[] HitEventPreference = { "Hit", "OnAttackTrigger", "Trigger", "Attack" };

        // prefab names of the mace weapons; grown with AddItem
        private static readonly HashSet<string> Items = new HashSet<string>();

        /// <summary>
        /// One entry per animator rather than per player; CleanUp removes the entries of animators
        /// that have been destroyed.
        /// </summary>
        private static readonly Dictionary<Animator, PlayerState> States = new Dictionary<Animator, PlayerState>();

        // The hit times of our clips, read once from their own events.
        private static readonly Dictionary<AnimationClip, float[]> HitTimes = new Dictionary<AnimationClip, float[]>();

        // Time of the Chain event of our clips, if they have one.
        private static readonly Dictionary<AnimationClip, float> ChainTimes = new Dictionary<AnimationClip, float>();

        // How many swings the current mace combo has (3 or 4).
        internal static int ComboLength
        {
            // Counts the non-blank names, raises the result to at least 3 and caps it at 4.
            // "A,B,,C" gives 3, "A" gives 3, and five names give 4.
            get
            {
                // The null check lets this run before Init, in which case it returns 3.
                string names = _vanillaClips?.Value;
                if (string.IsNullOrEmpty(names)) return 3;
                int count = names.Split(',').Count(x => x.Trim().Length > 0);
                if (count < 3) return 3;
                // More than four names count as four.
                return Math.Min(count, 4);
            }
        }

        /// <summary>
        /// Override is the controller this class installed on the animator. BasePairs holds the
        /// overrides as they were found, including those of an earlier override controller, and
        /// MacePairs is the same list with the mace clips in place. Applied tells which list is
        /// active. Replaced, FirstReplaced and PausedUntil track controller takeovers, and Seen
        /// holds the keys Observe has already logged.
        /// </summary>
        private class PlayerState
        {
            public AnimatorOverrideController Override;
            public List<KeyValuePair<AnimationClip, AnimationClip>> BasePairs;
            public List<KeyValuePair<AnimationClip, AnimationClip>> MacePairs;
            /// <summary>
            /// True while MacePairs is applied; Update compares it with the held item to decide
            /// whether to switch.
            /// </summary>
            public bool Applied;
            public bool Dumped;
            public int Replaced = 0;
            public float FirstReplaced = 0f;
            /// <summary>
            /// Time.time before which Setup is not attempted again after repeated takeovers.
            /// </summary>
            public float PausedUntil = 0f;
            public readonly HashSet<string> Seen = new HashSet<string>();
        }

        /// <summary>
        /// Binds all settings under "Animations"; it must be called once before Tick or ComboLength
        /// is used.
        /// </summary>
        internal static void Init(ConfigFile cfg)
        {
            _enabled = cfg.Bind("Animations", "UseCustomMaceAnimations", true,
                "Play the custom dual-mace swing animations for the mace weapons. Off = they use the dagger animations.");
            _vanillaClips = cfg.Bind("Animations", "VanillaClips",
                "DualAxes Attack 1,DualAxes Attack 2 2,DualAxes Attack 3 2",
                "The exact names of the game's swing clips to replace, separated by commas, in the order swing 1, swing 2, swing 3, finisher. With 3 names the mace combo is swing 1 (left), swing 2 (right) and the overhead finisher. The mace weapons are built on the dual axes, whose combo has 4 swings: DualAxes Attack 1, DualAxes Attack 2 2, DualAxes Attack 3 2 and DualAxes Attack 4. Empty = nothing is replaced.");
            // A stored value equal to either of these two exact lists is reset to the three-name
            // default. Any other value the user wrote is kept as it is.
            if (_vanillaClips.Value == "Knife Attack Combo (1),Knife Attack Combo (2),Knife Attack Combo (3)"
                || _vanillaClips.Value == "DualAxes Attack 1,DualAxes Attack 2 2,DualAxes Attack 3 2,DualAxes Attack 4")
            {
                _vanillaClips.Value = "DualAxes Attack 1,DualAxes Attack 2 2,DualAxes Attack 3 2";
            }
            _secondaryClip = cfg.Bind("Animations", "SecondaryClip", "DualAxes Attack Cleave",
                "The exact name of the game's heavy (secondary) attack clip that the mace heavy attack replaces. Empty = the heavy attack is not replaced.");
            _hitEvent = cfg.Bind("Animations", "HitEventName", "",
                "Name of the animation event that makes the swing deal damage. Empty = copy it from the game's own clip.");
            _chainDelay = cfg.Bind("Animations", "ChainDelay", 0.25f,
                "Seconds after the hit before the next swing of the combo can be chained. Higher = the character settles back towards the guard stance before the next swing starts, lower = a faster, more continuous combo.");
            _logClips = cfg.Bind("Animations", "LogClips", false,
                "Write the game's animation clip names, and the clips that play while attacking with a mace weapon, to the log.");
        }

        /// <summary>
        /// Names are matched exactly against the drop prefab's name, and adding a name twice has no
        /// effect.
        /// </summary>
        internal static void AddItem(string prefabName)
        {
            Items.Add(prefabName);
        }

        // Called every frame; the players are checked four times a second.
        internal static void Tick(float dt)
        {
            // Nothing is done when no mace is registered, after a failure, or when the setting is
            // off.
            if (Items.Count == 0 || _loadFailed) return;
            if (_enabled != null && !_enabled.Value) return;
            try
            {
                // Observe is not throttled, so it can catch short clips during an attack that a
                // four-times-a-second check would miss.
                if (_logClips.Value && _localAnimator != null && Player.m_localPlayer != null) Observe(Player.m_localPlayer, _localAnimator);

                // With 60 frames a second (dt about 0.0167), the players are checked roughly every
                // 15 frames.
                _timer -= dt;
                if (_timer > 0f) return;
                _timer = 0.25f;

                List<Player> players = Player.GetAllPlayers();
                if (players != null)
                {
                    foreach (Player player in players)
                    {
                        if (player == null) continue;
                        Update(player);
                    }
                }
                // Runs after the updates so that entries of destroyed animators do not pile up in
                // States.
                CleanUp();
            }
            catch (Exception ex)
            {
                // A failure turns the animations off for the rest of the session.
                WeaponRegistry.Log("mace animation update failed: " + ex);
                // Setting this also stops LoadBundle from retrying.
                _loadFailed = true;
            }
        }

        /// <summary>
        /// Creates the player's state, detects whether another component has taken over the
        /// controller, installs the override on the first mace hold, and switches between the two
        /// override lists.
        /// </summary>
        private static void Update(Player player)
        {
            // Looked up on every check, so a replaced animator gets a new state entry of its own.
            Animator animator = player.GetComponentInChildren<Animator>();
            if (animator == null || animator.runtimeAnimatorController == null) return;
            if (player == Player.m_localPlayer) _localAnimator = animator;

            ItemDrop.ItemData item = RightItem(player);
            // A mace is only recognised by its prefab name being registered with AddItem.
            bool mace = item != null && item.m_dropPrefab != null && Items.Contains(item.m_dropPrefab.name);

            PlayerState state;
            if (!States.TryGetValue(animator, out state))
            {
                state = new PlayerState();
                States[animator] = state;
            }

            // The diagnostic dump runs once per animator, on the first check that finds a mace in
            // hand.
            if (mace && !state.Dumped && _logClips.Value)
            {
                state.Dumped = true;
                Dump(animator, item);
            }

            // Something else replaced the controller: ours is set up again on top of it later.
            if (state.Override != null && animator.runtimeAnimatorController != state.Override)
            {
                state.Override = null;
                state.Applied = false;

                // After three takeovers within 30 seconds the custom mace swings pause for two minutes.
                if (state.Replaced == 0 || Time.time - state.FirstReplaced > 30f)
                {
                    state.Replaced = 0;
                    state.FirstReplaced = Time.time;
                }
                state.Replaced++;
                if (state.Replaced >= 3)
                {
                    state.PausedUntil = Time.time + 120f;
                    state.Replaced = 0;
                    WeaponRegistry.Log("mace animations: another mod keeps replacing the animation controller on " + player.GetPlayerName() + ", custom mace swings paused for 2 minutes");
                }
            }

            // Setup is attempted only when a mace is held, no pause is running and the player is
            // not attacking. A failed Setup is tried again on the next check.
            if (state.Override == null)
            {
                if (!mace) return; // never mess with other players' animations
                if (Time.time < state.PausedUntil) return;
                if (player.InAttack()) return; // wait for the next quiet moment
                if (!Setup(animator, state)) return;
            }

            // Nothing changes when the active list already matches the held item.
            if (mace == state.Applied) return;
            if (player.InAttack()) return; // change the swings between two attacks, not in the middle of one

            // Because Setup leaves Applied false, the first check after Setup with a mace in hand
            // lands here and applies MacePairs.
            state.Override.ApplyOverrides(mace ? state.MacePairs : state.BasePairs);
            state.Applied = mace;
        }

        /// <summary>
        /// Builds the override controller and both override lists for one animator and installs it.
        /// It returns false, and leaves the animator untouched, when no clip names are set, the
        /// bundle cannot be loaded or the names cannot all be found.
        /// </summary>
        private static bool Setup(Animator animator, PlayerState state)
        {
            string wanted = _vanillaClips.Value;
            // A value made only of commas and spaces, such as ", ,", counts as empty.
            if (string.IsNullOrEmpty(wanted) || string.IsNullOrEmpty(wanted.Replace(",", "").Trim())) return false;
            if (!LoadBundle()) return false;

            RuntimeAnimatorController original = animator.runtimeAnimatorController;
            AnimatorOverrideController previous = original as AnimatorOverrideController;
            // When the current controller is itself an override controller, the new one wraps that
            // controller's base, so override controllers never stack.
            AnimatorOverrideController overrider = new AnimatorOverrideController(previous != null ? previous.runtimeAnimatorController : original);
            overrider.name = "DualMace_Override";

            // keep the replacements of an older override controller instead of cutting them away
            List<KeyValuePair<AnimationClip, AnimationClip>> pairs = new List<KeyValuePair<AnimationClip, AnimationClip>>();
            // GetOverrides fills the list with every clip of the base controller, each paired with
            // its current replacement (null here, since the controller is new).
            overrider.GetOverrides(pairs);
            if (previous != null)
            {
                List<KeyValuePair<AnimationClip, AnimationClip>> inner = new List<KeyValuePair<AnimationClip, AnimationClip>>();
                previous.GetOverrides(inner);
                Dictionary<AnimationClip, AnimationClip> map = new Dictionary<AnimationClip, AnimationClip>();
                foreach (KeyValuePair<AnimationClip, AnimationClip> pair in inner)
                {
                    if (pair.Key != null && pair.Value != null) map[pair.Key] = pair.Value;
                }
                // Each base clip that the previous override controller had replaced takes that
                // replacement, so both lists start from what was already playing.
                for (int i = 0; i < pairs.Count; i++)
                {
                    AnimationClip replacement;
                    if (pairs[i].Key != null && map.TryGetValue(pairs[i].Key, out replacement)) pairs[i] = new KeyValuePair<AnimationClip, AnimationClip>(pairs[i].Key, replacement);
                }
            }

            // The game's clips are searched by name, once each. A null result means a name was not
            // found or fewer than three were found, and FindTargets has already logged it.
            List<AnimationClip> targets = FindTargets(pairs.Select(p => p.Key).Where(c => c != null).Distinct().ToList(), wanted);
            if (targets == null) return false;

            string hitName = _hitEvent.Value;
            Dictionary<AnimationClip, AnimationClip> ourByVanilla = new Dictionary<AnimationClip, AnimationClip>();
            // With fewer names than our clips, swing 3 is skipped and the third name gets the finisher.
            int[] indices = targets.Count >= _clips.Length ? new[] { 0, 1, 2, 3 } : new[] { 0, 1, 3 };
            // Targets beyond the fourth are ignored; with five names, only the first four are
            // mapped.
            int mapped = Math.Min(targets.Count, indices.Length);
            for (int i = 0; i < mapped; i++)
            {
                AnimationClip vanilla = targets[i];
                AnimationClip ours = _clips[indices[i]];
                // Rewrites the events of the bundle clip itself, and all players' controllers
                // share that clip.
                SetEvents(ours, vanilla, hitName);
                ourByVanilla[vanilla] = ours;
                // _setupLogged is set at the end of the first successful Setup, so the mapping is
                // logged only for the first player.
                if (!_setupLogged) WeaponRegistry.Log("mace animation: " + vanilla.name + " -> " + ours.name);
            }

            // the game's heavy (secondary) attack gets our heavy clip
            string heavyName = _secondaryClip.Value == null ? "" : _secondaryClip.Value.Trim();
            if (_heavy != null && heavyName.Length > 0)
            {
                // The heavy clip is looked up among the base controller's clips by exact name,
                // after trimming the setting.
                AnimationClip heavy = pairs.Select(p => p.Key).FirstOrDefault(c => c != null && c.name == heavyName);
                if (heavy != null)
                {
                    SetEvents(_heavy, heavy, hitName);
                    ourByVanilla[heavy] = _heavy;
                    if (!_setupLogged) WeaponRegistry.Log("mace animation: " + heavy.name + " -> " + _heavy.name + " (heavy attack)");
                }
                else if (!_setupLogged)
                {
                    WeaponRegistry.Log("mace animations: [Animations] SecondaryClip '" + heavyName + "' was not found");
                }
            }

            // Both lists are copies of pairs; only MacePairs has the game's clips replaced by
            // ours.
            state.BasePairs = new List<KeyValuePair<AnimationClip, AnimationClip>>(pairs);
            state.MacePairs = new List<KeyValuePair<AnimationClip, AnimationClip>>(pairs);
            for (int i = 0; i < state.MacePairs.Count; i++)
            {
                if (state.MacePairs[i].Key != null)
                {
                    AnimationClip ours;
                    if (ourByVanilla.TryGetValue(state.MacePairs[i].Key, out ours)) state.MacePairs[i] = new KeyValuePair<AnimationClip, AnimationClip>(state.MacePairs[i].Key, ours);
                }
            }

            // The game's clips are applied first and Applied is set false, so the new controller
            // does not change what plays until Update applies MacePairs.
            overrider.ApplyOverrides(state.BasePairs);
            _setupLogged = true;
            state.Override = overrider;
            state.Applied = false;
            animator.runtimeAnimatorController = overrider;
            return true;
        }

        /// <summary>
        /// Unity objects that have been destroyed compare equal to null, so their entries are
        /// gathered first and removed after the loop; a dictionary cannot be changed while it is
        /// being enumerated.
        /// </summary>
        private static void CleanUp()
        {
            List<Animator> dead = null;
            foreach (Animator animator in States.Keys)
            {
                if (animator == null)
                {
                    if (dead == null) dead = new List<Animator>();
                    dead.Add(animator);
                }
            }
            if (dead != null)
            {
                foreach (Animator animator in dead) States.Remove(animator);
            }
        }

        /// <summary>
        /// Returns the clips in the order of the names, taking the first clip of each name. It
        /// returns null when any name is not found or fewer than three are found, and logs the
        /// problem only once per session.
        /// </summary>
        private static List<AnimationClip> FindTargets(List<AnimationClip> all, string names)
        {
            List<AnimationClip> result = new List<AnimationClip>();
            List<string> missing = new List<string>();
            foreach (string raw in names.Split(','))
            {
                string name = raw.Trim();
                if (name.Length == 0) continue;
                AnimationClip clip = all.FirstOrDefault(x => x.name == name);
                if (clip != null) result.Add(clip);
                else missing.Add(name);
            }
            if (missing.Count > 0 || result.Count < 3)
            {
                if (!_mappingProblemLogged)
                {
                    _mappingProblemLogged = true;
                    WeaponRegistry.Log("mace animations: [Animations] VanillaClips needs 3 or 4 exact clip names. Not found: " + (missing.Count > 0 ? string.Join(", ", missing.ToArray()) : "(too few names)"));
                }
                return null;
            }
            return result;
        }

        /// <summary>
        /// The first call for a clip reads and caches its own hit and Chain times. This must happen
        /// before the events are overwritten, because afterwards the clip only holds the copied
        /// events.
        /// </summary>
        private static void SetEvents(AnimationClip ours, AnimationClip vanilla, string configuredHitName)
        {
            // The hit times of our clip are read once from its own Hit events; without any, its first event or
            // its middle is taken.
            float[] hits;
            if (!HitTimes.TryGetValue(ours, out hits))
            {
                AnimationEvent[] existing = ours.events ?? new AnimationEvent[0];
                hits = existing.Where(x => x.functionName == "Hit").Select(x => x.time).OrderBy(x => x).ToArray();
                // A clip with no Hit event uses its first event's time, or else half its length
                // (0.6 for a 1.2-second clip).
                if (hits.Length == 0) hits = new[] { existing.Length > 0 ? existing[0].time : ours.length * 0.5f };
                HitTimes[ours] = hits;
                AnimationEvent chain = existing.FirstOrDefault(x => x.functionName == "Chain");
                if (chain != null) ChainTimes[ours] = chain.time;
            }
            float first = hits[0];
            float last = hits[hits.Length - 1];

            AnimationEvent[] source = vanilla.events ?? new AnimationEvent[0];
            string hitName = null;
            float sourceAnchor = 0f;
            // The first name in HitEventPreference found in the game's clip becomes the hit event;
            // its first occurrence is the anchor for the earlier events.
            foreach (string preferred in HitEventPreference)
            {
                AnimationEvent found = source.FirstOrDefault(x => x.functionName == preferred);
                if (found != null) { hitName = preferred; sourceAnchor = found.time; break; }
            }

            List<AnimationEvent> events = new List<AnimationEvent>();
            // With no recognised hit event in the game's clip, our clip gets only its hit events,
            // named by the setting or "Hit", and no other events.
            if (hitName == null)
            {
                // No known hit event in the source: our own hit times get the hit event.
                foreach (float time in hits)
                    events.Add(new AnimationEvent { functionName = string.IsNullOrEmpty(configuredHitName) ? "Hit" : configuredHitName, time = time });
            }
            else
            {
                // Events up to the source's first hit keep their distance to our first hit, later ones their
                // distance to our last hit. The source's hits take our hit times, the Chain event our own chain
                // time or the configured delay after our last hit.
                float maxTime = ours.length - 0.01f;
                int next = 0;
                AnimationEvent firstHit = source.First(x => x.functionName == hitName);
                float lastSource = source.Where(x => x.functionName == hitName).Max(x => x.time);
                foreach (AnimationEvent x in source)
                {
                    // Events with no function name and Speed events are not copied.
                    if (string.IsNullOrEmpty(x.functionName) || x.functionName == "Speed") continue;
                    // For example, with the source hit at 0.5 s and our hits at 0.4 s and 0.7 s, a
                    // source event at 0.2 s moves to 0.4 + (0.2 - 0.5) = 0.1 s, and one at 0.9 s
                    // moves to 0.7 + 0.4 = 1.1 s before clamping.
                    float time = x.time <= sourceAnchor ? first + (x.time - sourceAnchor) : last + (x.time - lastSource);
                    if (x.functionName == hitName)
                    {
                        // The n-th source hit takes our n-th hit time; source hits beyond our
                        // count are dropped.
                        if (next >= hits.Length) { next++; continue; } // one or many source hits become the configured hits
                        time = hits[next]; next++;
                    }
                    // Without a Chain time of our own, the chain follows our last hit by the
                    // configured delay (at least 0.02 s) and ends no later than 0.06 s before the
                    // clip ends. With last hit 0.7, delay 0.25 and length 1.2, the result is
                    // min(0.95, 1.14) = 0.95.
                    if (x.functionName == "Chain") time = ChainTimes.TryGetValue(ours, out float chain) ? chain : Mathf.Min(last + Mathf.Max(0.02f, _chainDelay.Value), ours.length - 0.06f);
                    // Keeps every event inside the clip: with length 1.2, the times stay between
                    // 0.01 and 1.19.
                    time = Mathf.Clamp(time, 0.01f, maxTime);
                    events.Add(new AnimationEvent
                    {
                        functionName = (x.functionName == hitName && !string.IsNullOrEmpty(configuredHitName)) ? configuredHitName : x.functionName,
                        time = time,
                        floatParameter = x.floatParameter,
                        intParameter = x.intParameter,
                        stringParameter = x.stringParameter
                    });
                }
                // When our clip has more hits than the source, the extra hits are added with the
                // parameters of the source's first hit event.
                while (next < hits.Length) { events.Add(new AnimationEvent { functionName = !string.IsNullOrEmpty(configuredHitName) ? configuredHitName : hitName, time = Mathf.Clamp(hits[next], 0.01f, maxTime), floatParameter = firstHit.floatParameter, intParameter = firstHit.intParameter, stringParameter = firstHit.stringParameter }); next++; }
                // Sorted by time because the shifted events can end up out of order.
                events.Sort((x, y) => x.time.CompareTo(y.time));
            }
            ours.events = events.ToArray();
            if (!_setupLogged) WeaponRegistry.Log(ours.name + " events: " + string.Join(", ", events.Select(e => e.functionName + "@" + e.time.ToString("0.00")).ToArray()));
        }

        /// <summary>
        /// Logs the animator's clips, its avatar and rig, two of our clips and the attack settings
        /// of the held weapon.
        /// </summary>
        private static void Dump(Animator animator, ItemDrop.ItemData item)
        {
            // An override controller lists the clips of the controller below it.
            RuntimeAnimatorController runtimeController = animator.runtimeAnimatorController;
            // For an override controller, the clips of the base controller are listed.
            AnimationClip[] clips = (runtimeController as AnimatorOverrideController)?.runtimeAnimatorController.animationClips ?? runtimeController.animationClips;
            WeaponRegistry.Log("clips of the player animator (" + clips.Length + "): " + string.Join(" | ", clips.Select(x => x.name).Distinct().OrderBy(s => s).ToArray()));

            Transform root = animator.transform;
            Transform armature = root.Find("Armature");
            Transform hips = armature != null ? armature.Find("Hips") : null;
            WeaponRegistry.Log("animator: object '" + animator.gameObject.name + "', isHuman " + animator.isHuman + ", avatar '" + (animator.avatar != null ? animator.avatar.name : "none") + "' (valid " + (animator.avatar != null && animator.avatar.isValid) + ", human " + (animator.avatar != null && animator.avatar.isHuman) + "), applyRootMotion " + animator.applyRootMotion + ", layers " + animator.layerCount);
            WeaponRegistry.Log("rig: root scale " + root.localScale + ", Armature " + (armature != null ? "pos " + armature.localPosition + " rot " + armature.localEulerAngles + " scale " + armature.localScale : "not found under the animator object") + ", Hips " + (hips != null ? "pos " + hips.localPosition + " rot " + hips.localEulerAngles + " scale " + hips.localScale : "not found"));

            // Loads the bundle if needed so the clip details can be logged; a failure here also
            // sets _loadFailed.
            LoadBundle();
            foreach (string wanted in new[] { ClipNames[0], ClipNames[3] })
            {
                AnimationClip clip = _clips != null ? _clips.FirstOrDefault(x => x.name == wanted) : null;
                if (clip != null) WeaponRegistry.Log("our clip " + wanted + ": length " + clip.length.ToString("0.000") + ", legacy " + clip.legacy + ", humanMotion " + clip.isHumanMotion + ", looping " + clip.isLooping);
            }

            // Which animation name and chain levels the game uses for this weapon.
            if (item != null && item.m_shared != null)
            {
                // m_attackAnimation and m_attackChainLevels are logged so that VanillaClips and
                // the combo length can be matched to the weapon.
                Attack attack = item.m_shared.m_attack;
                Attack secondary = item.m_shared.m_secondaryAttack;
                if (attack != null) WeaponRegistry.Log("attack of " + item.m_dropPrefab.name + ": animation '" + attack.m_attackAnimation + "', chain levels " + attack.m_attackChainLevels);
                if (secondary != null) WeaponRegistry.Log("secondary attack of " + item.m_dropPrefab.name + ": animation '" + secondary.m_attackAnimation + "', chain levels " + secondary.m_attackChainLevels);
            }
        }

        // Logs once each clip of every layer that plays with a weight of at least 0.5 while the player attacks
        // with a mace weapon.
        private static void Observe(Player player, Animator animator)
        {
            // Runs only while the local player attacks with a mace and after Update has created
            // the animator's state.
            if (animator == null || !player.InAttack()) return;
            ItemDrop.ItemData item = RightItem(player);
            if (item == null || item.m_dropPrefab == null || !Items.Contains(item.m_dropPrefab.name)) return;

            PlayerState state;
            if (!States.TryGetValue(animator, out state)) return;
            for (int layer = 0; layer < animator.layerCount; layer++)
            {
                foreach (AnimatorClipInfo info in animator.GetCurrentAnimatorClipInfo(layer))
                {
                    if (info.clip == null || info.weight < 0.5f) continue;
                    // The key combines layer and clip name, so the same clip on two layers is
                    // logged twice. Seen is never cleared, so each clip is logged once per
                    // animator.
                    string key = layer + ":" + info.clip.name;
                    if (state.Seen.Add(key)) WeaponRegistry.Log("playing while attacking: layer " + layer + " clip '" + info.clip.name + "'");
                }
            }
        }

        private static bool _mappingProblemLogged;
        private static bool _setupLogged;
        private static MethodInfo _getRightItem;
        private static FieldInfo _rightItemField;
        private static bool _rightItemLookedUp;

        /// <summary>
        /// The reflection lookup happens once: the GetRightItem method is used if it exists,
        /// otherwise the m_rightItem field. When neither is found, every call returns null and no
        /// mace is ever recognised.
        /// </summary>
        internal static ItemDrop.ItemData RightItem(Humanoid h)
        {
            if (!_rightItemLookedUp)
            {
                _rightItemLookedUp = true;
                _getRightItem = AccessTools.Method(typeof(Humanoid), "GetRightItem");
                if (_getRightItem == null) _rightItemField = AccessTools.Field(typeof(Humanoid), "m_rightItem");
                if (_getRightItem == null && _rightItemField == null)
                    WeaponRegistry.Log("mace animations: could not find the right-hand item of the player");
            }
            if (_getRightItem != null) return _getRightItem.Invoke(h, null) as ItemDrop.ItemData;
            if (_rightItemField != null) return _rightItemField.GetValue(h) as ItemDrop.ItemData;
            return null;
        }

        private static bool LoadBundle()
        {
            // The loaded clips are cached, and any failure is final for the session.
            if (_clips != null) return true;
            if (_loadFailed) return false;
            try
            {
                byte[] data = ReadBundleBytes();
                if (data == null)
                {
                    WeaponRegistry.Log("mace animations: '" + BundleName + "' not found next to the DLL or inside it");
                    _loadFailed = true;
                    return false;
                }
                // The whole file is read into memory so the same call serves both the file and the
                // embedded resource.
                _bundle = AssetBundle.LoadFromMemory(data);
                if (_bundle == null)
                {
                    WeaponRegistry.Log("mace animations: the bundle could not be loaded (built with another Unity version?)");
                    _loadFailed = true;
                    return false;
                }
                AnimationClip[] all = _bundle.LoadAllAssets<AnimationClip>();
                AnimationClip[] clips = new AnimationClip[ClipNames.Length];
                // Each of the four swing clips is required, and the first one absent fails the
                // whole load.
                for (int i = 0; i < ClipNames.Length; i++)
                {
                    string name = ClipNames[i];
                    clips[i] = all.FirstOrDefault(c => c != null && c.name == name);
                    if (clips[i] == null)
                    {
                        WeaponRegistry.Log("mace animations: clip '" + name + "' is missing from the bundle. It holds: " + string.Join(", ", all.Select(c => c.name).ToArray()));
                        _loadFailed = true;
                        return false;
                    }
                }
                _clips = clips;
                // The heavy clip is optional; a null here only means the heavy attack is not
                // replaced.
                _heavy = all.FirstOrDefault(c => c != null && c.name == HeavyClipName);
                if (_heavy == null) WeaponRegistry.Verbose("mace animations: no '" + HeavyClipName + "' in the bundle, the heavy attack stays the game's");
                WeaponRegistry.Verbose("mace animations: loaded " + clips.Length + " clips from " + BundleName);
                return true;
            }
            catch (Exception ex)
            {
                WeaponRegistry.Log("mace animations: could not load the bundle: " + ex.Message);
                _loadFailed = true;
                return false;
            }
        }

        // The bundle is read from the file next to the DLL, or else from an embedded resource.
        private static byte[] ReadBundleBytes()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The file is looked for in the directory of the executing assembly under the exact
            // bundle name.
            string path = Path.Combine(Path.GetDirectoryName(assembly.Location), BundleName);
            if (File.Exists(path)) return File.ReadAllBytes(path);

            foreach (string resource in assembly.GetManifestResourceNames())
            {
                // A resource matches when its name equals the bundle name or ends with "." plus
                // that name, ignoring case; the first match is used.
                if (resource.Equals(BundleName, StringComparison.OrdinalIgnoreCase) || resource.EndsWith("." + BundleName, StringComparison.OrdinalIgnoreCase))
                {
                    using (Stream stream = assembly.GetManifestResourceStream(resource))
                    using (MemoryStream memory = new MemoryStream())
                    {
                        stream.CopyTo(memory);
                        return memory.ToArray();
                    }
                }
            }
            // Null means neither source exists, and LoadBundle then turns the feature off.
            return null;
        }
    }
}
