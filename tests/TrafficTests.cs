/*
 * Tests AI traffic driven by AutoVehicle: following GoalData waypoint chains, halting on raycast
 * hits with the rider's sounds, ignoring waypoints after pool reuse, ragdoll strikes, parked-car
 * doors, and pedestrians and the destination turning to the rider. The helpers wait for a
 * vehicle's next cast through lastRaycast and place the rider across its first ray, so the
 * following cast meets the rider. Sound checks count plays by index into the rider's sfx clip
 * list.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TrafficTests : GameTest
{
    RoadPopulator roads { get { return scene.roads; } }
    /// <summary>
    /// Counts every entry in the audio source's played list that matches one of the given clip
    /// indices, so repeated plays are counted each time.
    /// </summary>
    int Played(params int[] clips) { return player._sfx._audioSource.played.Count(c => clips.Any(i => player._sfx.soundClips[i] == c)); }

    /// <summary>
    /// Steps frames until lastRaycast changes, which means the vehicle has cast again.
    /// </summary>
    static void NextRaycast(AutoVehicle v)
    {
        float last = v.lastRaycast;
        while (v.lastRaycast == last) Engine.Step();
    }

    /// <summary>Sets the rider across the vehicle's path, just before its next raycast.</summary>
    void RiderAhead(AutoVehicle v, float distance)
    {
        NextRaycast(v);
        Engine.Run(0.84f);
        Transform ray = v.raycastPoints[0].transform;
        // The rider is turned 90 degrees to the ray so the body lies across it. It is placed
        // distance units along the ray, moved back 0.35 along its own forward and 0.6 down.
        player.transform.rotation = Quaternion.Euler(0, ray.eulerAngles.y + 90, 0);
        player.transform.position = ray.position + ray.forward * distance - player.transform.forward * 0.35f + Vector3.down * 0.6f;
    }

    [Fact]
    public void CarsDriveToTheirWaypointTurnForTheNextAndHaltForTheRider()
    {
        StartRiding();
        AutoVehicle car = roads.spawnedCars[0].GetComponent<AutoVehicle>();
        GameObject first = car.currentTarget;
        Vector3 start = car.transform.position, heading = car.transform.forward;
        // Steps up to 300 frames for the target to change. The new target must be the first
        // waypoint's nextGoal, and the car must have covered more than 1 unit along its starting
        // heading.
        for (int i = 0; i < 300 && car.currentTarget == first; i++) Engine.Step();
        Assert.Same(first.GetComponent<GoalData>().nextGoal, car.currentTarget);
        Assert.True(Vector3.Dot(car.transform.position - start, heading) > 1f);

        Engine.Step();
        float error = Mathf.Abs(car.d);
        Engine.Run(2f);
        // Within 2 s after the turn, the magnitude of d must drop by more than 20 from its value
        // one frame after the switch.
        Assert.True(Mathf.Abs(car.d) < error - 20, car.d + " from " + error);

        RiderAhead(car, 2f);
        NextRaycast(car);
        Assert.True(car.halt);
        // A car halted by the rider plays clip 1 once.
        Assert.Equal(1, Played(1));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void AnyRayMeetingAnObstacleHaltsAndARiderCloseByGetsOneGaspASecond()
    {
        StartRiding();
        AutoVehicle bike = roads.spawnedBikes[0].GetComponent<AutoVehicle>();
        // A second ray, looking down onto the bike's waypoint: a waypoint alone never halts.
        var down = new GameObject("DownRay");
        down.transform.position = bike.currentTarget.transform.position + Vector3.up;
        down.transform.eulerAngles = new Vector3(90, 0, 0);
        bike.raycastPoints = new[] { bike.raycastPoints[0], down };
        NextRaycast(bike);
        Assert.False(bike.halt);

        RiderAhead(bike, 1.2f);
        NextRaycast(bike);
        Assert.True(bike.halt);
        // At 1.2 units the bike plays one of clips 2 or 3, not the car's clip 1.
        Assert.Equal(1, Played(2, 3));
        Assert.Equal(0, Played(1));
        float speed = bike.currentSpeed;
        NextRaycast(bike);
        Assert.True(bike.halt);
        // The cast straight after the first gasp adds no second one, and the bike must have slowed
        // below half its speed or nearly stopped.
        Assert.Equal(1, Played(2, 3));
        Assert.True(bike.currentSpeed < speed * 0.5f || bike.currentSpeed < 0.05f);
        NextRaycast(bike);
        // The cast after that plays the second gasp.
        Assert.Equal(2, Played(2, 3));
    }

    /// <summary>
    /// Moves the vehicle onto the waypoint with its rotation, then steps one frame so it reacts
    /// before the next assert.
    /// </summary>
    void Touch(AutoVehicle v, GameObject waypoint)
    {
        v.transform.position = waypoint.transform.position;
        v.transform.rotation = waypoint.transform.rotation;
        Engine.Step();
    }

    [Fact]
    public void AWaypointOfTheVehiclesOwnTypeSetsTheNextGoalOnceSettled()
    {
        StartRiding();
        AutoVehicle bike = roads.spawnedBikes[0].GetComponent<AutoVehicle>();
        // Picks the nearest active cell that has myTileType under 7, is not the rider's current
        // cell, and does not hold the bike's present target, so touching its waypoints is a real
        // change.
        TrafficNode node = roads.activeCellObjects.OrderBy(n => Vector3.Distance(n.transform.position, player.transform.position))
            .First(n => n.myTileType < 7 && n.myCellIndex != roads.coords && !n.bicycleSpawns.Contains(bike.currentTarget));
        GameObject target = bike.currentTarget;
        Touch(bike, node.vehicleSpawns[0]);
        // A car waypoint leaves a bike's target alone; a bicycle waypoint moves the target on to
        // its nextGoal.
        Assert.Same(target, bike.currentTarget);
        Touch(bike, node.bicycleSpawns[0]);
        Assert.Same(node.bicycleSpawns[0].GetComponent<GoalData>().nextGoal, bike.currentTarget);

        // Re-enabled, as the pool hands it out again, it ignores waypoints for 1.5 s.
        bike.gameObject.SetActive(false);
        bike.gameObject.SetActive(true);
        Touch(bike, node.bicycleSpawns[1]);
        // Inside the 1.5 s the target is bicycleSpawns[1] itself rather than its next goal. After
        // the wait, touching the same waypoint moves the target on to bicycleSpawns[0].
        Assert.Same(node.bicycleSpawns[1], bike.currentTarget);
        Engine.Run(1.5f);
        Touch(bike, node.vehicleSpawns[1]);
        Touch(bike, node.bicycleSpawns[1]);
        Assert.Same(node.bicycleSpawns[0], bike.currentTarget);
    }

    [Fact]
    public void AStrikeRagdollsBikesAndPedestriansButNeverCars()
    {
        StartRiding(5);
        AutoVehicle car = roads.spawnedCars[0].GetComponent<AutoVehicle>(), bike = roads.spawnedBikes[0].GetComponent<AutoVehicle>();
        AutoVehicle human = roads.spawnedHumans[0].GetComponent<AutoVehicle>(), stiff = roads.spawnedCars[1].GetComponent<AutoVehicle>();
        stiff.canRagdoll = false;
        // The second car has canRagdoll cleared before all four vehicles are struck.
        foreach (AutoVehicle v in new[] { car, bike, human, stiff }) v.RagdollStrike();
        Engine.Run(1f);
        Assert.False(car.ragdollMode);
        Assert.True(bike.ragdollMode && bike._ragdollController.ragdollActive);
        Assert.True(human.ragdollMode && human._ragdollController.ragdollActive);
        // The car without canRagdoll is halted and still flagged as ragdollMode, while the first
        // car never enters ragdoll mode.
        Assert.True(stiff.halted);
        Assert.True(stiff.ragdollMode);
    }

    [Fact]
    public void AParkedCarOpensItsDoorForTheRiderAndClosesIt6sLater()
    {
        StartRiding(5);
        // Uses the first active parked vehicle in a cell whose parking group is shown.
        ParkedCar car = roads.activeCellObjects.Where(n => n.parkingGroup.activeSelf).SelectMany(n => n.parkingVehicles)
            .First(g => g.activeInHierarchy).GetComponent<ParkedCar>();
        car.willOpenDoor = true;
        Transform ray = car.raycastPoint.transform;
        player.transform.rotation = car.transform.rotation;
        // Unlike RiderAhead, the rider is aligned with the car and placed 2 units along its ray.
        player.transform.position = ray.position + ray.forward * 2f - player.transform.forward * 0.35f + Vector3.down * 0.6f;
        Engine.Run(0.1f);
        Assert.True(car.doorState);
        Assert.Equal(1, Played(5));
        Engine.Run(0.3f);
        // At 0.4 s the hinge is mid-swing, between 10 and 60 degrees; by 0.8 s it rests at 70.
        Assert.InRange(car.doorHinge.transform.localEulerAngles.y, 10f, 60f);
        Engine.Run(0.4f);
        Assert.Equal(70f, car.doorHinge.transform.localEulerAngles.y, 2);
        // With the rider 20 units away, the door is still open about 5.8 s after it was triggered
        // and shut by about 6.8 s. DeltaAngle maps a reading near 360 to 0.
        player.transform.position += player.transform.forward * 20f;
        Engine.Run(5f);
        Assert.True(car.doorState);
        Engine.Run(1f);
        Assert.False(car.doorState);
        Assert.Equal(0f, Mathf.DeltaAngle(0, car.doorHinge.transform.localEulerAngles.y), 2);
        // Clip 5 is still counted only once, so closing plays no extra clip 5 and the door does
        // not reopen.
        Assert.Equal(1, Played(5));
    }

    [Fact]
    public void PedestriansAndTheDestinationWatchTheRiderOnlyWhenNear()
    {
        StartRiding(5);
        npcController walker = roads.spawnedHumans[0].GetComponent<npcController>();
        // The rider is placed to the walker's right, 1 unit inside payAttentionDist; after one
        // step the looker must aim at the rider within 1 degree.
        player.transform.position = walker.transform.position + walker.transform.right * (walker.payAttentionDist - 1);
        Engine.Step();
        Vector3 toRider = player.transform.position - walker.looker.transform.position;
        Assert.InRange(Vector3.Angle(walker.looker.transform.forward, toRider), 0, 1f);

        // The head turns to a rider beside the turned body, but not to one behind it.
        walker.GetComponent<AutoVehicle>().enabled = false;
        Transform head = walker._ragdoll.headPos.transform;
        walker.transform.eulerAngles = new Vector3(0, 180, 0);
        player.transform.position = walker.transform.position - walker.transform.forward * 3;
        Quaternion still = head.rotation;
        Engine.Step();
        Assert.InRange(Quaternion.Angle(still, head.rotation), 0, 1f);
        player.transform.position = walker.transform.position + walker.transform.right * 3;
        Engine.Run(0.5f);
        // The head aims at a point 1.5 units above the rider's position.
        Vector3 toHead = player.transform.position + new Vector3(0, 1.5f, 0) - head.position;
        Assert.InRange(Vector3.Angle(head.forward, toHead), 0, 1f);
        // CrashedInto turns on the ragdoll by the next frame.
        walker.CrashedInto();
        Engine.Step();
        Assert.True(walker._ragdoll.ragdollActive);

        FacePlayer face = scene.destination.GetComponent<FacePlayer>();
        Vector3 at = face.looker.transform.position;
        player.transform.position = at + new Vector3(4, 3, 4);
        Engine.Step();
        // The offset (4, 3, 4) gives a yaw of atan2(4, 4) = 45 degrees. Pitch stays 0 despite the
        // 3-unit height difference.
        Assert.Equal(45f, face.looker.transform.eulerAngles.y, 1);
        Assert.Equal(0f, face.looker.transform.eulerAngles.x, 3);
        player.transform.position = at + new Vector3(-12, 0, 0);
        Engine.Step();
        // At 12 units away the looker keeps its 45-degree yaw and does not turn to the rider.
        Assert.Equal(45f, face.looker.transform.eulerAngles.y, 1);
    }
}
