/*
 * Swaps a weapon's stored heavy damage into its shared item data for the duration of
 * Attack.DoMeleeAttack and Attack.DoAreaAttack, then puts the original values back. Set registers
 * values per SharedData instance. Patch installs a Harmony prefix and finalizer on both methods,
 * and the prefix hands the saved originals to the finalizer through Harmony's __state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace DualWeapons
{
    // Gives a weapon's heavy attack its own damage and per-level damage. These values are
    // swapped into the item while a melee or area attack runs and restored afterwards.
    // Heavy attacks only.
    internal static class HeavyAttack
    {
        internal static void Set(ItemDrop.ItemData.SharedData shared, HitData.DamageTypes heavy, HitData.DamageTypes perLevel)
        {
            // Keyed by reference to the shared data object; a second call for the same object
            // replaces the earlier values.
            Items[shared] = new Damage { Base = heavy, PerLevel = perLevel };
        }

        internal static void Patch(Harmony harmony)
        {
            var prefix = new HarmonyMethod(typeof(HeavyAttack).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic));
            var finalizer = new HarmonyMethod(typeof(HeavyAttack).GetMethod(nameof(Finalizer), BindingFlags.Static | BindingFlags.NonPublic));
            // Each method is patched on its own: a name that is not found is skipped silently, and
            // an exception is logged while the loop goes on.
            foreach (var m in new[] { "DoMeleeAttack", "DoAreaAttack" })
            {
                try
                {
                    var target = AccessTools.Method(typeof(Attack), m);
                    if (target != null)
                    {
                        harmony.Patch(target, prefix: prefix, finalizer: finalizer);
                    }
                }
                catch (Exception e)
                {
                    WeaponRegistry.Log("could not patch Attack." + m + " for heavy attack damage: " + e.Message);
                }
            }
        }

        private sealed class Saved
        {
            public ItemDrop.ItemData.SharedData Shared;
            public HitData.DamageTypes Base;
            public HitData.DamageTypes PerLevel;
        }

        private struct Damage
        {
            public HitData.DamageTypes Base;
            public HitData.DamageTypes PerLevel;
        }

        private static readonly Dictionary<ItemDrop.ItemData.SharedData, Damage> Items = new Dictionary<ItemDrop.ItemData.SharedData, Damage>();
        /// <summary>
        /// Reads the attack's weapon through its m_weapon field.
        /// </summary>
        private static readonly AccessTools.FieldRef<Attack, ItemDrop.ItemData> WeaponRef = AccessTools.FieldRefAccess<Attack, ItemDrop.ItemData>("m_weapon");

        private static void Prefix(Attack __instance, out Saved __state)
        {
            __state = null;
            var weapon = WeaponRef(__instance);
            if (weapon == null || weapon.m_shared == null)
            {
                return;
            }

            Damage stored;
            if (!Items.TryGetValue(weapon.m_shared, out stored))
            {
                return;
            }

            var heavy = weapon.m_shared.m_secondaryAttack;
            // An attack counts as heavy when its animation name matches the secondary attack's, so
            // any attack sharing that animation gets the heavy damage too.
            if (heavy == null || __instance.m_attackAnimation != heavy.m_attackAnimation)
            {
                return;
            }

            // The originals are saved before being overwritten, because the swap changes the
            // shared data object itself.
            __state = new Saved { Shared = weapon.m_shared, Base = weapon.m_shared.m_damages, PerLevel = weapon.m_shared.m_damagesPerLevel };
            weapon.m_shared.m_damages = stored.Base;
            weapon.m_shared.m_damagesPerLevel = stored.PerLevel;
        }

        /// <summary>
        /// Harmony runs finalizers even when the patched method throws, so the originals are
        /// restored then too; a null state means the prefix swapped nothing.
        /// </summary>
        private static void Finalizer(Saved __state)
        {
            if (__state == null)
            {
                return;
            }

            __state.Shared.m_damages = __state.Base;
            __state.Shared.m_damagesPerLevel = __state.PerLevel;
        }
    }
}
