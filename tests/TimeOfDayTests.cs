/*
 * Checks that a day-time value drives the sun, sky, fog, materials, bike lights and street lights,
 * and that the clock advances, wraps and is reset by a story section. Each test starts a ride,
 * writes scene.timeOfDay.dayTime, steps the engine so the change is applied, and only then
 * asserts. Each ends by requiring Engine.exceptions to be empty.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TimeOfDayTests : GameTest
{
    /// <summary>
    /// Counts active traffic cells whose street-light object is in the given state; the truthiness
    /// checks skip missing cells and cells without lights.
    /// </summary>
    int StreetLightsOn(bool on)
    {
        return scene.roads.activeCellObjects.Count(n => n && n.streetLights && n.streetLights.activeSelf == on);
    }

    /// <summary>Sets the time of day and steps the frame that applies it.</summary>
    void SetTime(float dayTime)
    {
        scene.timeOfDay.dayTime = dayTime;
        Engine.Step();
    }

    [Fact]
    public void DayTimeSetsTheSunSkyAndLightsOnTheNextFrame()
    {
        StartRiding();
        TimeOfDay tod = scene.timeOfDay;
        Light sun = tod.sunLight;
        // One time before 0.5 and one after, where the expected tilt and shadow strength switch.
        foreach (float t in new[] { 0.4f, 0.9f })
        {
            SetTime(t);
            float tilt = t > 0.5f ? -0.5f : 0;
            // After 0.5 the expected angle gains half a turn: 0.9 gives (0.9 + 0.5) * 360 = 504
            // degrees, the same orientation as 144. Quaternion.Angle compares orientations, so
            // whole turns make no difference.
            Assert.InRange(Quaternion.Angle(Quaternion.Euler((t - tilt) * 360, -40, 0), tod.transform.localRotation), 0, 0.1f);
            Assert.Equal(t > 0.5f ? 0.2f : 0.6f, sun.shadowStrength);
            Assert.Equal(tod.lightColour.Evaluate(t), sun.color);
            // Intensity is interpolated between minLight and maxLight by the red channel of the
            // brightness gradient.
            Assert.Equal(Mathf.Lerp(tod.minLight, tod.maxLight, tod.lightBrightness.Evaluate(t).r), sun.intensity);
            Assert.Equal(tod.skyColour.Evaluate(t), tod.cam.backgroundColor);
            Assert.Equal(tod.environmentColour.Evaluate(t), RenderSettings.ambientLight);
            Assert.Equal(tod.fogColor.Evaluate(t), RenderSettings.fogColor);
            Assert.Equal(tod.streetlightColour.Evaluate(t), tod.mainMaterial.GetColor("_EmissionColor"));
            Assert.Equal(tod.cloudCol.Evaluate(t), tod.cloudMat.GetColor("_TintColor"));

            // Night is the red channel of the bikeLightActive gradient above 0.5; the light state
            // and both bike lights must agree with it.
            bool night = tod.bikeLightActive.Evaluate(t).r > 0.5f;
            Assert.Equal(night, tod.lightState);
            Assert.Equal(night, player._ragdollController.frontBikeLight.activeSelf);
            Assert.Equal(night, player._ragdollController.rearBikeLight.activeSelf);
            // Street lights switch on their own interval, so this waits one interval of the first
            // cell plus 0.05 s. Afterwards no cell may be in the opposite state, and at least one
            // must match.
            Engine.Run(scene.roads.activeCellObjects[0].checkLightInterval + 0.05f);
            Assert.Equal(0, StreetLightsOn(!night));
            Assert.NotEqual(0, StreetLightsOn(night));
        }
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void ClockAdvancesAndWrapsAcidFogVehicleLightsAndStorySections()
    {
        StartRiding();
        TimeOfDay tod = scene.timeOfDay;
        // A new ride starts at day time 0.064.
        Assert.Equal(0.064f, tod.dayTime);

        // Vehicles' night lights follow within 3 s.
        SetTime(0.4f);
        Engine.Run(3f);
        // Only cars active after the 3 s are checked; at 0.4 none of them may show night lights.
        var cars = scene.roads.spawnedCars.Where(c => c.activeInHierarchy).Select(c => c.GetComponent<AutoVehicle>()).ToList();
        Assert.NotEmpty(cars);
        Assert.All(cars, c => Assert.False(c.nightLights.activeSelf));
        SetTime(0.95f);
        Engine.Run(3f);
        // The list is filtered again because cars can be deactivated during the next 3 s.
        Assert.All(cars.Where(c => c.gameObject.activeInHierarchy), c => Assert.True(c.nightLights.activeSelf));

        // In acid mode the fog takes the acid colour.
        player.ToggleAcidMode(true);
        SetTime(0.3f);
        // In acid mode the fog ignores the gradient.
        Assert.Equal(tod.acidFogCol, RenderSettings.fogColor);
        player.ToggleAcidMode(false);
        SetTime(0.2f);
        Assert.Equal(tod.fogColor.Evaluate(0.2f), RenderSettings.fogColor);

        // Auto advance: 0.002 a second, wrapping at 1.
        tod.autoAdvanceTime = true;
        tod.dayTime = 0.999f;
        Engine.Run(1f);
        // Worked example: 0.999 + 0.002 * 1 s = 1.001, which wraps to 0.001; the range leaves room
        // for frame timing.
        Assert.InRange(tod.dayTime, 0.0005f, 0.0015f);
        Assert.Equal(tod.skyColour.Evaluate(tod.dayTime), tod.cam.backgroundColor);

        // Reaching the first checkpoint shows section 2, at its time of day.
        player.transform.position = scene.destination.transform.position;
        // Putting the rider on the destination switches to level 2. That stops auto advance and
        // sets that section's day time, and the sky colour follows within the same 0.1 s.
        Engine.Run(0.1f);
        Assert.Equal(2, player.currentLevel);
        Assert.False(tod.autoAdvanceTime);
        Assert.Equal(0.085f, tod.dayTime);
        Assert.Equal(tod.skyColour.Evaluate(0.085f), tod.cam.backgroundColor);
        Assert.Empty(Engine.exceptions);
    }
}
