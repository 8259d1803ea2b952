/*
 * Rebuilds a weapon's secondary attack from the m_attack of another item prefab, looked up by name
 * in Jotunn's prefab cache. Apply copies the borrowed hit settings and scales the ray widths by
 * the given factor. It builds each effect list by merging the borrowed attack's effects with the
 * source item's own, then passing them through ScaleEffects and ScalePrefab. Scaled clones are
 * kept in one name-keyed dictionary shared by every call, so a given prefab and scale reuse a
 * single clone.
 */
using System.Collections.Generic;
using System.Reflection;
using Jotunn.Managers;
using UnityEngine;

namespace DualWeapons
{
    // Turns a weapon's heavy attack into a ground slam borrowed from another item's attack.
    // It takes over that attack's type, angle, hit settings and effects. The hit radius and
    // the visual effect prefabs are scaled to the weapon's size.
    //
    // Scaled effect prefabs are cloned once per prefab and scale, then reused.
    internal static class GroundSlam
    {
        internal static void Apply(ItemDrop.ItemData.SharedData shared, string fromItem, float scale, string weaponName)
        {
            // Only the secondary attack is edited; an item without one is left exactly as it was.
            var attack = shared.m_secondaryAttack;
            if (attack == null)
            {
                return;
            }

            // A missing link anywhere from prefab name to ItemDrop to shared data to m_attack ends
            // with a log line and no change to the weapon.
            var source = PrefabManager.Cache.GetPrefab<GameObject>(fromItem);
            var item = source != null ? source.GetComponent<ItemDrop>() : null;
            var source2 = item != null ? item.m_itemData.m_shared : null;
            var borrowed = source2 != null ? source2.m_attack : null;
            if (borrowed == null)
            {
                WeaponRegistry.Log(weaponName + ": could not find " + fromItem + " for the ground slam");
                return;
            }

            attack.m_attackType = borrowed.m_attackType;

            // The hit originates at the right hand, short and slightly low.
            attack.m_attackOriginJoint = "RightHand";
            attack.m_attackRange = 0.45f;
            attack.m_attackHeight = -0.1f;

            attack.m_attackOffset = -0.1f;
            attack.m_attackAngle = borrowed.m_attackAngle;

            // Widths are scaled but the angle and range are not; for example, a borrowed width of
            // 2 with scale 1.5 gives 3.
            attack.m_attackRayWidth = borrowed.m_attackRayWidth * scale;
            attack.m_attackRayWidthCharExtra = borrowed.m_attackRayWidthCharExtra * scale;
            attack.m_maxYAngle = borrowed.m_maxYAngle;
            attack.m_hitTerrain = borrowed.m_hitTerrain;
            attack.m_hitPointtype = borrowed.m_hitPointtype;
            // The source item's own trigger and terrain effects are merged in after the attack's,
            // then each prefab is swapped for a scaled clone where one applies.
            attack.m_triggerEffect = ScaleEffects(Merge(borrowed.m_triggerEffect, source2.m_triggerEffect), scale);
            attack.m_hitTerrainEffect = ScaleEffects(Merge(borrowed.m_hitTerrainEffect, source2.m_hitTerrainEffect), scale);
            // Unlike the effect lists, the spawned object is not merged with anything and may stay
            // null.
            attack.m_spawnOnTrigger = ScalePrefab(borrowed.m_spawnOnTrigger, scale);
            WeaponRegistry.Verbose(weaponName + ": heavy attack is a " + fromItem + " ground slam (" + borrowed.m_attackType + ", radius " + attack.m_attackRayWidth + ", range " + attack.m_attackRange + ", effects " + Names(attack.m_triggerEffect) + " | terrain " + Names(attack.m_hitTerrainEffect) + " | spawn " + (attack.m_spawnOnTrigger != null ? attack.m_spawnOnTrigger.name : "none") + ")");
        }

