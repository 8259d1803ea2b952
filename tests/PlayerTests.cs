/*
 * These tests drive a spawned player holding dual weapons and check damage, the mace heavy attack,
 * hand grips and poison drip effects. Hold spawns a player into _player, and Swing with Hit reads
 * the damage of the last hit. Grip angles come from the BeforeGrips and AfterGrips components,
 * which hold the animated and the adjusted values. Dispose destroys the current player; tests that
 * spawn twice call it in between, and CrouchedFingers calls it itself, so each measurement starts
 * from a fresh player.
 */
using System;
using System.Linq;
using DualWeapons;
using UnityEngine;
using ValheimHost;
using Xunit;

namespace Tests
{
    public class PlayerTests : IDisposable
    {
        /// <summary>
        /// The current test's player; it stays null when a test spawns none, and Dispose then does
        /// nothing.
        /// </summary>
        Player _player;

        public PlayerTests() { Game.Start(); }

        public void Dispose() { if (_player != null) UnityEngine.Object.Destroy(_player.gameObject); }

        void Hold(string prefab)
        {
            // A new player is spawned on every call and replaces _player, so callers dispose the
            // previous one first.
            _player = Program.Spawn("Tester");
            Program.Hold(_player, prefab);
        }

        (float blunt, float poison) Hit(bool secondary)
        {
            Program.Swing(_player, secondary);
            // Reports the blunt and poison parts of the player's last hit; secondary selects the
            // heavy attack.
            return (_player.m_lastHit.m_damage.m_blunt, _player.m_lastHit.m_damage.m_poison);
        }

        [Fact]
        public void HeavyAttackDealsItsOwnDamageAndPutsTheWeaponsBack()
        {
            WeaponDef def = WeaponDefinitions.All().Single(d => d.PrefabName == "SwampDualMaces");
            Hold("SwampDualMaces");
            Assert.Equal((def.Blunt, def.Poison), Hit(false));
            // The heavy attack uses HeavyBlunt and HeavyPoison, and the light attack that follows
            // is back to Blunt and Poison.
            Assert.Equal((def.HeavyBlunt, def.HeavyPoison), Hit(true));
            // The next swing deals the weapon's own damage again.
            Assert.Equal((def.Blunt, def.Poison), Hit(false));
        }

        [Fact]
        public void MaceHeavyAttackIsASledgeGroundSlam()
        {
            Attack slam = Game.Shared("SwampDualMaces").m_secondaryAttack, other = Game.Shared("BlackForestDualMaces").m_secondaryAttack;
            // The secondary attack is an area attack with range 0.45, height -0.1, ray width 3 and
            // an extra character width of 0.75.
            Assert.Equal((Attack.AttackType.Area, 0.45f, -0.1f, 3f, 0.75f), (slam.m_attackType, slam.m_attackRange, slam.m_attackHeight, slam.m_attackRayWidth, slam.m_attackRayWidthCharExtra));
            Assert.Equal("RightHand", slam.m_attackOriginJoint);
            // The attack's list comes first and keeps its entry; the item's repeat of it is dropped.
            Assert.Equal(new[] { "vfx_sledge_hit_DualSlam75", "sfx_sledge_hit", "vfx_sledge_dust_DualSlam75" }, slam.m_triggerEffect.m_effectPrefabs.Select(e => e.m_prefab.name));
            // Variant -1 is the attack's own entry, kept ahead of the item's duplicate.
            Assert.Equal(-1, slam.m_triggerEffect.m_effectPrefabs[0].m_variant);
            // Scaled copies are named by percent, scaled, and shared by every weapon at that scale.
            GameObject aoe = slam.m_spawnOnTrigger;
            // A scale of 0.75 names the copy with the suffix 75.
            Assert.Equal("sledge_aoe_DualSlam75", aoe.name);
            // BlackForestDualMaces slams at the same scale, so it reuses the very same aoe and
            // effect objects.
            Assert.Same(aoe, other.m_spawnOnTrigger);
            Assert.Same(slam.m_triggerEffect.m_effectPrefabs[0].m_prefab, other.m_triggerEffect.m_effectPrefabs[0].m_prefab);
            Assert.Equal(0.75f, aoe.transform.localScale.x, 4);
            Assert.Equal(3f, aoe.GetComponent<Light>().range, 4);
            // Hierarchy scaling makes the particles follow the 0.75 transform scale.
            Assert.Equal(ParticleSystemScalingMode.Hierarchy, aoe.GetComponent<ParticleSystem>().main.scalingMode);
            // The source item is left as it was.
            Assert.Equal("vfx_sledge_hit", Game.Shared("SledgeIron").m_attack.m_triggerEffect.m_effectPrefabs[0].m_prefab.name);
        }

