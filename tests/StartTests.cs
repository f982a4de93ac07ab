/*
 * Checks what the start leaves behind and how the start menu closes: the city is built, the rider
 * stands at the starting spawn with frozen controls, and only a low press after a delay starts the
 * ride.
 */
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void StartBuildsTheCityAndWaitsOnTheStartMenu()
    {
        StartGame();
        CityMaker city = scene.city;
        Assert.True(city.mapReady);
        // One spawned object per city cell, with start and destination on different indices; the
        // rider must stand within 0.5 horizontally of the starting spawn.
        Assert.Equal(city.citySize, city.spawnedObjects.Count);
        Assert.NotEqual(city.startingSpawnIndex, city.destinationIndex);
        Vector3 start = city.spawnedObjects[city.startingSpawnIndex].transform.position;
        Assert.InRange(Vector3.Distance(new Vector3(start.x, 0, start.z), new Vector3(player.transform.position.x, 0, player.transform.position.z)), 0, 0.5f);
        Assert.True(player.freezeControls);
        Assert.True(scene.startMenu.activeSelf);
        Assert.NotEmpty(scene.roads.activeCellObjects);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void OnlyALowPressAfterTheDelayClosesTheStartMenu()
    {
        // Only half a second in, a low press is too early and is ignored.
        StartGame(seconds: 0.5f);
        Press(0.5f, 0.3f);
        Assert.True(scene.startMenu.activeSelf);

        // After the delay, a high press at 0.8 of the height is also ignored.
        Engine.Run(1f);
        Press(0.5f, 0.8f);
        Assert.True(scene.startMenu.activeSelf);
        Assert.True(player.freezeControls);

        // A low press closes the menu, unfreezes controls, shows the continue button and enables
        // the music.
        Press(0.5f, 0.3f);
        Assert.False(scene.startMenu.activeSelf);
        Assert.False(player.freezeControls);
        Assert.True(player.continueButton.activeSelf);
        Assert.True(scene.music.GetComponent<AudioSource>().enabled);
    }
}
