/*
 * Opens the settings menu and clicks each button, checking the text it shows and the engine
 * setting it changes. Each button ignores clicks within 0.3 s of the last one, so Click waits 0.32
 * s after every click. The last test saves through Engine.Quit to the PlayerPrefs key
 * "alleycatPrefs" and reads the values back through a second StartGame in the same test, which
 * uses the same prefs file.
 */
using UnityEngine;
using Xunit;
using B = SettingsMenu.buttonType;

public class SettingsTests : GameTest
{
    /// <summary>
    /// scene.buttons maps each button type to its SettingsMenu component.
    /// </summary>
    SettingsMenu Button(B type) { return scene.buttons[type]; }

    /// <summary>Clicks a settings button and waits out its 0.3 s guard; returns what it shows.</summary>
    string Click(B type)
    {
        // The 0.32 s wait clears the guard before the next click, and the value text is read
        // afterwards.
        Engine.Click(Button(type).gameObject);
        Engine.Run(0.32f);
        return Button(type).buttonValueText.text;
    }

    /// <summary>
    /// Riding for a second first, then pressing near the top left, then waiting out the guard.
    /// </summary>
    void OpenSettings()
    {
        Hold(KeyCode.UpArrow, 1f);
        Press(0.2f, 0.9f);
        Engine.Run(0.32f);
    }

