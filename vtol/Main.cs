using UnityEngine;

/// @file
/// @page DualWeapons 
/// @version 1.0
/// @brief
/// Lets the player fire two seperate weapons at a time.

public class Main : VTOLMOD
{
    /// <summary>
    /// override loaded mod
    /// </summary>
    public override void ModLoaded()
    {
        // Subscribes before the base call so the handler is in place for the first scene load.
        VTOLAPI.SceneLoaded += OnSceneLoaded;
        base.ModLoaded();
    }

    void Update()
    {

    }

    void FixedUpdate()
    {

    }
    /// <summary>
    /// when a scene is loaded, check if the scene is loaded on an aircraft.
    /// if is, add a component DualWeapons.
    /// </summary>
    /// <param name="scenes">loaded scene</param>
    void OnSceneLoaded(VTOLScenes scenes)
    {
        // Adds the component only in flight scenes with a quicksave manager, which keeps it off
        // menu scenes.
        if((scenes == VTOLScenes.CustomMapBase || scenes == VTOLScenes.Akutan)
            && QuicksaveManager.instance != null)
        {
            VTOLAPI.GetPlayersVehicleGameObject().AddComponent<DualWeapons>();
        }
    }
}
