/*
 * Checks how the rider crashes and recovers. Space or flipping over, after a start-up grace time,
 * ragdolls the rider, logs a crashed analytics event and later fades in a new city with a fresh
 * avatar, frozen until Continue is tapped. Bodies driven into the rider's front collider show
 * which hits crash: speed, tags and the kind of object decide, and some objects ragdoll too.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

public class CrashTests : GameTest
{
    /// <summary>
    /// Keeps overwriting the match, so it returns the latest event of that name, or null if none
    /// was logged.
    /// </summary>
    static IDictionary<string, object> LastEvent(string name)
    {
        IDictionary<string, object> found = null;
        foreach (var e in AnalyticsEvent.events) if (e.Key == name) found = e.Value;
        return found;
    }

    [Fact]
    public void SpaceCrashesThenScreenOneRespawnsOnANewCity()
    {
        StartRiding();
        Engine.Run(2f);
        int seed = scene.city.randomSeed;
        GameObject avatar = player.currentAvatar;
        RagdollController ragdoll = player._ragdollController;
        string km = player.kmText.text;
        // A 0.02 s hold is one step, enough for the key press to register.
        Hold(KeyCode.Space, 0.02f);
        Assert.True(player.ragdollMode);
        Assert.True(ragdoll.ragdollActive);
        Assert.All(ragdoll._rigidbodies, rb => Assert.False(rb.isKinematic));
        Assert.Equal("Crashed", player.statusText.text);
        var crash = LastEvent("crashed");
        Assert.Equal("CrashButton", crash["crashedInto"]);
        // The logged time since spawn must fall within the last 0.03 s.
        Assert.InRange((float)crash["timeSinceSpawn"], Time.time - player.spawnTime - 0.03f, Time.time - player.spawnTime);
        Assert.Equal(1, player.currentLevel);
        Assert.False(player.settingsMenu.activeSelf || player.pointerArrow.activeSelf || player.menuLineA.activeSelf || player.menuLineB.activeSelf);

        // The fade in must come on between 1.4 s and 1.6 s after the crash.
        Engine.Run(1.4f);
        Assert.False(player.fadeIn.activeSelf);
        Engine.Run(0.2f);
        Assert.True(player.fadeIn.activeSelf);
        Engine.Run(2.2f);
        // A new random seed means a new city was built for the respawn.
        Assert.NotEqual(seed, scene.city.randomSeed);
        Assert.NotSame(avatar, player.currentAvatar);
        Assert.False(player.ragdollMode || player._ragdollController.ragdollActive);
        Assert.Equal("", player.statusText.text);
        Vector3 lot = scene.city.spawnedObjects[scene.city.startingSpawnIndex].transform.position, at = player.transform.position;
        // Compared on x and z only, the rider stands within half a unit of the new starting lot.
        Assert.InRange(Vector3.Distance(new Vector3(lot.x, 0, lot.z), new Vector3(at.x, 0, at.z)), 0, 0.5f);
        Assert.True(player.freezeControls && player.continueButton.activeSelf);
        // The jump to the new start lot is not counted as ridden.
        Engine.Run(1.3f);
        Press(0.5f, 0.3f);
        Engine.Run(0.5f);
        Assert.False(player.freezeControls);
        Assert.Equal(km, player.kmText.text);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void NoCrashInTheGraceTimeButTheSettingsAreSaved()
    {
        StartRiding();
        // Right after starting, space does not crash the rider, but the settings are already saved
        // under alleycatPrefs.
        Hold(KeyCode.Space, 0.02f);
        Assert.False(player.ragdollMode);
        Assert.True(PlayerPrefs.HasKey("alleycatPrefs"));
        Engine.Run(1.5f);
        // Once past the grace time, pitching the rider 85 degrees crashes it as FlippedOver.
        player.transform.eulerAngles = new Vector3(85, 0, 0);
        Engine.Step();
        Assert.True(player.ragdollMode);
        Assert.Equal("FlippedOver", LastEvent("crashed")["crashedInto"]);
    }

    /// <summary>A body of the given half-length moved into the rider's front box in one step, at the given speed.</summary>
    GameObject Hit(GameObject obstacle, float halfLength, float speed)
    {
        // Kept kinematic so MovePosition gives the collider a velocity without physics pushing it
        // back.
        Rigidbody rb = obstacle.GetComponent<Rigidbody>() ?? obstacle.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        // The target puts the body's near face 0.2 units ahead of the front box; at speed 30 it
        // starts 30 × 0.02 = 0.6 units further out and covers that in one step.
        Vector3 target = player.simpleColliderFront.transform.position + player.transform.forward * (0.2f + halfLength);
        obstacle.transform.position = target + player.transform.forward * speed * 0.02f;
        obstacle.transform.rotation = player.transform.rotation;
        Engine.Step();
        rb.MovePosition(target);
        Engine.Step();
        return obstacle;
    }

    static GameObject Crate(string tag)
    {
        var go = new GameObject("Crate");
        if (tag != null) go.tag = tag;
        go.AddComponent<BoxCollider>().size = new Vector3(1, 1, 1);
        return go;
    }

    [Fact]
    public void OnlyAHardHitOnACrashableColliderCrashes()
    {
        StartRiding();
        Engine.Run(2f);
        // At speed 10 a plain crate is too soft, and a NoCrash crate is ignored even at 30.
        Object.Destroy(Hit(Crate(null), 0.5f, 10));
        Object.Destroy(Hit(Crate("NoCrash"), 0.5f, 30));
        player.transform.position += new Vector3(0, 3, 0);
        // With the rider lifted 3 units, even a hit at 30 leaves the rider upright.
        Object.Destroy(Hit(Crate(null), 0.5f, 30));
        Assert.False(player.ragdollMode);
        Engine.Run(1f);

        GameObject bike = Object.Instantiate(scene.roads.bicyclePrefab);
        bike.SetActive(true);
        Hit(bike, 0.9f, 30);
        Assert.True(player.ragdollMode);
        // The event names the object hit; a bicycle goes into ragdoll with the rider, whereas a
        // car below does not.
        Assert.Equal(bike.name, LastEvent("crashed")["crashedInto"]);
        Assert.True(bike.GetComponent<AutoVehicle>().ragdollMode);

        // Starts a new ride so the car hit is tested on a fresh rider.
        StartRiding();
        Engine.Run(2f);
        GameObject car = Object.Instantiate(scene.roads.autoVehiclePrefab);
        car.SetActive(true);
        Hit(car, 2f, 30);
        Assert.Equal(car.name, LastEvent("crashed")["crashedInto"]);
        Assert.False(car.GetComponent<AutoVehicle>().ragdollMode);
    }

    [Fact]
    public void AMustCrashColliderCrashesAtAnySpeedAndRagdollsItsOwner()
    {
        StartRiding();
        Engine.Run(2f);
        GameObject walker = Object.Instantiate(scene.roads.humanPrefab);
        walker.SetActive(true);
        // A person crashes the rider at speed 0; the event names the body collider that was hit,
        // and the walker ragdolls as well.
        Hit(walker, 0.25f, 0);
        Assert.True(player.ragdollMode);
        Assert.Equal("Body", LastEvent("crashed")["crashedInto"]);
        Assert.True(walker.GetComponent<RagdollController>().ragdollActive);
    }
}
