using System;
using System.Linq;
using System.Reflection;
using DualWeapons;
using HarmonyLib;
using UnityEngine;
using ValheimHost;
using Xunit;

namespace Tests
{
    public class PlayerTests : IDisposable
    {
        Player _player;

        public PlayerTests() { Game.Start(); }

        public void Dispose() { if (_player != null) UnityEngine.Object.Destroy(_player.gameObject); }

        ItemDrop.ItemData Hold(string prefab, bool leftThumb = true)
        {
            _player = PlayerRig.Spawn("Tester", leftThumb);
            Player.m_localPlayer = _player;
            ItemDrop.ItemData item = PlayerRig.Hold(_player, prefab);
            Game.Frames(20);
            return item;
        }

        HitData.DamageTypes Swing(bool secondary)
        {
            Assert.True(_player.StartAttack(secondary));
            Game.Frames(60);
            Assert.False(_player.InAttack());
            return _player.m_lastHit.m_damage;
        }

        static readonly FieldInfo Weapon = AccessTools.Field(typeof(Attack), "m_weapon"), Character = AccessTools.Field(typeof(Attack), "m_character");
        static readonly MethodInfo Melee = AccessTools.Method(typeof(Attack), "DoMeleeAttack");

        [Fact]
        public void HeavyAttackDealsItsOwnDamageAndPutsTheWeaponsBack()
        {
            WeaponDef def = WeaponDefinitions.All().Single(d => d.PrefabName == "SwampDualMaces");
            ItemDrop.ItemData item = Hold("SwampDualMaces");
            Assert.Equal((def.Blunt, def.Poison), (Swing(false).m_blunt, _player.m_lastHit.m_damage.m_poison));
            HitData.DamageTypes heavy = Swing(true);
            Assert.Equal((def.HeavyBlunt, def.HeavyPoison), (heavy.m_blunt, heavy.m_poison));
            Assert.Equal(def.Blunt, item.m_shared.m_damages.m_blunt);

            // Matched by animation name only: a primary attack copy playing the heavy animation hits heavy.
            Attack copy = item.m_shared.m_attack.Clone();
            copy.m_attackAnimation = item.m_shared.m_secondaryAttack.m_attackAnimation;
            Weapon.SetValue(copy, item);
            Character.SetValue(copy, _player);
            Melee.Invoke(copy, null);
            Assert.Equal(def.HeavyBlunt, _player.m_lastHit.m_damage.m_blunt);

            // A hit that throws still puts the weapon's own damage back.
            Attack broken = item.m_shared.m_secondaryAttack.Clone();
            Weapon.SetValue(broken, item);
            Assert.Throws<TargetInvocationException>(() => Melee.Invoke(broken, null));
            Assert.Equal((def.Blunt, def.BluntPerLevel), (item.m_shared.m_damages.m_blunt, item.m_shared.m_damagesPerLevel.m_blunt));
        }

        [Fact]
        public void MaceHeavyAttackIsASledgeGroundSlam()
        {
            Attack slam = Game.Shared("SwampDualMaces").m_secondaryAttack, other = Game.Shared("BlackForestDualMaces").m_secondaryAttack;
            Assert.Equal((Attack.AttackType.Area, 0.45f, -0.1f, 3f, 0.75f), (slam.m_attackType, slam.m_attackRange, slam.m_attackHeight, slam.m_attackRayWidth, slam.m_attackRayWidthCharExtra));
            Assert.Equal("RightHand", slam.m_attackOriginJoint);
            // The attack's list comes first and keeps its entry; the item's repeat of it is dropped.
            Assert.Equal(new[] { "vfx_sledge_hit_DualSlam75", "sfx_sledge_hit", "vfx_sledge_dust_DualSlam75" }, slam.m_triggerEffect.m_effectPrefabs.Select(e => e.m_prefab.name));
            Assert.Equal(-1, slam.m_triggerEffect.m_effectPrefabs[0].m_variant);
            // Scaled copies are named by percent, scaled, and shared by every weapon at that scale.
            GameObject aoe = slam.m_spawnOnTrigger;
            Assert.Equal("sledge_aoe_DualSlam75", aoe.name);
            Assert.Same(aoe, other.m_spawnOnTrigger);
            Assert.Same(slam.m_triggerEffect.m_effectPrefabs[0].m_prefab, other.m_triggerEffect.m_effectPrefabs[0].m_prefab);
            Assert.Equal(0.75f, aoe.transform.localScale.x, 4);
            Assert.Equal(3f, aoe.GetComponent<Light>().range, 4);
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
            Assert.True(after.RightThumb < before.RightThumb * 0.5f);
            Assert.True(after.LeftThumb < before.LeftThumb);
            Dispose();
            Hold("AxeIron");
            after = _player.GetComponent<AfterGrips>();
            Assert.Equal(_player.GetComponent<BeforeGrips>().RightThumb, after.RightThumb, 5);
        }

        [Fact]
        public void ThumbGripLeavesASideWithoutBonesAlone()
        {
            Hold("SwampDualMaces", leftThumb: false);
            var after = _player.GetComponent<AfterGrips>();
            Assert.True(after.RightThumb < _player.GetComponent<BeforeGrips>().RightThumb * 0.5f);
            Assert.True(float.IsNaN(after.LeftThumb));
        }

        float CrouchedFingers(string prefab)
        {
            Hold(prefab);
            _player.SetCrouch(true);
            Game.Frames(15);
            float angle = _player.GetComponent<AfterGrips>().LeftFingers;
            Dispose();
            return angle;
        }

        [Fact]
        public void CrouchingKeepsTheLeftGripOnATwoHandItem()
        {
            Assert.Equal(0f, CrouchedFingers("SwampDualAxes"), 1);
            CrouchGrip.Enabled = false;
            try { Assert.Equal(50f, CrouchedFingers("SwampDualAxes"), 1); }
            finally { CrouchGrip.Enabled = true; }
        }

        [Fact]
        public void TwoHandIsJudgedByNameThenByItemType()
        {
            // In the twin weapons' names (a base prefab), by item type alone, and neither.
            Assert.Equal(0f, CrouchedFingers("KnifeSkollAndHati"), 1);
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
            Assert.Equal(points, r.Length);
            Assert.Equal(points, l.Length);
            Assert.Single(right.GetComponentsInChildren<Light>());
            for (int i = 0; i < points; i++)
            {
                Assert.Equal(r[i].transform.localPosition.x, -l[i].transform.localPosition.x, 6);
                Assert.Equal(r[i].transform.localPosition.y, l[i].transform.localPosition.y, 6);
            }
            // New points rebuild the emitters; the component takes them with it when it goes.
            PoisonDrip drip = _player.GetComponentInChildren<PoisonDrip>();
            Vector3[] old = r.Select(p => p.transform.localPosition).ToArray();
            PoisonDrip.SetPoints(drip.Key, new[] { new Vector3(0.01f, 0.02f, 0.03f) });
            Game.Frames(1);
            Assert.Single(right.GetComponentsInChildren<ParticleSystem>());
            Assert.Equal(-0.01f, left.GetComponentInChildren<ParticleSystem>().transform.localPosition.x, 6);
            UnityEngine.Object.Destroy(drip);
            Assert.Empty(right.GetComponentsInChildren<ParticleSystem>());
            Assert.Empty(left.GetComponentsInChildren<Light>());
            PoisonDrip.SetPoints(drip.Key, old);
        }
    }
}
