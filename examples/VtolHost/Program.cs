// Starts the VTOL VR mod as its mod loader and the game would, then plays a short flight.
// Usage: dotnet run --project examples/VtolHost [-- --scene Akutan|CustomMapBase|ReadyRoom ...]
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace VtolHost
{
    public static class Program
    {
        /// <summary>
        /// Set by Start and read by Main and Step, so Step must not run before Start has built the
        /// vehicle.
        /// </summary>
        static Vehicle v;

        public static int Main(string[] args)
        {
            VTOLScenes scene = VTOLScenes.Akutan;
            // Arguments are scanned in pairs, so a trailing --scene with no value is ignored and
            // Akutan stays. Every --scene value must parse as a VTOLScenes name or Main exits with
            // 1. When several are given, the last one wins.
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--scene" && !Enum.TryParse(args[i + 1], out scene)) { Console.WriteLine("unknown scene " + args[i + 1]); return 1; }

            // The ready room loads without a quicksave manager; Akutan and CustomMapBase load with
            // one.
            Start(scene, quicksave: scene != VTOLScenes.ReadyRoom);
            bool added = v.ModAdded;
            Console.WriteLine("scene " + scene + ": DualWeapons " + (added ? "added to " + v.Root.name : "not added"));
            // If the mod did not attach its component to the vehicle there is nothing to exercise,
            // and that still exits with 0.
            if (!added) return 0;

            VRJoystick stick = v.Controls.joysticks[0];
            Step("master arm on", () => v.Wm.isMasterArmed = true);
            Step("weapon change", () => v.Wm.CycleActiveWeapons(false));
            // The trigger reaches the weapon manager's StartFire through the listener
            // Vehicle.Build adds. Run then advances five frames of 1/30 s with the trigger still
            // held.
            Step("trigger down, 5 frames", () => { stick.OnTriggerDown.Invoke(); Engine.Run(5f / 30f); });
            Step("trigger up", () => { stick.OnTriggerUp.Invoke(); Engine.Frame(1f / 30f); });
            Step("thumbstick down and up", () => { stick.OnThumbstickButtonDown.Invoke(); stick.OnThumbstickButtonUp.Invoke(); });
            Step("throttle stick press", () => { v.Controls.throttle.OnStickPressDown.Invoke(); v.Controls.throttle.OnStickPressUp.Invoke(); v.Controls.throttle.OnStickPressed.Invoke(); });
            // Clearing slot 1 leaves the gun as the only equip, so the cycle shows selection with
            // a single weapon.
            Step("missile gone, weapon change with only the gun left", () => { v.Wm.equips[1] = null; v.Wm.CycleActiveWeapons(false); });
            Step("missile back, weapon change", () => { v.Wm.equips[1] = v.Missile; v.Wm.CycleActiveWeapons(false); });
            // Run(1f) gives one second of frames with the trigger held, drawing on the rounds
            // Start gave the gun (20 by default).
            Step("trigger held until the gun runs dry", () => { stick.OnTriggerDown.Invoke(); Engine.Run(1f); stick.OnTriggerUp.Invoke(); });
            return 0;
        }

        /// <summary>The game builds the player's vehicle, then the mod loader loads the mod and the scene loads.</summary>
        public static Vehicle Start(VTOLScenes scene, bool quicksave, int rounds = 20)
        {
            // Replaces the shared vehicle. LoadScene creates and loads the mod only on its first
            // call, so a second Start builds a new vehicle but reuses the same mod instance.
            v = Vehicle.Build(rounds);
            Vehicle.LoadScene(scene, quicksave);
            return v;
        }

        static void Step(string what, Action action)
        {
            Console.WriteLine();
            Console.WriteLine("> " + what);
            action();
            Console.WriteLine("  selected " + (v.Wm.currentEquip != null ? v.Wm.currentEquip.shortName : "none") + ", master arm " + (v.Wm.isMasterArmed ? "on" : "off"));
            // Copies skips the HUD's first four children, which are the game's own, so only added
            // children are listed. A child without a Text shows just its visibility.
            foreach (GameObject c in v.Copies())
            {
                Text t = c.GetComponent<Text>();
                Console.WriteLine("  second " + c.name + ": " + (c.activeSelf ? "shown" : "hidden") + (t != null ? " '" + t.text + "'" : ""));
            }
            Console.WriteLine("  gun: " + v.Gun.gun.currentAmmo + " rounds" + (v.Gun.gun.isFiring ? ", firing" : "") + "; missile shots " + v.Missile.shotsFired);
            // Prints "none" when the manager's input list is empty.
            Console.WriteLine("  MFD inputs: " + (v.Controls.mfdManager.inputs.Count > 0 ? string.Join(", ", v.Controls.mfdManager.inputs) : "none"));
        }
    }
}