        // Combines the effects of both lists, skipping empty entries and duplicate prefabs.
        private static EffectList Merge(EffectList first, EffectList second)
        {
            var list = new List<EffectList.EffectData>();
            foreach (var l in new[] { first, second })
            {
                if (l == null || l.m_effectPrefabs == null)
                {
                    continue;
                }

                foreach (var e in l.m_effectPrefabs)
                {
                    // The first list wins on duplicates, because a prefab already present is never
                    // added again.
                    if (e != null && e.m_prefab != null && !list.Exists(x => x.m_prefab == e.m_prefab))
                    {
                        list.Add(e);
                    }
                }
            }

            // If both inputs are null or empty, the result is an EffectList with an empty array,
            // not null.
            return new EffectList { m_effectPrefabs = list.ToArray() };
        }

        /// <summary>
        /// Builds the text for the verbose log; a missing or empty list reads as none.
        /// </summary>
        private static string Names(EffectList l)
        {
            if (l == null || l.m_effectPrefabs == null || l.m_effectPrefabs.Length == 0)
            {
                return "none";
            }

            var names = new List<string>();
            foreach (var e in l.m_effectPrefabs)
            {
                names.Add(e.m_prefab != null ? e.m_prefab.name : "null");
            }

            return string.Join(", ", names.ToArray());
        }

        private static EffectList ScaleEffects(EffectList src, float scale)
        {
            var list = new EffectList();
            if (src == null || src.m_effectPrefabs == null)
            {
                return list;
            }

            var effects = new List<EffectList.EffectData>();
            foreach (var e in src.m_effectPrefabs)
            {
                if (e == null)
                {
                    continue;
                }

                var s = new EffectList.EffectData();
                // Every instance field, public or not, is copied by reflection so the new entry
                // keeps all of the original's settings. The source entry is left untouched and
                // only the copy gets the scaled prefab.
                foreach (var f in typeof(EffectList.EffectData).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    f.SetValue(s, f.GetValue(e));
                }

                s.m_prefab = ScalePrefab(e.m_prefab, scale);
                effects.Add(s);
            }

            list.m_effectPrefabs = effects.ToArray();
            return list;
        }

        // Only prefabs with particles or renderers are cloned at the given scale; all others
        // go through unchanged.
        private static GameObject ScalePrefab(GameObject src, float scale)
        {
            // A scale of about 1 needs no clone, so the original prefab is used.
            if (src == null || Mathf.Approximately(scale, 1f))
            {
                return src;
            }

            // A prefab with neither particle systems nor renderers has nothing visible to scale.
            if (src.GetComponentsInChildren<ParticleSystem>(true).Length == 0 && src.GetComponentsInChildren<Renderer>(true).Length == 0)
            {
                return src;
            }

            // The key rounds the scale to hundredths, so 1.5 gives the suffix 150, and scales
            // 1.346 and 1.354 both give 135 and share one clone.
            var name = src.name + "_DualSlam" + Mathf.RoundToInt(scale * 100f);
            GameObject clone;
            // The null check also catches a cached clone that Unity has destroyed; that clone is
            // then rebuilt under the same name.
            if (Scaled.TryGetValue(name, out clone) && clone != null)
            {
                return clone;
            }

            clone = PrefabManager.Instance.CreateClonedPrefab(name, src);
            // Multiplies the source's own scale, so a source at 2 with scale 1.5 ends up at 3.
            clone.transform.localScale = src.transform.localScale * scale;
            foreach (var p in clone.GetComponentsInChildren<ParticleSystem>(true))
            {
                var m = p.main;
                // Hierarchy mode makes the particles follow the clone's transform scale instead of
                // keeping their own size.
                m.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }

            foreach (var l in clone.GetComponentsInChildren<Light>(true))
            {
                // Light reach is multiplied separately so the lit area grows with the effect.
                l.range *= scale;
            }

            Scaled[name] = clone;
            return clone;
        }

        /// <summary>
        /// Keyed by clone name, which encodes both the prefab and the rounded scale.
        /// </summary>
        private static readonly Dictionary<string, GameObject> Scaled = new Dictionary<string, GameObject>();
    }
}