        [Fact]
        public void ThumbsCurlTowardTheIndexOnlyWithAMace()
        {
            Hold("BlackForestDualMaces");
            var before = _player.GetComponent<BeforeGrips>();
            var after = _player.GetComponent<AfterGrips>();
            // With a mace, the right thumb closes to under half its animated angle, and the left
            // only has to close a little.
            Assert.True(after.RightThumb < before.RightThumb * 0.5f);
            Assert.True(after.LeftThumb < before.LeftThumb);
            Dispose();
            Hold("AxeIron");
            after = _player.GetComponent<AfterGrips>();
            // With a plain axe, the thumb stays at its animated angle to 5 decimals.
            Assert.Equal(_player.GetComponent<BeforeGrips>().RightThumb, after.RightThumb, 5);
        }

        [Fact]
        public void ThumbGripLeavesASideWithAMissingBoneAsAnimated()
        {
            // The left thumb's first joint is not found, by the animator or by name.
            _player = Program.Spawn("Tester");
            // After the rename, the name lookup for the left thumb's first joint no longer finds
            // it.
            PlayerRig.Find(_player, "LeftHandThumb1").name = "LeftHandThumbBase";
            Program.Hold(_player, "SwampDualMaces");
            var before = _player.GetComponent<BeforeGrips>();
            var after = _player.GetComponent<AfterGrips>();
            Assert.True(after.RightThumb < before.RightThumb * 0.5f);
            // Only the right side is changed; the left thumb keeps its animated angle.
            Assert.Equal(before.LeftThumb, after.LeftThumb, 6);
        }

        float CrouchedFingers(string prefab)
        {
            // Crouches, lets 15 frames pass so the pose settles, then reads the left finger angle
            // and disposes the player.
            Hold(prefab);
            _player.SetCrouch(true);
            Program.Frames(15);
            float angle = _player.GetComponent<AfterGrips>().LeftFingers;
            Dispose();
            return angle;
        }

        [Fact]
        public void CrouchingKeepsTheLeftGripOnATwoHandItem()
        {
            // With the grip kept, the left fingers stay at 0 while crouched.
            Assert.Equal(0f, CrouchedFingers("SwampDualAxes"), 1);
            // CrouchGrip.Enabled is static, so the finally block restores it; left off, it would
            // change every later test. With it off, the animated crouch angle of 50 shows through.
            CrouchGrip.Enabled = false;
            try { Assert.Equal(50f, CrouchedFingers("SwampDualAxes"), 1); }
            finally { CrouchGrip.Enabled = true; }
        }

        [Fact]
        public void TwoHandIsJudgedByNameThenByItemType()
        {
            // A twin weapon made one-handed is still two-handed by its name.
            var shared = Game.Shared("MountainDualSwords");
            var type = shared.m_itemType;
            // The shared data belongs to the prefab that all tests use, so the item type is
            // restored in finally.
            shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
            try { Assert.Equal(0f, CrouchedFingers("MountainDualSwords"), 1); }
            finally { shared.m_itemType = type; }
            // Not in the names: by its two-handed item type, and neither.
            Assert.Equal(0f, CrouchedFingers("SledgeIron"), 1);
            Assert.Equal(50f, CrouchedFingers("AxeIron"), 1);
        }

        [Fact]
        public void PoisonDripsFromBothHandsMirrored()
        {
            Hold("SwampDualFists");
            Transform right = PlayerRig.Find(_player, "RightHand"), left = PlayerRig.Find(_player, "LeftHand");
            ParticleSystem[] r = right.GetComponentsInChildren<ParticleSystem>(), l = left.GetComponentsInChildren<ParticleSystem>();
            int points = WeaponDefinitions.All().Single(d => d.PrefabName == "SwampDualFists").DripPoints.Length;
            // Each drip point gives one particle emitter on each hand.
            Assert.Equal(points, r.Length);
            Assert.Equal(points, l.Length);
            // Only one light is made, under the right hand.
            Assert.Single(right.GetComponentsInChildren<Light>());
            for (int i = 0; i < points; i++)
            {
                // The left emitters mirror the right ones: x is negated and y is equal.
                Assert.Equal(r[i].transform.localPosition.x, -l[i].transform.localPosition.x, 6);
                Assert.Equal(r[i].transform.localPosition.y, l[i].transform.localPosition.y, 6);
            }
            // New points rebuild the emitters; the component takes them with it when it goes.
            PoisonDrip drip = _player.GetComponentInChildren<PoisonDrip>();
            Vector3[] old = r.Select(p => p.transform.localPosition).ToArray();
            // The points are set by key through a static call; after one frame the single new
            // point appears on both hands, mirrored to x = -0.01.
            PoisonDrip.SetPoints(drip.Key, new[] { new Vector3(0.01f, 0.02f, 0.03f) });
            Program.Frames(1);
            Assert.Single(right.GetComponentsInChildren<ParticleSystem>());
            Assert.Equal(-0.01f, left.GetComponentInChildren<ParticleSystem>().transform.localPosition.x, 6);
            UnityEngine.Object.Destroy(drip);
            // Destroying the component removes its emitters and light from both hands.
            Assert.Empty(right.GetComponentsInChildren<ParticleSystem>());
            Assert.Empty(left.GetComponentsInChildren<Light>());
            // Puts the original points back under the same key, so later tests see the
            // definition's layout.
            PoisonDrip.SetPoints(drip.Key, old);
        }
    }
}