    [Fact]
    public void TopLeftPressOpensTheMenuAndEachButtonAppliesItsValue()
    {
        StartRiding();
        OpenSettings();
        Assert.True(scene.settingsMenuObject.activeSelf);
        Assert.True(player.freezeControls);

        // The frame-rate button flips between 30 and 60, and each click sets
        // Application.targetFrameRate.
        Assert.Equal("30", Click(B.fps));
        Assert.Equal(30, Application.targetFrameRate);
        // A second click within 0.3 s is ignored.
        Engine.Click(Button(B.fps).gameObject);
        Engine.Step();
        // The click before the step flipped the rate back to 60; this one comes within the guard,
        // so the rate stays 60.
        Engine.Click(Button(B.fps).gameObject);
        Assert.Equal("60", Button(B.fps).buttonValueText.text);
        Assert.Equal(60, Application.targetFrameRate);
        Engine.Run(0.32f);

        // The quality button switches the camera rig's textPos on and off.
        Assert.Equal("ON", Click(B.quality));
        Assert.True(scene.camRig.textPos.activeSelf);
        Assert.Equal("OFF", Click(B.quality));
        Assert.False(scene.camRig.textPos.activeSelf);

        Light sun = scene.timeOfDay.sunLight;
        // Shadows cycle HIGH, NONE, LOW, MEDIUM and back to HIGH; HIGH means hard shadows at
        // VeryHigh resolution.
        Assert.Equal("HIGH", Button(B.shadows).buttonValueText.text);
        Assert.Equal("NONE", Click(B.shadows));
        Assert.Equal(LightShadows.None, sun.shadows);
        Assert.Equal("LOW", Click(B.shadows));
        Assert.Equal(UnityEngine.Rendering.LightShadowResolution.Low, sun.shadowResolution);
        Assert.Equal("MEDIUM", Click(B.shadows));
        Assert.Equal(UnityEngine.Rendering.LightShadowResolution.Medium, sun.shadowResolution);
        Assert.Equal("HIGH", Click(B.shadows));
        Assert.Equal(LightShadows.Hard, sun.shadows);
        Assert.Equal(UnityEngine.Rendering.LightShadowResolution.VeryHigh, sun.shadowResolution);

        Assert.Equal("OFF", Click(B.music));
        Assert.False(scene.music.activeSelf);
        Assert.Equal("ON", Click(B.music));
        Assert.True(scene.music.activeSelf);
        Assert.Equal("OFF", Click(B.sfx));
        Assert.True(player._sfx.disableSFX);

        Camera cam = scene.camRig.cam.GetComponent<Camera>();
        Assert.Equal("90", Button(B.fov).buttonValueText.text);
        // The field of view starts at 90 and steps by 10 up to 130, then wraps to 60.
        foreach (string fov in new[] { "100", "110", "120", "130", "60" })
        {
            Assert.Equal(fov, Click(B.fov));
            Assert.Equal(int.Parse(fov), cam.fieldOfView);
        }

        Click(B.closeMenu);
        Assert.False(scene.settingsMenuObject.activeSelf);
        Assert.False(player.freezeControls);
        // Closing the menu writes saveData.saveString to PlayerPrefs.
        Assert.Equal(scene.saveData.saveString, PlayerPrefs.GetString("alleycatPrefs"));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void BikeButtonsShowOnTheNextFixedStepAndOverlaysHide()
    {
        StartRiding();
        OpenSettings();
        // One click each moves frame, paint and handlebar to the next entry, wrapping at the
        // array's end; frame 2 of 3 meshes goes to 0.
        int frame = player.whichFrame, paint = player.thisPaintColor, bar = player.whichHandlebar;
        Click(B.frame);
        Click(B.colour);
        Click(B.handlebar);
        Assert.Same(player.frameMeshes[(frame + 1) % player.frameMeshes.Length], player._frame.mesh);
        Assert.Equal(scene.colours.bikeColours[(paint + 1) % scene.colours.bikeColours.Length], player.bikePaintMat.color);
        Assert.Same(player.handlbarMeshes[(bar + 1) % player.handlbarMeshes.Length], player.handlebarRotation.GetComponent<MeshFilter>().mesh);

        // Step the front wheel until its index passes the mesh count: the black wheel shows.
        while (player.whichFront != player.frontWheels.Length) Click(B.wheelFront);
        // Once whichFront equals the mesh count, the black front wheel shows with mesh 0 and the
        // normal front wheel hides.
        Assert.True(player._frontBlack.activeSelf);
        Assert.False(player._front.activeSelf);
        Assert.Same(player.frontWheels[0], player._frontBlack.GetComponent<MeshFilter>().mesh);
        int back = player.whichBack;
        Click(B.wheelBack);
        // The back index runs over twice the mesh count and picks its mesh by index mod count;
        // with 3 meshes, index 4 shows mesh 1.
        Assert.Equal((back + 1) % (2 * player.backWheels.Length), player.whichBack);
        Assert.Same(player.backWheels[player.whichBack % player.backWheels.Length], player._back.GetComponent<MeshFilter>().mesh);

        int[] before = { player.whichFrame, player.thisPaintColor, player.whichHandlebar, player.whichFront, player.whichBack };
        // Randomize must change at least one of the five indices, and the frame mesh must match
        // the new frame index.
        Click(B.randomize);
        Assert.NotEqual(before, new[] { player.whichFrame, player.thisPaintColor, player.whichHandlebar, player.whichFront, player.whichBack });
        Assert.Same(player.frameMeshes[player.whichFrame], player._frame.mesh);

        // setDefaults shows its fill graphic; showInstructions shows the instructions and hides
        // the button's parent.
        Click(B.setDefaults);
        Assert.True(Button(B.setDefaults).fillGraphic.activeSelf);
        Click(B.showInstructions);
        Assert.True(scene.instructions.activeSelf);
        Assert.False(Button(B.showInstructions).transform.parent.gameObject.activeSelf);

        // ClickToHide: a press right away is ignored, one after 0.15 s hides the instructions.
        scene.instructions.SetActive(false);
        // Switching off and on restarts the 0.15 s wait, so the immediate press is ignored and a
        // later one hides the instructions.
        scene.instructions.SetActive(true);
        Press(0.5f, 0.5f);
        Assert.True(scene.instructions.activeSelf);
        Engine.Run(0.15f);
        Press(0.5f, 0.5f);
        Assert.False(scene.instructions.activeSelf);

        bool map = scene.camRig.bigMap.activeSelf;
        // Each click on the map toggle flips the big map.
        Engine.Click(scene.mapToggle);
        Assert.Equal(!map, scene.camRig.bigMap.activeSelf);
        Engine.Click(scene.mapToggle);
        Assert.Equal(map, scene.camRig.bigMap.activeSelf);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void SettingsAreSavedOnQuitAndReadBackInTheNextRun()
    {
        StartRiding();
        // No saved key: nothing is loaded, and a quit within 5 s of play saves nothing.
        Assert.Equal(90, scene.camRig.cam.GetComponent<Camera>().fieldOfView);
        // Quitting within 5 s of play writes no key.
        Engine.Quit();
        Assert.False(PlayerPrefs.HasKey("alleycatPrefs"));

        OpenSettings();
        Click(B.fps); Click(B.shadows); Click(B.fov); Click(B.music); Click(B.quality);
        // Runs until Time.time is 5.1 s, so the next quit is late enough to save.
        Engine.Run(5f - Time.time + 0.1f);
        Engine.Quit();
        // The exact string saved after these five clicks from the defaults.
        Assert.Equal("1_0_100_OFF_ON_ON", PlayerPrefs.GetString("alleycatPrefs"));

        // A new start with the same prefs file must read back every saved value, both in the
        // button texts and in the camera, music, text and shadow settings.
        StartGame();
        Assert.Equal(100, scene.camRig.cam.GetComponent<Camera>().fieldOfView);
        Assert.False(scene.settingsMenuObject.activeSelf);
        Assert.Equal("30", Button(B.fps).buttonValueText.text);
        Assert.Equal("NONE", Button(B.shadows).buttonValueText.text);
        Assert.Equal("100", Button(B.fov).buttonValueText.text);
        Assert.Equal("OFF", Button(B.music).buttonValueText.text);
        Assert.Equal("ON", Button(B.sfx).buttonValueText.text);
        Assert.False(scene.music.activeSelf);
        Assert.True(scene.camRig.textPos.activeSelf);
        Assert.Equal(LightShadows.None, scene.timeOfDay.sunLight.shadows);
        Assert.Empty(Engine.exceptions);
    }
}
