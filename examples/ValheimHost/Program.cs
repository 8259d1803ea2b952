// Starts the plug-in as BepInEx and the game would, then prints what it registered.
// Usage: dotnet run --project examples/ValheimHost [-- --seconds N]
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace ValheimHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            float seconds = 0f;
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--seconds") seconds = float.Parse(args[i + 1], CultureInfo.InvariantCulture);

            World.LoadPlugins("BepInEx");
            World.StartGame();
            Engine.Frame(1f / 30f);

            Console.WriteLine();
            Console.WriteLine("Config file: " + System.IO.Path.Combine(BepInEx.Paths.ConfigPath, DualWeapons.Plugin.Guid + ".cfg"));
            foreach (GameObject item in World.Registered()) PrintWeapon(item);

            if (seconds > 0f)
            {
                Console.WriteLine();
                Console.WriteLine("Running the game for " + seconds + " s at 30 frames a second; edit the config file now.");
                // Frames at the game's pace, so the plug-in's file watcher sees edits made meanwhile.
                for (int frame = 0; frame < seconds * 30f; frame++)
                {
                    Engine.Frame(1f / 30f);
                    System.Threading.Thread.Sleep(33);
                }
                Console.WriteLine();
                Console.WriteLine("Models at the end of the run:");
                foreach (GameObject item in World.Registered()) PrintModel(item);
            }
        }

        static string Damage(HitData.DamageTypes d, HitData.DamageTypes l)
        {
            var parts = new[]
            {
                ("blunt", d.m_blunt, l.m_blunt), ("slash", d.m_slash, l.m_slash), ("pierce", d.m_pierce, l.m_pierce), ("chop", d.m_chop, l.m_chop),
                ("pickaxe", d.m_pickaxe, l.m_pickaxe), ("fire", d.m_fire, l.m_fire), ("frost", d.m_frost, l.m_frost),
                ("lightning", d.m_lightning, l.m_lightning), ("poison", d.m_poison, l.m_poison), ("spirit", d.m_spirit, l.m_spirit)
            };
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
            Recipe r = World.Db.m_recipes.FirstOrDefault(x => x.m_item != null && x.m_item.name == item.name);
            if (r == null) { Console.WriteLine("  no recipe"); return; }
            Console.WriteLine("  recipe: " + (r.m_craftingStation != null ? r.m_craftingStation.name : "no station") + " level " + r.m_minStationLevel + ": " +
                string.Join(", ", r.m_resources.Select(q => q.m_resItem.name + " " + q.m_amount + " (+" + q.m_amountPerLevel + "/level)" + (q.m_upgraderResource ? " idol" : ""))));
            Console.WriteLine("  station level for quality 1-4: " + string.Join(" ", Enumerable.Range(1, 4).Select(q => r.GetRequiredStationLevel(q))));
            PrintModel(item);
        }

        static void PrintModel(GameObject item)
        {
            var s = item.GetComponent<ItemDrop>().m_itemData.m_shared;
            Console.WriteLine("  " + item.name + " icon: " + (s.m_icons.Length > 0 ? s.m_icons[0].name : "none"));
            foreach (MeshFilter mf in item.transform.Find("attach").GetComponentsInChildren<MeshFilter>(true))
                Console.WriteLine("  dropped/holstered mesh " + mf.sharedMesh.name + ": " + mf.sharedMesh.vertexCount + " vertices, bounds " + mf.sharedMesh.bounds);
            SkinnedMeshRenderer smr = item.GetComponentInChildren<SkinnedMeshRenderer>(true);
            Mesh hand = smr.sharedMesh;
            var weights = hand.boneWeights;
            int onHand = weights.Count(w => smr.bones[w.boneIndex0].name.EndsWith("Hand") && w.weight0 > 0f || w.weight1 > 0f && smr.bones[w.boneIndex1].name.EndsWith("Hand"));
            int onArm = weights.Count(w => smr.bones[w.boneIndex0].name.EndsWith("ForeArm") && w.weight0 > 0f || w.weight1 > 0f && smr.bones[w.boneIndex1].name.EndsWith("ForeArm"));
            Console.WriteLine("  in-hand mesh " + hand.name + ": " + hand.vertexCount + " vertices, " + onHand + " weighted on a hand bone, " + onArm + " on a forearm bone");
            Material m = smr.sharedMaterial;
            Texture glow = m.HasProperty("_EmissionMap") ? m.GetTexture("_EmissionMap") : null;
            Console.WriteLine("  material " + m.name + ": texture " + (m.mainTexture != null ? m.mainTexture.name : "none") +
                ", glow " + (glow != null ? glow.name + " " + m.GetColor("_EmissionColor") : "none"));
        }
    }
}
