/*
 * These tests run the second host's vehicle, where a component rewires the controls. The trigger
 * fires the gun in slot zero, and the thumbstick fires the weapon that is selected. A second sight
 * and its HUD copies show with the gun. Fly starts a scene and switches master arm on. The tests
 * check when the component is added, how firing is split between the two controls, when the second
 * HUD hides, and how weapon changes onto the gun are skipped.
 */
extern alias vtol;
using UnityEngine;
using Xunit;
using Program = vtol::VtolHost.Program;
using Vehicle = vtol::VtolHost.Vehicle;
using VTOLScenes = vtol::VTOLScenes;

namespace Tests
{
    public class VtolTests
    {
        // The host example's start, then master arm on as its first step.
        static Vehicle Fly(VTOLScenes scene = VTOLScenes.Akutan, bool quicksave = true, int rounds = 20)
        {
            Vehicle v = Program.Start(scene, quicksave, rounds);
            v.Wm.isMasterArmed = true;
            return v;
        }

        [Fact]
        public void FlightSceneWithQuicksaveAddsTheComponent()
        {
            // A custom map base counts as a flight scene; the ready room does not, and neither
            // does a flight scene without a quicksave.
            Assert.True(Fly(VTOLScenes.CustomMapBase).ModAdded);
            Assert.False(Fly(VTOLScenes.ReadyRoom).ModAdded);
            Assert.False(Fly(VTOLScenes.Akutan, quicksave: false).ModAdded);
        }

        [Fact]
        public void TriggerFiresTheGunAndThumbstickTheSelectedWeapon()
        {
            Vehicle v = Fly();
            v.Wm.CycleActiveWeapons(false);
            // Selecting the missile leaves the second sight bound to the gun and shows all its
            // copies.
            Assert.Same(v.Missile, v.Wm.currentEquip);
            Assert.True(v.SecondSight.gameObject.activeSelf);
            Assert.All(v.Copies(), c => Assert.True(c.activeSelf));
            Assert.Same(v.Gun, v.SecondSight.weapon);

            var stick = v.Controls.joysticks[0];
            stick.OnTriggerDown.Invoke();
            // Three 1/30 steps fire one round each, so 20 rounds drop to 17, and the third copy
            // shows that count.
            Engine.Run(3f / 30f);
            stick.OnTriggerUp.Invoke();
            Assert.Equal(17, v.Gun.gun.currentAmmo);
            Assert.Equal(0, v.Missile.shotsFired);
            Assert.Equal("17", v.Copies()[2].GetComponent<UnityEngine.UI.Text>().text);
            // Master arm off while the trigger is held: the release still stops the gun.
            stick.OnTriggerDown.Invoke();
            v.Wm.isMasterArmed = false;
            stick.OnTriggerUp.Invoke();
            // Master arm was turned off during the hold, yet the count stays at 17, so the release
            // stopped the gun.
            Engine.Run(3f / 30f);
            Assert.Equal(17, v.Gun.gun.currentAmmo);
            v.Wm.isMasterArmed = true;
            stick.OnThumbstickButtonDown.Invoke();
            stick.OnThumbstickButtonUp.Invoke();
            // The thumbstick press fires the selected missile once, and the throttle press is sent
            // on to the MFD as "down".
            Assert.Equal(1, v.Missile.shotsFired);
            v.Controls.throttle.OnStickPressDown.Invoke();
            Assert.Equal(new[] { "down" }, v.Controls.mfdManager.inputs);
        }

        [Fact]
        public void ChangesOntoTheGunSkipAtMostThreeTimesInARow()
        {
            Vehicle v = Fly();
            int changes = 0;
            v.Wm.OnWeaponChanged.AddListener(() => changes++);
            // The gun the only weapon left: the change and three skips, then it stays on the gun.
            v.Wm.equips[1] = null;
            v.Wm.CycleActiveWeapons(false);
            Assert.Equal(4, changes);
            Assert.Same(v.Gun, v.Wm.currentEquip);
            Assert.False(v.SecondSight.gameObject.activeSelf);
            // Another weapon selected later shows the second sight again and starts the count anew.
            v.Wm.equips[1] = v.Missile;
            v.Wm.CycleActiveWeapons(false);
            Assert.Same(v.Missile, v.Wm.currentEquip);
            Assert.True(v.SecondSight.gameObject.activeSelf);
            v.Wm.equips[1] = null;
            changes = 0;
            v.Wm.CycleActiveWeapons(false);
            // After the missile was selected, the count restarts, and the same cycle again gives
            // 4.
            Assert.Equal(4, changes);
        }

        [Fact]
        public void SecondHudHidesWhenTheGunRunsDryOrMasterArmIsOff()
        {
            // With 3 rounds, five frames of fire empty the gun, and every copy hides.
            Vehicle v = Fly(rounds: 3);
            v.Wm.CycleActiveWeapons(false);
            v.Controls.joysticks[0].OnTriggerDown.Invoke();
            Engine.Run(5f / 30f);
            Assert.Equal(0, v.Gun.gun.currentAmmo);
            Assert.All(v.Copies(), c => Assert.False(c.activeSelf));

            // With master arm off, the copies stay hidden, and the trigger fires nothing, so the
            // gun keeps 20 rounds.
            Vehicle off = Fly();
            off.Wm.isMasterArmed = false;
            off.Wm.CycleActiveWeapons(false);
            Assert.All(off.Copies(), c => Assert.False(c.activeSelf));
            off.Controls.joysticks[0].OnTriggerDown.Invoke();
            Engine.Frame(1f / 30f);
            Assert.Equal(20, off.Gun.gun.currentAmmo);
        }

        [Fact]
        public void NoGunInSlotZeroRewiresNothing()
        {
            // The equips are set before the scene loads, with slot 0 empty and the gun moved to
            // slot 2.
            Vehicle v = Vehicle.Build();
            v.Wm.equips = new vtol::HPEquippable[] { null, v.Missile, v.Gun };
            Vehicle.LoadScene(VTOLScenes.Akutan);
            var stick = v.Controls.joysticks[0];
            v.Wm.isMasterArmed = true;
            v.Wm.CycleActiveWeapons(false);
            Assert.All(v.Copies(), c => Assert.False(c.activeSelf));
            // The game's own wiring stays: the trigger fires the selected weapon.
            stick.OnTriggerDown.Invoke();
            Assert.Equal(1, v.Missile.shotsFired);
            Assert.Equal(20, v.Gun.gun.currentAmmo);
        }
    }
}
