/*
 * Turns a weapon's secondary attack into a ground slam copied from the primary attack of another
 * item, which is looked up by prefab name in the prefab cache. Apply copies the attack's motion
 * settings, fixes the range and height, scales the ray width, and builds new effect lists. The
 * trigger and terrain-impact effects are the attack's and the source item's own lists merged
 * without duplicates. Each entry is then copied with its prefab replaced by a scaled clone. Clones
 * are kept in a static dictionary keyed by name and scale, so repeated calls reuse them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Jotunn.Managers;
using UnityEngine;

namespace DualWeapons
{
    // Gives a dual weapon a heavy attack borrowed from the primary attack of another
    // item: its attack type, angle and reach, its trigger and ground-impact effects, and
    // the effect prefab it spawns. Range and height are fixed; the ray width and the
    // effects are scaled.
    internal static class GroundSlam
    {
        internal static void Apply(ItemDrop.ItemData.SharedData shared, string fromItem,
            float scale, string weaponName)
        {
            Attack attack = shared.m_secondaryAttack;
            // Without a secondary attack there is nothing to rewrite, and the weapon is left
            // unchanged.
            if (attack == null) return;

            GameObject sourcePrefab = PrefabManager.Cache.GetPrefab<GameObject>(fromItem);
            ItemDrop source = sourcePrefab != null ? sourcePrefab.GetComponent<ItemDrop>() : null;
            ItemDrop.ItemData.SharedData src = source != null ? source.m_itemData.m_shared : null;
            Attack from = src != null ? src.m_attack : null;
            // A missing prefab, ItemDrop component, shared data or primary attack all end here
            // with a logged message; every assignment comes after this check, so a failed lookup
            // never leaves the attack half rewritten.
            if (from == null)
            {
                WeaponRegistry.Log($"{weaponName}: could not find {fromItem} for the ground slam");
                return;
            }

            attack.m_attackType = from.m_attackType;
            attack.m_attackOriginJoint = "RightHand";

            // Range, height and offset are fixed rather than copied, so the hit zone stays close
            // and low whatever the source item is.
            attack.m_attackRange = 0.45f;
            attack.m_attackHeight = -0.1f;
            attack.m_attackOffset = -0.1f;
            attack.m_attackAngle = from.m_attackAngle;
            // Only the widths follow the scale: a source width of 2 at scale 1.5 gives 3.
            attack.m_attackRayWidth = from.m_attackRayWidth * scale;
            attack.m_attackRayWidthCharExtra = from.m_attackRayWidthCharExtra * scale;
            attack.m_maxYAngle = from.m_maxYAngle;
            attack.m_hitTerrain = from.m_hitTerrain;
            attack.m_hitPointtype = from.m_hitPointtype;

            // The attack's list is passed to Merge first, so when both lists hold the same prefab,
            // the attack's entry and its settings are the ones kept.
            attack.m_triggerEffect = ScaleEffects(Merge(from.m_triggerEffect, src.m_triggerEffect), scale);
            attack.m_hitTerrainEffect = ScaleEffects(Merge(from.m_hitTerrainEffect, src.m_hitTerrainEffect), scale);
            // The spawned prefab is scaled but not merged, since there is only one.
            attack.m_spawnOnTrigger = ScalePrefab(from.m_spawnOnTrigger, scale);

            WeaponRegistry.Verbose($"{weaponName}: heavy attack is a {fromItem} ground slam " +
                $"({from.m_attackType}, radius {attack.m_attackRayWidth}, range {attack.m_attackRange}, " +
                $"effects {Names(attack.m_triggerEffect)} | terrain {Names(attack.m_hitTerrainEffect)} | " +
                $"spawn {(attack.m_spawnOnTrigger != null ? attack.m_spawnOnTrigger.name : "none")})");
        }

        // Combines both lists, keeping each prefab only once so the same effect
        // does not play twice.
        private static EffectList Merge(EffectList a, EffectList b)
        {
            List<EffectList.EffectData> all = new List<EffectList.EffectData>();
            foreach (EffectList list in new[] { a, b })
            {
                if (list == null || list.m_effectPrefabs == null) continue;
                foreach (EffectList.EffectData d in list.m_effectPrefabs)
                {
                    if (d == null || d.m_prefab == null) continue;
                    // Prefabs are compared by reference, and the first occurrence wins.
                    if (all.Exists(x => x.m_prefab == d.m_prefab)) continue;
                    all.Add(d);
                }
            }
            // A new list is always returned, holding an empty array when both inputs are null or
            // empty.
            return new EffectList { m_effectPrefabs = all.ToArray() };
        }

        private static string Names(EffectList l)
        {
            if (l == null || l.m_effectPrefabs == null || l.m_effectPrefabs.Length == 0) return "none";
            List<string> names = new List<string>();
            foreach (EffectList.EffectData d in l.m_effectPrefabs)
                names.Add(d.m_prefab != null ? d.m_prefab.name : "null");
            return string.Join(", ", names.ToArray());
        }

        private static EffectList ScaleEffects(EffectList src, float scale)
        {
            EffectList result = new EffectList();
            // Null input gives an empty EffectList rather than null, so the attack fields assigned
            // from this are never null.
            if (src == null || src.m_effectPrefabs == null) return result;

            List<EffectList.EffectData> datas = new List<EffectList.EffectData>();
            foreach (EffectList.EffectData d in src.m_effectPrefabs)
            {
                if (d == null) continue;
                EffectList.EffectData copy = new EffectList.EffectData();
                // Every field, private ones included, is copied by reflection so the entry keeps
                // all its settings and only the prefab changes; the source item's own entries are
                // left untouched.
                foreach (FieldInfo f in typeof(EffectList.EffectData).GetFields(
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic))
                    f.SetValue(copy, f.GetValue(d));
                copy.m_prefab = ScalePrefab(d.m_prefab, scale);
                datas.Add(copy);
            }
            result.m_effectPrefabs = datas.ToArray();
            return result;
        }

        // Scaled copies of effect prefabs, by name and scale: the clone is scaled,
        // its particle systems follow the hierarchy's scale and its lights reach further.
        private static readonly Dictionary<string, GameObject> Scaled = new Dictionary<string, GameObject>();

        private static GameObject ScalePrefab(GameObject src, float scale)
        {
            // At scale 1 the original prefab is used and no clone is made.
            if (src == null || Mathf.Approximately(scale, 1f)) return src;
            // A prefab with nothing visible is used as it is.
            if (src.GetComponentsInChildren<ParticleSystem>(true).Length == 0
                && src.GetComponentsInChildren<Renderer>(true).Length == 0) return src;

            // The name records the scale in percent, so "X" at 1.25 becomes "X_DualSlam125";
            // scales that round to the same percent share one clone.
            string name = src.name + "_DualSlam" + Mathf.RoundToInt(scale * 100f);
            // A cached clone that has since been destroyed compares equal to null and is built
            // again.
            if (Scaled.TryGetValue(name, out GameObject v) && v != null) return v;

            v = PrefabManager.Instance.CreateClonedPrefab(name, src);
            // The source's own scale is multiplied, so (1, 2, 1) at scale 1.5 becomes (1.5, 3,
            // 1.5).
            v.transform.localScale = src.transform.localScale * scale;
            foreach (ParticleSystem ps in v.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = ps.main;
                // In Hierarchy mode, particles follow the scale of the clone's root instead of
                // only their own transform.
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }
            foreach (Light light in v.GetComponentsInChildren<Light>(true))
                light.range *= scale;

            Scaled[name] = v;
            return v;
        }
    }
}
