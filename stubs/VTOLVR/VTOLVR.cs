// Plain stand-in for the game VTOL VR and its mod loader (neither runs here): the mod base class,
// the loader's scene event and player vehicle, and the parts of the vehicle the mod rewires -
// weapon manager with its equips and HUD, gun, joysticks, throttle and MFD manager. Firing uses
// rounds one a frame; nothing is flown or drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public enum VTOLScenes { SplashScene, SamplerScene, ReadyRoom, VehicleConfiguration, LoadingScene, Akutan, CustomMapBase, CustomMapBase_OverCloud, OpenWater }

public class VTOLMOD : MonoBehaviour
{
    public virtual void ModLoaded() { Debug.Log("Mod loaded: " + GetType().Name); }
}

public static class VTOLAPI
{
    static GameObject _vehicle;
    public static event Action<VTOLScenes> SceneLoaded;
    public static GameObject GetPlayersVehicleGameObject() => _vehicle;

    /// <summary>The host's part: the vehicle the player flies.</summary>
    public static void SetPlayersVehicle(GameObject vehicle) { _vehicle = vehicle; }

    /// <summary>The host's part: a scene has finished loading.</summary>
    public static void RaiseSceneLoaded(VTOLScenes scene) => SceneLoaded?.Invoke(scene);
}

public class QuicksaveManager : MonoBehaviour
{
    public static QuicksaveManager instance;
    void Awake() { instance = this; }
    void OnDestroy() { if (instance == this) instance = null; }
}

public class Gun : MonoBehaviour
{
    public int currentAmmo;
    public float muzzleVelocity = 1000f;
    public bool isFiring { get; private set; }
    public event Action OnFired;

    public void SetFire(bool fire) { isFiring = fire; }

    // One round a frame while firing, until the gun runs dry.
    void Update()
    {
        if (!isFiring || currentAmmo <= 0) return;
        currentAmmo--;
        OnFired?.Invoke();
        if (currentAmmo == 0) isFiring = false;
    }
}

public class HPEquippable : MonoBehaviour
{
    public string shortName = "", subLabel = "";
    public bool armed = true, itemActivated = true;
    /// <summary>Shots this equip fired (a stand-in count for the host to read).</summary>
    public int shotsFired;

    public virtual void OnStartFire() { shotsFired++; }
    public virtual void OnStopFire() { }
}

public class HPEquipGun : HPEquippable
{
    public Gun gun;
    public Transform fireTransform;

    public Transform GetFireTransform() => fireTransform != null ? fireTransform : transform;
    public float GetMuzzleVelocity() => gun.muzzleVelocity;
    public override void OnStartFire() { gun.SetFire(true); }
    public override void OnStopFire() { gun.SetFire(false); }
}

public class HUDGunDirectorSight : MonoBehaviour
{
    public Transform fireTransform;
    public float bulletVelocity;
    public HPEquippable weapon;
}

public class HUDWeaponInfo : MonoBehaviour
{
    public HUDGunDirectorSight gds;
    public Text weaponNameText, ammoCountText, subLabelText;
}

public class WeaponManagerUI
{
    public HUDWeaponInfo hudInfo;
}

public class WeaponManager : MonoBehaviour
{
    public HPEquippable[] equips = new HPEquippable[0];
    public WeaponManagerUI ui = new WeaponManagerUI();
    public UnityEvent OnWeaponChanged = new UnityEvent();
    public bool isMasterArmed;
    int _selected;

    public HPEquippable GetEquip(int index) => index >= 0 && index < equips.Length ? equips[index] : null;
    public HPEquipGun equippedGun => equips.OfType<HPEquipGun>().FirstOrDefault();
    public HPEquippable currentEquip => GetEquip(_selected);

    /// <summary>Selects the next equip that is there and raises OnWeaponChanged.</summary>
    public void CycleActiveWeapons(bool reverse)
    {
        if (equips.Length == 0) return;
        for (int i = 0; i < equips.Length; i++)
        {
            _selected = (_selected + (reverse ? equips.Length - 1 : 1)) % equips.Length;
            if (equips[_selected] != null) break;
        }
        OnWeaponChanged.Invoke();
    }

    public void StartFire() { if (isMasterArmed && currentEquip != null) currentEquip.OnStartFire(); }
    public void EndFire() { if (currentEquip != null) currentEquip.OnStopFire(); }
}

public class VRJoystick : MonoBehaviour
{
    public UnityEvent OnTriggerDown = new UnityEvent(), OnTriggerUp = new UnityEvent();
    public UnityEvent OnThumbstickButton = new UnityEvent(), OnThumbstickButtonDown = new UnityEvent(), OnThumbstickButtonUp = new UnityEvent();
}

public class VRThrottle : MonoBehaviour
{
    public UnityEvent OnStickPressed = new UnityEvent(), OnStickPressDown = new UnityEvent(), OnStickPressUp = new UnityEvent();
}

public class MFDManager : MonoBehaviour
{
    /// <summary>The input button calls in order (a stand-in record for the host to read).</summary>
    public readonly List<string> inputs = new List<string>();
    public void OnInputButton() { inputs.Add("press"); }
    public void OnInputButtonDown() { inputs.Add("down"); }
    public void OnInputButtonUp() { inputs.Add("up"); }
}

public class VehicleControlManifest : MonoBehaviour
{
    public VRJoystick[] joysticks = new VRJoystick[0];
    public VRThrottle throttle;
    public MFDManager mfdManager;
}
