using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// @file
/// @page DualWeapons
/// @version 1.0
/// @brief
/// Lets the player fire two seperate weapons at a time.


class DualWeapons : MonoBehaviour
{
    /// <summary>
    /// Builds a second gun sight, name, label and ammo readout for the primary gun, and rewires the
    /// joystick so the trigger fires the gun while the thumbstick fires whatever weapon is
    /// selected.
    /// </summary>
    private void Awake()
    {
        // Get the WeaponManager
        WeaponManager wm = this.GetComponent<WeaponManager>();

        // if no gun is equipped, stop the method.
        if (!wm.equippedGun)
            return;

        // get the Gun Director Sight and instantiate an seperate one
        HUDGunDirectorSight gds =
            Instantiate(wm.ui.hudInfo.gds,
                       wm.ui.hudInfo.gds.transform.parent);

        // because the newly generated one is active by default,
        // deactivate it
        gds.gameObject.SetActive(false);

        // repeat above process for name, ammo count, and trigger label display.
        Text nameText =
            Instantiate(wm.ui.hudInfo.weaponNameText,
                       wm.ui.hudInfo.weaponNameText.transform.parent);
        // Copies are moved to their own spots so they do not sit on top of the originals.
        nameText.transform.localPosition = new Vector3(-331, 325, 0);

        Text ammoText =
            Instantiate(wm.ui.hudInfo.ammoCountText,
                       wm.ui.hudInfo.ammoCountText.transform.parent);
        ammoText.transform.localPosition = new Vector3(-331, 294, 0);

        Text subText =
            Instantiate(wm.ui.hudInfo.subLabelText,
                       wm.ui.hudInfo.subLabelText.transform.parent);
        subText.transform.localPosition = new Vector3(-331, 392, 0);

        // set the components to inactive by default (their methods will be called alot)
        nameText.gameObject.SetActive(false);
        ammoText.gameObject.SetActive(false);
        subText.gameObject.SetActive(false);

        // if  Primary weapon is nonexistance
        if (wm.GetEquip(0) == null)
        {
            Debug.Log("No gun found, returning.");
        }
        else // if primary weapon is there
        {
            // set up properties
            HPEquipGun gun = wm.GetEquip(0) as HPEquipGun;
            nameText.text = gun.shortName.ToUpper();
            subText.text = gun.subLabel.ToUpper();
            ammoText.text = gun.gun.currentAmmo.ToString();

            // add a listener to the primary weapon to change the displays on fire.
            gun.gun.OnFired += () =>
                {
                    // Once the last round is fired the second display is hidden, since there is
                    // nothing left to aim with it.
                    if(gun.gun.currentAmmo == 0)
                    {
                        gds.gameObject.SetActive(false);
                        nameText.gameObject.SetActive(false);
                        ammoText.gameObject.SetActive(false);
                        subText.gameObject.SetActive(false);
                    }
                    else ammoText.text = gun.gun.currentAmmo.ToString();
                };


            int cycleTries = 0;

            // whenever someone changes the selected weapon,
            wm.OnWeaponChanged.AddListener(() =>
            {
                // Hidden first on every change so a failed check below never leaves a stale sight
                // showing.
                gds.gameObject.SetActive(false);     // hide the gun sight
                Debug.Log("gun item active is " + gun.itemActivated +
                    " and current equip is " + wm.currentEquip.shortName);
                // if all following conditions, display, or else not.
                if ( !(gun != null && gun.armed && gun.gun.currentAmmo != 0 && wm.isMasterArmed) || (wm.currentEquip == gun && !(cycleTries < 3)))
                {
                    // Gun unarmed, empty, master arm off, or landed on the gun after three skips
                    // in a row: keep every second display hidden.
                    gds.gameObject.SetActive(false);
                    nameText.gameObject.SetActive(false);
                    ammoText.gameObject.SetActive(false);
                    subText.gameObject.SetActive(false);
                } 
                else if (wm.currentEquip == gun)
                {
                    // Selection landed on the gun itself, so skip to the next weapon; cycleTries
                    // caps this at three skips in a row so an aircraft whose only usable weapon is
                    // the gun cannot loop forever.
                    cycleTries++;
                    wm.CycleActiveWeapons(false);
                }
                else
                {
                    // A different weapon is selected, so the skip counter resets and the second
                    // display goes up for the gun.
                    cycleTries = 0;
                    // set gun sight properties
                    gds.fireTransform = gun.GetFireTransform();
                    // The sight needs the gun's own muzzle and bullet velocity to place its lead
                    // marker correctly.
                    gds.bulletVelocity = gun.GetMuzzleVelocity();
                    gds.weapon = gun;

                    // set gun sight on
                    gds.gameObject.SetActive(true);
                    nameText.gameObject.SetActive(true);
                    ammoText.gameObject.SetActive(true);
                    subText.gameObject.SetActive(true);
                }
            });

            VehicleControlManifest manifest = GetComponent<VehicleControlManifest>();

            // The thumbstick press is routed to the MFD input button, since the joystick
            // thumbstick below is reassigned to firing.
            manifest.throttle.OnStickPressed.AddListener(() => // stick press combo
            {
                manifest.mfdManager.OnInputButton();
            });
            manifest.throttle.OnStickPressDown.AddListener(() => // on button down
            {
                manifest.mfdManager.OnInputButtonDown();
            });
            manifest.throttle.OnStickPressUp.AddListener(() => // on button up
            {
                manifest.mfdManager.OnInputButtonUp();
            });

            // ok so here I go on adding listeners one by one 
            foreach (var joystick in manifest.joysticks)
            {
                // on trigger down, fire primary weapon
                joystick.OnTriggerDown = new UnityEvent();

                // Trigger down always fires the primary gun, whatever is selected, but only while
                // master arm is on.
                joystick.OnTriggerDown.AddListener(() =>
                {
                    if (wm.isMasterArmed)
                    {
                        (wm.GetEquip(0) as HPEquipGun).gun.SetFire(true); // gotta use GetEquip to get api's adjusted equips
                    }
                });

                // on trigger up, stop firing primary weapon
                joystick.OnTriggerUp = new UnityEvent();

                // Stops the primary gun on trigger release whatever master arm is now, so firing
                // started above always ends.
                joystick.OnTriggerUp.AddListener(() =>
                {
                    (wm.GetEquip(0) as HPEquipGun).gun.SetFire(false);
                });

                // on thumbstick down, fire active weapon
                joystick.OnThumbstickButton = new UnityEvent();

                // The replacement thumbstick events drop the previous listeners, so the button
                // only starts and stops the selected weapon.
                joystick.OnThumbstickButtonDown = new UnityEvent();

                joystick.OnThumbstickButtonDown.AddListener(() =>
                {
                    wm.StartFire();
                });

                // on thumb up, stop firing active weapon

                joystick.OnThumbstickButtonUp = new UnityEvent();

                joystick.OnThumbstickButtonUp.AddListener(() =>
                {
                    wm.EndFire();
                });
            }
        }

    }
}
