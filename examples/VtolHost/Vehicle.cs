// The host's part: the player's vehicle as the game builds it (gun in slot 0, a missile in slot 1,
// HUD, one joystick, throttle, MFD manager), the game's own control wiring, and the mod loader's
// part (Main created, ModLoaded called, scene load raised).
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace VtolHost
{
    public sealed class Vehicle
    {
        public GameObject Root;
        public WeaponManager Wm;
        public HPEquipGun Gun;
        public HPEquippable Missile;
        public HUDWeaponInfo Hud;
        public VehicleControlManifest Controls;

        public static Vehicle Build(int rounds = 20)
        {
            var v = new Vehicle();
            v.Root = new GameObject("FA-26B");
            // The weapon manager and control manifest sit on the vehicle; their parts are filled
            // in before the vehicle goes live, as the game's prefab has them.
            v.Root.SetActive(false);
            v.Wm = v.Root.AddComponent<WeaponManager>();
            v.Gun = Part<HPEquipGun>(v.Root, "HP0_Gun");
            v.Gun.shortName = "m61";
            v.Gun.subLabel = "gun";
            v.Gun.gun = v.Gun.gameObject.AddComponent<Gun>();
            v.Gun.gun.currentAmmo = rounds;
            v.Missile = Part<HPEquippable>(v.Root, "HP1_AIM9");
            v.Missile.shortName = "aim-9";
            v.Missile.subLabel = "ir missile";
            v.Wm.equips = new HPEquippable[] { v.Gun, v.Missile };

            var hud = new GameObject("HUD");
            v.Hud = hud.AddComponent<HUDWeaponInfo>();
            v.Hud.gds = Part<HUDGunDirectorSight>(hud, "GunDirectorSight");
            v.Hud.weaponNameText = Part<Text>(hud, "WeaponName");
            v.Hud.ammoCountText = Part<Text>(hud, "AmmoCount");
            v.Hud.subLabelText = Part<Text>(hud, "SubLabel");
            v.Wm.ui.hudInfo = v.Hud;

            v.Controls = v.Root.AddComponent<VehicleControlManifest>();
            v.Controls.joysticks = new[] { Part<VRJoystick>(v.Root, "Joystick") };
            v.Controls.throttle = Part<VRThrottle>(v.Root, "Throttle");
            v.Controls.mfdManager = Part<MFDManager>(v.Root, "MFDManager");
            // The game's own wiring: the trigger fires the selected weapon.
            VRJoystick stick = v.Controls.joysticks[0];
            stick.OnTriggerDown.AddListener(v.Wm.StartFire);
            stick.OnTriggerUp.AddListener(v.Wm.EndFire);
            v.Root.SetActive(true);
            VTOLAPI.SetPlayersVehicle(v.Root);
            return v;
        }

        static T Part<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        static Main _main;

        /// <summary>The mod loader loads the mod once; the game then loads a scene.</summary>
        public static void LoadScene(VTOLScenes scene, bool quicksave = true)
        {
            if (_main == null)
            {
                _main = new GameObject("DualWeapons mod").AddComponent<Main>();
                _main.ModLoaded();
            }
            if (quicksave && QuicksaveManager.instance == null) new GameObject("QuicksaveManager").AddComponent<QuicksaveManager>();
            if (!quicksave && QuicksaveManager.instance != null) Object.Destroy(QuicksaveManager.instance.gameObject);
            VTOLAPI.RaiseSceneLoaded(scene);
        }

        /// <summary>Whether the mod's component is on the vehicle.</summary>
        public bool ModAdded => Root.transform.GetComponents<MonoBehaviour>().Any(c => c.GetType().Name == "DualWeapons");

        /// <summary>The mod's copies: the HUD children added beside the game's own four.</summary>
        public GameObject[] Copies() => Enumerable.Range(0, Hud.transform.childCount).Skip(4).Select(i => Hud.transform.GetChild(i).gameObject).ToArray();

        public HUDGunDirectorSight SecondSight => Copies().Select(c => c.GetComponent<HUDGunDirectorSight>()).FirstOrDefault(s => s != null);
    }
}
