/*
 * Keeps the player's settings (frame rate choice, shadow level, camera field of view, music, sound
 * effects, FPS display) in one underscore-separated PlayerPrefs string. Start may load it through
 * a coroutine that parses the fields in fixed order and then cycles the settings menu on and off;
 * quitting or pausing writes it back through SaveNow. Field order in SaveNow and in the loader
 * must match.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SaveData : MonoBehaviour
{
    public CameraRig _camRig;
    public int whichFPS;
    /// <summary>
    /// Default shadow level used until a save is loaded.
    /// </summary>
    public int whichShadow = 3;
    public bool useMusic = true;
    public bool useSFX = true;
    public bool showFPS;
    public GameObject settingsMenu;
    public SettingsMenu[] menuButtons;
    public string saveString;
    public bool loadSaveOnStart = true;

    // Start is called before the first frame update
    void Start()
    {
        if (loadSaveOnStart)
        {
            LoadSaveData();
        }
    }
    //Automatically saves whenever the application closes or is put into the background
    void OnApplicationQuit()
    {
        // Saves on quit or pause only after the first 5 seconds of play.
        if (Time.time > 5f)
        {
            SaveNow();
        }
    }
    void OnApplicationPause(bool pause)
    {

        if (Time.time > 5f)
        {
            SaveNow();
        }
    }

    public void LoadSaveData()
    {
        StartCoroutine(DelayLoadSave());
    }
    /// <summary>
    /// Loads nothing if the key is absent, so the field defaults stay.
    /// </summary>
    IEnumerator DelayLoadSave()
    {
        yield return new WaitForEndOfFrame();
        if (PlayerPrefs.HasKey("alleycatPrefs"))
        {
            yield return new WaitForFixedUpdate();
            yield return new WaitForEndOfFrame();
            saveString = PlayerPrefs.GetString("alleycatPrefs");
            // Fields by position: fps, shadow, fov, music, sfx, fps display, for example
            // "2_3_60_ON_OFF_ON". A shorter or non-numeric string makes the indexing or int.Parse
            // throw and the coroutine stops.
            string[] dataPoints = saveString.Split('_');
            print("Loaded Save Data - " + saveString + " and shadow value is " + int.Parse(dataPoints[1]));
            whichFPS = int.Parse(dataPoints[0]);
            whichShadow = int.Parse(dataPoints[1]);
            _camRig.currentFov = int.Parse(dataPoints[2]);
            _camRig.UpdateFov();
            // Any text other than ON reads as off.
            if (dataPoints[3] == "ON")
            {
                useMusic = true;
            }
            else
            {
                useMusic = false;
            }
            if (dataPoints[4] == "ON")
            {
                useSFX = true;
            }
            else
            {
                useSFX = false;
            }
            if (dataPoints[5] == "ON")
            {
                showFPS = true;
            }
            else
            {
                showFPS = false;
            }
            // Flags every settings button, then the menu is shown and hidden over several frames,
            // physics steps and two 0.2 second waits, ending hidden.
            for (int i = 0; i < menuButtons.Length; i++)
            {
                menuButtons[i].updateState = true;
            }
            settingsMenu.SetActive(true);
            yield return new WaitForEndOfFrame();
            yield return new WaitForFixedUpdate();
            settingsMenu.SetActive(false);
            yield return new WaitForEndOfFrame();
            yield return new WaitForFixedUpdate();
            settingsMenu.SetActive(true);
            yield return new WaitForEndOfFrame();
            yield return new WaitForFixedUpdate();
            yield return new WaitForSeconds(0.2f);
            settingsMenu.SetActive(false);
            settingsMenu.SetActive(true);
            yield return new WaitForEndOfFrame();
            yield return new WaitForFixedUpdate();
            settingsMenu.SetActive(false);
            yield return new WaitForEndOfFrame();
            yield return new WaitForFixedUpdate();
            settingsMenu.SetActive(true);
            yield return new WaitForEndOfFrame();
            yield return new WaitForFixedUpdate();
            yield return new WaitForSeconds(0.2f);
            settingsMenu.SetActive(false);
        }
    }

    /// <summary>
    /// Writes the fields in the same order the loader reads them.
    /// </summary>
    public void SaveNow()
    {
        saveString = string.Empty;
        saveString += whichFPS;
        saveString += "_";
        saveString += whichShadow;
        saveString += "_";
        saveString += _camRig.currentFov.ToString();
        saveString += "_";
        if (useMusic)
        {
            saveString += "ON";
        }
        else
        {
            saveString += "OFF";
        }
        saveString += "_";
        if (useSFX)
        {
            saveString += "ON";
        }
        else
        {
            saveString += "OFF";
        }
        saveString += "_";
        if (showFPS)
        {
            saveString += "ON";
        }
        else
        {
            saveString += "OFF";
        }
        print("SAVING - " + saveString);
        PlayerPrefs.SetString("alleycatPrefs", saveString);
    }
}
