// The start: loads the game scene, waits on the start menu, clicks it, rides for a while and
// prints what happens, then quits.
using System;
using UnityEngine;
using UnityEngine.Analytics;

public static class Program
{
    public static void Main(string[] args)
    {
        // Console logging is on only when the first argument is exactly "--log"; with no arguments
        // or any other first argument it stays off.
        Debug.logToConsole = args.Length > 0 && args[0] == "--log";
        // Build resets the engine and wakes the scripts, so every reading below comes from this
        // one freshly built scene.
        Scene scene = Scene.Build();
        Engine.Run(2f);
        Report(scene, "start");
        Console.WriteLine("start menu up: " + scene.startMenu.activeSelf + ", rider frozen: " + scene.player.freezeControls);

        // Unity screen coordinates count y up from the bottom, so 0.3 of the height is on the
        // lower part of the screen, centred across it.
        Input.PressMouse(0, Screen.width / 2f, Screen.height * 0.3f);
        // One step between press and release lets a frame pass with the button held down.
        Engine.Step();
        Input.ReleaseMouse(0);
        Engine.Run(1f);
        Console.WriteLine("after a low press: start menu up: " + scene.startMenu.activeSelf + ", rider frozen: " + scene.player.freezeControls);

        // Up stays held through all six rides, while Right is pressed when second 3 begins and
        // released when second 4 begins, so it is held for one second.
        Input.PressKey(KeyCode.UpArrow);
        for (int second = 1; second <= 6; second++)
        {
            if (second == 3) Input.PressKey(KeyCode.RightArrow);
            if (second == 4) Input.ReleaseKey(KeyCode.RightArrow);
            Engine.Run(1f);
            Report(scene, "riding " + second + " s");
        }
        Input.ReleaseKey(KeyCode.UpArrow);
        // Space is held for a single step only, then released.
        Input.PressKey(KeyCode.Space);
        Engine.Step();
        Input.ReleaseKey(KeyCode.Space);
        Report(scene, "space pressed");
        Engine.Run(5f);
        Report(scene, "after the crash");

        foreach (var e in AnalyticsEvent.events) Console.WriteLine("analytics: " + e.Key);
        Console.WriteLine("script exceptions: " + Engine.exceptions.Count);
        Engine.Quit();
    }

    static void Report(Scene scene, string when)
    {
        PlayerController p = scene.player;
        // {0,6:F2} right-aligns the time to six characters with two decimals, so 2 prints as "
        // 2.00".
        Console.WriteLine("[{0,6:F2}s] {1}: seed {2}, rider at {3}, momentum {4:F2}, {5} {6}, level {7}, status '{8}', road pieces {9}, cars {10}, bikes {11}, people {12}",
            Time.time, when, scene.city.randomSeed, p.transform.position, p.momentum, p.speedText.text, p.kmText.text, p.currentLevel,
            p.statusText.text, scene.roads.activeCellObjects.Count, scene.roads.spawnedCars.Count, scene.roads.spawnedBikes.Count, scene.roads.spawnedHumans.Count);
    }
}
