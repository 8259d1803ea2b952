/*
 * Holds the heavy-attack damage of registered items and applies it through Harmony patches on
 * Attack's DoMeleeAttack and DoAreaAttack. Set only records values, and they take effect only once
 * Patch has run. For each call, the prefix checks whether the running attack is the weapon's
 * secondary attack and, if so, swaps in the registered damage. It passes the weapon's own damage
 * to the finalizer through Harmony's state, and the finalizer puts it back even when the patched
 * method throws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace DualWeapons
{
    // Damage of a weapon's heavy attack.
    //
    // Attack reads the weapon's one m_damages for every hit, with nothing in it that
    // marks which attack is being made. While a registered weapon's secondary attack
    // hits, its damage is swapped for the heavy attack's and restored afterwards.
    internal static class HeavyAttack
    {
        /// <summary>
        /// Keyed by the SharedData object, so every item holding that object gets the same heavy
        /// damage.
        /// </summary>
        private static readonly Dictionary<ItemDrop.ItemData.SharedData, Damage> Items =
            new Dictionary<ItemDrop.ItemData.SharedData, Damage>();

        internal static void Set(ItemDrop.ItemData.SharedData shared, HitData.DamageTypes heavy,
            HitData.DamageTypes perLevel)
        {
            // Calling again for the same shared data replaces the earlier values.
            Items[shared] = new Damage { Base = heavy, PerLevel = perLevel };
        }

        /// <summary>
        /// The prefix needs the weapon being swung, and reads it from Attack's m_weapon field by
        /// name.
        /// </summary>
        private static readonly AccessTools.FieldRef<Attack, ItemDrop.ItemData> WeaponRef =
            AccessTools.FieldRefAccess<Attack, ItemDrop.ItemData>("m_weapon");

        internal static void Patch(Harmony harmony)
        {
            HarmonyMethod prefix = new HarmonyMethod(
                typeof(HeavyAttack).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic));
            HarmonyMethod finalizer = new HarmonyMethod(
                typeof(HeavyAttack).GetMethod(nameof(Finalizer), BindingFlags.Static | BindingFlags.NonPublic));
            // Each method is patched on its own, so a failure on one is logged and the other is
            // still patched; a method that cannot be found is skipped without a message.
            foreach (string method in new[] { "DoMeleeAttack", "DoAreaAttack" })
            {
                try
                {
                    MethodInfo target = AccessTools.Method(typeof(Attack), method);
                    if (target != null)
                        harmony.Patch(target, prefix: prefix, finalizer: finalizer);
                }
                catch (Exception ex)
                {
                    WeaponRegistry.Log($"could not patch Attack.{method} for heavy attack damage: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// A class, so that a null state can tell the finalizer that no swap was made.
        /// </summary>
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

        private static void Prefix(Attack __instance, out Saved __state)
        {
            __state = null;
            ItemDrop.ItemData weapon = WeaponRef(__instance);
            if (weapon == null || weapon.m_shared == null) return;

            Damage heavy;
            if (!Items.TryGetValue(weapon.m_shared, out heavy)) return;

            Attack secondary = weapon.m_shared.m_secondaryAttack;
            // Matching is by animation name, so any attack on this weapon that uses the secondary
            // attack's animation counts as the heavy swing.
            if (secondary == null || __instance.m_attackAnimation != secondary.m_attackAnimation) return;

            // The weapon's own damage is kept and handed back by the finalizer.
            __state = new Saved
            {
                Shared = weapon.m_shared,
                Base = weapon.m_shared.m_damages,
                PerLevel = weapon.m_shared.m_damagesPerLevel
            };
            weapon.m_shared.m_damages = heavy.Base;
            weapon.m_shared.m_damagesPerLevel = heavy.PerLevel;
        }

        private static void Finalizer(Saved __state)
        {
            // Null means the prefix made no swap, so the weapon's damage is left as it is.
            if (__state == null) return;
            __state.Shared.m_damages = __state.Base;
            __state.Shared.m_damagesPerLevel = __state.PerLevel;
        }
    }
}
