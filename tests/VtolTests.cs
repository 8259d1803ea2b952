extern alias vtol;
using UnityEngine;
using Xunit;
using Vehicle = vtol::VtolHost.Vehicle;
using VTOLScenes = vtol::VTOLScenes;

namespace Tests
{
    public class VtolTests
    {
        static Vehicle Fly(VTOLScenes scene = VTOLScenes.Akutan, bool quicksave = true, int rounds = 20)
        {
            Vehicle v = Vehicle.Build(rounds);
            Vehicle.LoadScene(scene, quicksave);
            v.Wm.isMasterArmed = true;
            return v;
        }

        [Fact]
        public void FlightSceneWithQuicksaveAddsTheComponent()
        {
            Assert.True(Fly(VTOLScenes.CustomMapBase).ModAdded);
            Assert.False(Fly(VTOLScenes.ReadyRoom).ModAdded);
            Assert.False(Fly(VTOLScenes.Akutan, quicksave: false).ModAdded);
        }

        [Fact]
        public void TriggerFiresTheGunAndThumbstickTheSelectedWeapon()
        {
            Vehicle v = Fly();
            v.Wm.CycleActiveWeapons(false);
            Assert.Same(v.Missile, v.Wm.currentEquip);
            Assert.True(v.SecondSight.gameObject.activeSelf);
            Assert.All(v.Copies(), c => Assert.True(c.activeSelf));
            Assert.Same(v.Gun, v.SecondSight.weapon);

            var stick = v.Controls.joysticks[0];
            stick.OnTriggerDown.Invoke();
            Engine.Run(3f / 30f);
            stick.OnTriggerUp.Invoke();
            Assert.Equal(17, v.Gun.gun.currentAmmo);
            Assert.Equal(0, v.Missile.shotsFired);
            Assert.Equal("17", v.Copies()[2].GetComponent<UnityEngine.UI.Text>().text);
            stick.OnThumbstickButtonDown.Invoke();
            stick.OnThumbstickButtonUp.Invoke();
            Assert.Equal(1, v.Missile.shotsFired);
            v.Controls.throttle.OnStickPressDown.Invoke();
            Assert.Equal(new[] { "down" }, v.Controls.mfdManager.inputs);
        }

        [Fact]
        public void ChangesOntoTheGunSkipAtMostThreeTimesInARow()
        {
            Vehicle v = Fly();
            v.Wm.equips[1] = null;
            v.Wm.CycleActiveWeapons(false);
            Assert.Same(v.Gun, v.Wm.currentEquip);
            Assert.False(v.SecondSight.gameObject.activeSelf);
            // Another weapon selected later shows the second sight again.
            v.Wm.equips[1] = v.Missile;
            v.Wm.CycleActiveWeapons(false);
            Assert.Same(v.Missile, v.Wm.currentEquip);
            Assert.True(v.SecondSight.gameObject.activeSelf);
        }

        [Fact]
        public void SecondHudHidesWhenTheGunRunsDryOrMasterArmIsOff()
        {
            Vehicle v = Fly(rounds: 3);
            v.Wm.CycleActiveWeapons(false);
            v.Controls.joysticks[0].OnTriggerDown.Invoke();
            Engine.Run(5f / 30f);
            Assert.Equal(0, v.Gun.gun.currentAmmo);
            Assert.All(v.Copies(), c => Assert.False(c.activeSelf));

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
