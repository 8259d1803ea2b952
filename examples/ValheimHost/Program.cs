// Starts the plug-in as BepInEx and the game would, then prints what it registered.
// Usage: dotnet run --project examples/ValheimHost [-- --hold PREFAB] [--seconds N]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace ValheimHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Invariant culture makes every float printed or parsed below use a dot as the decimal
            // separator on any machine. The default covers threads started later, and the next
            // line covers the current thread.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // A value of 0 skips the timed run at the end, and only a positive --seconds turns it
            // on.
            float seconds = 0f;
            string hold = "SwampDualMaces";
            // The bound i + 1 < args.Length means each flag is read only when a value follows it,
            // so a trailing "--seconds" with nothing after it is ignored. A repeated flag keeps
            // its last value, and a non-numeric seconds value makes float.Parse throw.
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--seconds") seconds = float.Parse(args[i + 1], CultureInfo.InvariantCulture);
                if (args[i] == "--hold") hold = args[i + 1];
            }

            // The relative root "BepInEx" is turned into a full path against the current directory
            // by World.LoadPlugins.
            Start("BepInEx");

            Console.WriteLine();
            Console.WriteLine("Config file: " + System.IO.Path.Combine(BepInEx.Paths.ConfigPath, DualWeapons.Plugin.Guid + ".cfg"));
            // Only items that plug-ins added to the database are printed; the host's own base
            // weapons and materials are left out.
            foreach (GameObject item in World.Registered()) PrintWeapon(item);

            // A missing prefab ends the run here, so neither the play-through nor the timed run
            // happens.
            if (ObjectDB.instance.GetItemPrefab(hold) == null) { Console.WriteLine("no item " + hold); return; }
            Play(hold);

            if (seconds > 0f)
            {
                Console.WriteLine();
                Console.WriteLine("Running the game for " + seconds + " s at 30 frames a second; edit the config file now.");
                // Frames at the game's pace, so the plug-in's file watcher sees edits made meanwhile.
                for (int frame = 0; frame < seconds * 30f; frame++)
                {
                    // For example, --seconds 2 runs 60 frames, each advancing the game by 1/30 s.
                    Engine.Frame(1f / 30f);
                    // The 33 ms sleep only approximates a frame's wall time, so a run takes
                    // somewhat longer than the seconds asked for.
                    System.Threading.Thread.Sleep(33);
                }
                Console.WriteLine();
                Console.WriteLine("Models at the end of the run:");
                // Reprinting the models after the run shows any change the plug-in made to them
                // from config edits during it.
                foreach (GameObject item in World.Registered()) PrintModel(item);
            }
        }

        /// <summary>BepInEx loads the plug-ins from the root given, then the game starts and runs its first frame.</summary>
        public static void Start(string bepInExRoot)
        {
            // Plug-ins are attached before the game's items exist, so their Awake runs first, and
            // StartGame then starts the database they hook into.
            World.LoadPlugins(bepInExRoot);
            World.StartGame();
            // One frame lets the components added during start-up run their first Update.
            Engine.Frame(1f / 30f);
        }

        /// <summary>
        /// Each frame advances a fixed 1/30 s, so n = 30 is one second of game time; n of 0 or less
        /// runs nothing.
        /// </summary>
        public static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(1f / 30f); }

        /// <summary>The local player spawns.</summary>
        public static Player Spawn(string name = "Player")
        {
            // Setting the static local player before returning means any code that reads
            // Player.m_localPlayer sees this player; a second Spawn replaces it.
            Player.m_localPlayer = PlayerRig.Spawn(name);
            return Player.m_localPlayer;
        }

        /// <summary>The player takes the item in hand; long enough for the plug-in's four-times-a-second check to switch the swings.</summary>
        public static ItemDrop.ItemData Hold(Player player, string prefab)
        {
            ItemDrop.ItemData item = PlayerRig.Hold(player, prefab);
            // Twenty frames are about 0.67 s of game time, which covers at least two of the 0.25 s
            // check intervals.
            Frames(20);
            return item;
        }

        /// <summary>
        /// The player presses an attack and waits until it is over before the next press (at most
        /// 20 s, so a stuck attack cannot hang the run); the hit it dealt is in m_lastHit.
        /// </summary>
        public static Attack Swing(Player player, bool secondary)
        {
            // Clearing the last hit first makes a swing that hits nothing report null instead of
            // an earlier swing's hit.
            player.m_lastHit = null;
            player.StartAttack(secondary);
            // The attack is read right after the press, before any frame runs, and is returned
            // even after it has finished playing.
            Attack attack = player.GetCurrentAttack();
            // 600 frames at 30 per second is the 20 s cap; if the player is not in an attack after
            // the press, no frame runs.
            for (int frame = 0; frame < 600 && player.InAttack(); frame++) Engine.Frame(1f / 30f);
            return attack;
        }

        /// <summary>The game's clips that the animator's override controller replaces, with their replacements.</summary>
        public static List<KeyValuePair<AnimationClip, AnimationClip>> Overrides(Animator anim)
        {
            var pairs = new List<KeyValuePair<AnimationClip, AnimationClip>>();
            (anim.runtimeAnimatorController as AnimatorOverrideController)?.GetOverrides(pairs);
            // Pairs with no replacement, or whose replacement is the original clip, are dropped,
            // so only real swaps remain.
            return pairs.Where(p => p.Value != null && p.Value != p.Key).ToList();
        }

        public static string Events(AnimationClip clip) => string.Join(", ", clip.events.Select(e => e.functionName + "@" + e.time.ToString("0.00")));

        // The player spawns, holds the item, attacks, crouches and stands up again.
        static void Play(string hold)
        {
            Player player = Spawn();
            Console.WriteLine();
            // Only components on the player's root object are listed, and only those whose type
            // comes from the plug-in's assembly, which shows what the plug-in attached at spawn.
            Console.WriteLine("Player spawned with " + string.Join(", ", player.transform.GetComponents<Component>()
                .Where(c => c.GetType().Assembly == typeof(DualWeapons.Plugin).Assembly).Select(c => c.GetType().Name)));
            ItemDrop.ItemData item = Hold(player, hold);
            Console.WriteLine("holding " + hold + " (" + item.m_shared.m_name + ", " + item.m_shared.m_itemType + ")");
            // These hold the values from the last late update of Hold's frames: BeforeGrips runs
            // after the pose driver but before the grips, and AfterGrips runs after them.
            var before = player.GetComponent<BeforeGrips>();
            var after = player.GetComponent<AfterGrips>();
            Console.WriteLine("thumb tip to its target: right " + before.RightThumb.ToString("0.0000") + " m -> " + after.RightThumb.ToString("0.0000") +
                " m, left " + before.LeftThumb.ToString("0.0000") + " m -> " + after.LeftThumb.ToString("0.0000") + " m");

            // Three primary presses walk the first three steps of the chain, and a fourth press
            // plays the heavy attack, each waiting until the previous one ends.
            foreach (bool secondary in new[] { false, false, false, true })
            {
                Attack attack = Swing(player, secondary);
                string clip = attack.PlayingClip != null ? attack.PlayingClip.name : "none";
                // With no hit, a default damage value is used, and the output prints "nothing"
                // instead.
                HitData.DamageTypes d = player.m_lastHit != null ? player.m_lastHit.m_damage : default(HitData.DamageTypes);
                Console.WriteLine((secondary ? "heavy attack" : "attack") + " '" + attack.m_attackAnimation + "' plays clip '" + clip + "', dealt " +
                    (player.m_lastHit != null ? Damage(d, default(HitData.DamageTypes)).Replace(" (+0/level)", "") : "nothing"));
            }

            // The overrides are read after the swings, so they show what the animator holds once
            // the held item's attacks have played.
            foreach (var pair in Overrides(player.GetComponentInChildren<Animator>()))
                Console.WriteLine("  " + pair.Key.name + " -> " + pair.Value.name + ": " + Events(pair.Value));
            string captures = System.IO.Path.Combine(BepInEx.Paths.BepInExRootPath, "DualWeapons_capture");
            // Capture files are listed in path order with their line counts; if the folder is
            // absent, nothing is printed.
            if (System.IO.Directory.Exists(captures))
                foreach (string file in System.IO.Directory.GetFiles(captures).OrderBy(f => f))
                    Console.WriteLine("capture file " + file + " (" + System.IO.File.ReadAllLines(file).Length + " lines)");

            // Five frames let AfterGrips record the standing pose before the crouch starts.
            Frames(5);
            float standing = after.LeftFingers;
            player.SetCrouch(true);
            Frames(20);
            // The figure in brackets is the angle between the pose driver's open and closed joint
            // rotations, 50 degrees, which is how far the crouch animation moves each left finger
            // joint.
            Console.WriteLine("left fingers from the standing grip: standing " + standing.ToString("0.0") + " deg, crouching " + after.LeftFingers.ToString("0.0") + " deg (the crouch animation opens them " + Quaternion.Angle(PoseDriver.Open, PoseDriver.Closed).ToString("0") + " deg)");
            player.SetCrouch(false);
            // After standing up, the value printed next should be back near the standing figure if
            // the grip returns.
            Frames(10);
            Console.WriteLine("left fingers after standing up: " + after.LeftFingers.ToString("0.0") + " deg");

            Attack heavy = item.m_shared.m_secondaryAttack;
            if (heavy != null)
                Console.WriteLine("secondary attack: " + heavy.m_attackType + ", range " + heavy.m_attackRange + ", ray width " + heavy.m_attackRayWidth +
                    ", trigger effects " + Names(heavy.m_triggerEffect) + ", terrain effects " + Names(heavy.m_hitTerrainEffect) +
                    ", spawn " + (heavy.m_spawnOnTrigger != null ? heavy.m_spawnOnTrigger.name : "none"));
            // Every particle system named DualWeapons_PoisonDrip and every light anywhere under
            // each hand is counted, and drip positions are local to their parent, printed to four
            // decimals.
            foreach (string side in new[] { "RightHand", "LeftHand" })
            {
                Transform hand = PlayerRig.Find(player, side);
                var drips = hand.GetComponentsInChildren<ParticleSystem>().Where(p => p.name == "DualWeapons_PoisonDrip").ToArray();
                var lights = hand.GetComponentsInChildren<Light>();
                Console.WriteLine(side + ": " + drips.Length + " drip emitters" + (drips.Length > 0 ? " at " + string.Join(" ", drips.Select(p => { Vector3 v = p.transform.localPosition; return "(" + v.x.ToString("0.0000") + ", " + v.y.ToString("0.0000") + ", " + v.z.ToString("0.0000") + ")"; })) : "") +
                    ", " + lights.Length + " lights");
            }
        }

        /// <summary>
        /// A null list or one with no prefabs gives "none"; otherwise prefab names are joined by
        /// spaces, for example "vfx_sledge_hit sfx_sledge_hit".
        /// </summary>
        static string Names(EffectList l) => l == null || l.m_effectPrefabs.Length == 0 ? "none" : string.Join(" ", l.m_effectPrefabs.Select(e => e.m_prefab.name));

        /// <summary>
        /// d holds base damage and l holds the per-level damage; the output always lists the types
        /// in this fixed order.
        /// </summary>
        static string Damage(HitData.DamageTypes d, HitData.DamageTypes l)
        {
            var parts = new[]
            {
                ("blunt", d.m_blunt, l.m_blunt), ("slash", d.m_slash, l.m_slash), ("pierce", d.m_pierce, l.m_pierce), ("chop", d.m_chop, l.m_chop),
                ("pickaxe", d.m_pickaxe, l.m_pickaxe), ("fire", d.m_fire, l.m_fire), ("frost", d.m_frost, l.m_frost),
                ("lightning", d.m_lightning, l.m_lightning), ("poison", d.m_poison, l.m_poison), ("spirit", d.m_spirit, l.m_spirit)
            };
            // A type shows only when its base or per-level value is non-zero, and all zeros give
            // an empty string. For AxeIron (slash 40, chop 40, a tenth of each per level) this
            // gives "slash 40 (+4/level), chop 40 (+4/level)".
            return string.Join(", ", parts.Where(p => p.Item2 != 0f || p.Item3 != 0f).Select(p => p.Item1 + " " + p.Item2 + " (+" + p.Item3 + "/level)"));
        }

        static void PrintWeapon(GameObject item)
        {
            var s = item.GetComponent<ItemDrop>().m_itemData.m_shared;
            Console.WriteLine();
            Console.WriteLine(s.m_name + " [" + item.name + "]  skill " + s.m_skillType + ", tool tier " + s.m_toolTier);
            Console.WriteLine("  damage: " + Damage(s.m_damages, s.m_damagesPerLevel));
            Console.WriteLine("  backstab x" + s.m_backstabBonus + ", durability " + s.m_maxDurability + " (+" + s.m_durabilityPerLevel + "/level), knockback " + s.m_attackForce);
            Console.WriteLine("  block armor " + s.m_blockPower + " (+" + s.m_blockPowerPerLevel + "/level), block force " + s.m_deflectionForce +
                " (+" + s.m_deflectionForcePerLevel + "/level), parry bonus x" + s.m_timedBlockBonus);
            if (s.m_attack != null)
                Console.WriteLine("  attack: stamina " + s.m_attack.m_attackStamina + ", stagger x" + s.m_attack.m_staggerMultiplier.ToString("0.###") + ", chain " + s.m_attack.m_attackChainLevels);
            if (s.m_secondaryAttack != null)
                Console.WriteLine("  heavy attack: stamina " + s.m_secondaryAttack.m_attackStamina + ", stagger x" + s.m_secondaryAttack.m_staggerMultiplier.ToString("0.###") +
                    ", damage x" + s.m_secondaryAttack.m_damageMultiplier + ", knockback x" + s.m_secondaryAttack.m_forceMultiplier);
            // The first recipe whose item prefab has the same name as this item is used.
            Recipe r = World.Db.m_recipes.FirstOrDefault(x => x.m_item != null && x.m_item.name == item.name);
            if (r == null) { Console.WriteLine("  no recipe"); return; }
            Console.WriteLine("  recipe: " + (r.m_craftingStation != null ? r.m_craftingStation.name : "no station") + " level " + r.m_minStationLevel + ": " +
                string.Join(", ", r.m_resources.Select(q => q.m_resItem.name + " " + q.m_amount + " (+" + q.m_amountPerLevel + "/level)" + (q.m_upgraderResource ? " idol" : ""))));
            // The game's recipe gives the station level for each quality from 1 to 4, printed
            // space-separated.
            Console.WriteLine("  station level for quality 1-4: " + string.Join(" ", Enumerable.Range(1, 4).Select(q => r.GetRequiredStationLevel(q))));
            PrintModel(item);
        }

        static void PrintModel(GameObject item)
        {
            var s = item.GetComponent<ItemDrop>().m_itemData.m_shared;
            Console.WriteLine("  " + item.name + " icon: " + (s.m_icons.Length > 0 ? s.m_icons[0].name : "none"));
            // Meshes under the child "attach" are listed, inactive ones included; an item with no
            // such child makes Find return null.
            foreach (MeshFilter mf in item.transform.Find("attach").GetComponentsInChildren<MeshFilter>(true))
                Console.WriteLine("  dropped/holstered mesh " + mf.sharedMesh.name + ": " + mf.sharedMesh.vertexCount + " vertices, bounds " + mf.sharedMesh.bounds);
            // The first skinned renderer found, inactive ones included, is taken as the in-hand
            // model.
            SkinnedMeshRenderer smr = item.GetComponentInChildren<SkinnedMeshRenderer>(true);
            Mesh hand = smr.sharedMesh;
            var weights = hand.boneWeights;
            // A vertex counts once when its first bone name ends in "Hand" with positive weight,
            // or its second bone does; && binds tighter than ||, so the two tests stay separate.
            // "LeftHand" and "RightHand" match, but "RightForeArm" does not.
            int onHand = weights.Count(w => smr.bones[w.boneIndex0].name.EndsWith("Hand") && w.weight0 > 0f || w.weight1 > 0f && smr.bones[w.boneIndex1].name.EndsWith("Hand"));
            int onArm = weights.Count(w => smr.bones[w.boneIndex0].name.EndsWith("ForeArm") && w.weight0 > 0f || w.weight1 > 0f && smr.bones[w.boneIndex1].name.EndsWith("ForeArm"));
            Console.WriteLine("  in-hand mesh " + hand.name + ": " + hand.vertexCount + " vertices, " + onHand + " weighted on a hand bone, " + onArm + " on a forearm bone");
            Material m = smr.sharedMaterial;
            // The emission map is read only when the shader has that property, and a glow line
            // then shows the map's name with _EmissionColor.
            Texture glow = m.HasProperty("_EmissionMap") ? m.GetTexture("_EmissionMap") : null;
            Console.WriteLine("  material " + m.name + ": texture " + (m.mainTexture != null ? m.mainTexture.name : "none") +
                ", glow " + (glow != null ? glow.name + " " + m.GetColor("_EmissionColor") : "none"));
        }
    }
}
