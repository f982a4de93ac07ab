// What every test does first: a fresh engine, a seeded random source, its own player-prefs file,
// and the scene that the start builds. The engine is one per process, so tests run one at a time.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    protected Scene scene;
    protected PlayerController player { get { return scene.player; } }
    readonly string prefsFile = Path.Combine(Path.GetTempPath(), "citybike-prefs-" + Guid.NewGuid() + ".txt");

    protected GameTest()
    {
        Debug.logToConsole = false;
        PlayerPrefs.filePath = prefsFile;
        Application.platform = RuntimePlatform.LinuxPlayer;
        Screen.SetResolution(1280, 720, false);
    }

    public void Dispose()
    {
        Input.ReleaseAll();
        if (File.Exists(prefsFile)) File.Delete(prefsFile);
    }

    /// <summary>Loads the scene with a fixed seed and lets it start.</summary>
    protected Scene StartGame(int seed = 3, Action<Scene> configure = null, float seconds = 2f)
    {
        UnityEngine.Random.InitState(seed);
        scene = Scene.Build(configure);
        Engine.Run(seconds);
        return scene;
    }

    /// <summary>A mouse press (held for one frame) at a share of the screen's width and height.</summary>
    protected static void Press(float x, float y)
    {
        Input.PressMouse(0, Screen.width * x, Screen.height * y);
        Engine.Step();
        Input.ReleaseMouse(0);
        Engine.Step();
    }

    /// <summary>Starts the game and closes the start menu with a low press.</summary>
    protected Scene StartRiding(int seed = 3, Action<Scene> configure = null)
    {
        StartGame(seed, configure);
        Press(0.5f, 0.3f);
        Engine.Run(0.5f);
        return scene;
    }

    protected static void Hold(KeyCode key, float seconds)
    {
        Input.PressKey(key);
        Engine.Run(seconds);
        Input.ReleaseKey(key);
    }

    /// <summary>Puts the rider on a straight main road of the city, heading along it.</summary>
    protected void PutRiderOnMainRoad()
    {
        CityMaker city = scene.city;
        int x = city._outsideCells.xRoadA;
        float worldX = (x - (city.cityWidth - 1) / 2f) * city.zScale;
        player.transform.position = new Vector3(worldX, 0.3f, 0);
        player.transform.eulerAngles = Vector3.zero;
        Engine.Run(0.5f);
    }
}
