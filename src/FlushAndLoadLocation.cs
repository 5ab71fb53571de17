using UnityEngine;
using UnityEngine.SceneManagement;
using System;

// loads specified location after garbage collecting, b/c stupid unity doesn't do that first
public class FlushAndLoadLocation : MonoBehaviour
{
    void Start ()
    {
        FishAreaManager.GetInstance().ResetAfterSceneLoad();
        // Resetting and collecting before LoadScene frees what the previous location held before
        // the next one loads.
        System.GC.Collect();

        int locationID = ConfigController.GetInstance().CurrentLocation.id;
        // Id 3 gives "Location_3". That scene must be in the build.
        string locationScene = "Location_" + locationID;
        SceneManager.LoadScene(locationScene);
    }
}
