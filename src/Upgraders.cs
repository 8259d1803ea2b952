/*
 * Add queues a weapon's entry and, on the first call only, subscribes Apply to the event raised
 * once items are registered. Apply runs every entry separately, so one failure does not stop the
 * others. Each entry finds the recipe of its prefab and skips it if an upgrader requirement is
 * already present. It first copies the upgrader requirements from the recipe named in From. If
 * that gives none, it builds one requirement from the Item prefab. It then appends the result to
 * the recipe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;

namespace DualWeapons
{
    // Adds the Forge of Potential idol to a weapon's recipe once every item has been registered: copied from another
    // recipe's upgrader requirements, or made from an item prefab.
    internal static class Upgraders
    {
        internal static void Add(string prefab, string from, string item)
        {
            Entries.Add(new Entry { Prefab = prefab, From = from, Item = item });
            if (_hooked) return;
            // Subscribed only once; every later entry is applied by the same handler.
            _hooked = true;
            ItemManager.OnItemsRegistered += Apply;
        }

        static readonly List<Entry> Entries = new List<Entry>();
        static bool _hooked;

        struct Entry { public string Prefab, From, Item; }

        static void Apply()
        {
            ObjectDB db = ObjectDB.instance;
            if (db == null || db.m_recipes == null) return;
            foreach (Entry e in Entries)
            {
                try { ApplyOne(db, e); }
                catch (Exception ex) { WeaponRegistry.Log(e.Prefab + ": could not add the Forge of Potential idol: " + ex.Message); }
            }
        }

        static Recipe Find(ObjectDB db, string itemName)
        {
            // Takes the first recipe for the item that has at least one requirement; recipes with
            // no requirements are passed over.
            return db.m_recipes.FirstOrDefault(r => r != null && r.m_item != null
                && r.m_item.name == itemName && r.m_resources != null && r.m_resources.Length > 0);
        }

        static void ApplyOne(ObjectDB db, Entry e)
        {
            Recipe r = Find(db, e.Prefab);
            if (r == null) return;
            // Because of this check, running Apply again does not add the requirement twice.
            if (r.m_resources.Any(x => x != null && x.m_upgraderResource)) return; // already there

            var reqs = new List<Piece.Requirement>();
            if (!string.IsNullOrEmpty(e.From))
            {
                Recipe from = Find(db, e.From);
                if (from != null)
                    foreach (Piece.Requirement req in from.m_resources)
                        if (req != null && req.m_upgraderResource && req.m_resItem != null) reqs.Add(Copy(req));
            }
            if (reqs.Count == 0 && !string.IsNullOrEmpty(e.Item))
            {
                GameObject prefab = db.GetItemPrefab(e.Item);
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                // One item, with nothing added per level and nothing recovered.
                if (drop != null) reqs.Add(new Piece.Requirement { m_resItem = drop, m_amount = 1, m_amountPerLevel = 0, m_recover = false, m_upgraderResource = true });
            }
            if (reqs.Count == 0)
            {
                WeaponRegistry.Log(e.Prefab + ": no Forge of Potential idol found (" + e.From + " / " + e.Item + ")");
                return;
            }
            // Appended after the existing requirements in a new array.
            r.m_resources = r.m_resources.Concat(reqs).ToArray();
            WeaponRegistry.Log(e.Prefab + ": Forge of Potential idol " + string.Join(", ", reqs.Select(x => x.m_resItem.name + " x" + x.m_amount + " (+" + x.m_amountPerLevel + "/level)").ToArray()) + (string.IsNullOrEmpty(e.From) ? "" : " from " + e.From));
        }

        static Piece.Requirement Copy(Piece.Requirement src)
        {
            var r = new Piece.Requirement();
            // Copies every instance field by reflection. The copy is a separate object, but it
            // still refers to the same item.
            foreach (var f in typeof(Piece.Requirement).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
                f.SetValue(r, f.GetValue(src));
            return r;
        }
    }
}
