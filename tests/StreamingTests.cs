/*
 * Checks how road pieces, traffic and countryside stream around the rider's cell as the rider
 * moves, along with tile culling and the acid-mode fringe. CellPosition maps a grid cell to world
 * space with the grid centred on the origin and cells zScale apart. AssertRoadsAroundRider
 * recomputes from _CityGrid which cells should hold an active piece and compares that with
 * RoadPopulator's lists and pools. The traffic tests tighten caps and despawn distances through
 * configure, then teleport the rider cell by cell.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class StreamingTests : GameTest
{
    RoadPopulator roads { get { return scene.roads; } }

    Vector3 CellPosition(int x, int y)
    {
        CityMaker c = scene.city;
        // With cityWidth 11, cell 5 maps to 0 and cell 0 to -5 × zScale; PutRiderOnMainRoad uses
        // the same x mapping.
        return new Vector3((x - (c.cityWidth - 1) / 2f) * c.zScale, 0.3f, (y - (c.cityWidth - 1) / 2f) * c.zScale);
    }

    /// <summary>
    /// Drops the height so positions compare only on the ground plane.
    /// </summary>
    static Vector2 Flat(Vector3 v) { return new Vector2(v.x, v.z); }

    /// <summary>
    /// Cars, bicycles and humans together, in one list.
    /// </summary>
    List<GameObject> Traffic() { return roads.spawnedCars.Concat(roads.spawnedBikes).Concat(roads.spawnedHumans).ToList(); }

    /// <summary>Each road cell in range has one piece of its type's pool, on its cell, lit as the time of day says.</summary>
    void AssertRoadsAroundRider()
    {
        CityMaker c = scene.city;
        // The square spans 2r+1 cells each way around the rider's cell, clipped at the city's
        // edges.
        int r = roads.roadDrawRadius, expected = 0;
        for (int x = roads.xCell - r; x <= roads.xCell + r; x++)
            for (int y = roads.yCell - r; y <= roads.yCell + r; y++)
            {
                if (x < 0 || y < 0 || x >= c.cityWidth || y >= c.cityWidth) continue;
                int g = c._CityGrid[x + y * c.cityWidth];
                // Only grid values 2, 3, 4 and 8 count as cells that need a piece.
                if (g != 2 && g != 3 && g != 4 && g != 8) continue;
                expected++;
                // Exactly one active node per cell, taken from its tile type's pool, within 0.01
                // of the cell's centre, with street lights matching lightState.
                TrafficNode node = Assert.Single(roads.activeCellObjects, n => n.myCellIndex == new Vector2(x, y));
                Assert.True(node.gameObject.activeSelf);
                Assert.Contains(node.gameObject, roads.roadPiecePools[node.myTileType].poolObjects);
                Assert.InRange(Vector2.Distance(Flat(node.transform.position), Flat(CellPosition(x, y))), 0, 0.01f);
                Assert.Equal(scene.timeOfDay.lightState, node.streetLights.activeSelf);
            }
        Assert.Equal(expected, roads.activeCellObjects.Count);
        // Tile type 0 is skipped; for every other type, the pool's active objects must equal the
        // inner and outer nodes of that type.
        for (int t = 1; t < roads.roadPiecePools.Length; t++)
            Assert.Equal(roads.activeCellObjects.Concat(roads.outerCellObjects).Count(n => n.myTileType == t), roads.roadPiecePools[t].poolObjects.Count(g => g.activeSelf));
    }

    [Fact]
    public void PiecesAndTrafficFollowTheRiderAndFarOutTheFringeGoesAcid()
    {
        StartRiding();
        // The rider's cell is the start lot it stands on.
        TrafficNode under = Assert.Single(roads.activeCellObjects, n => n.myCellIndex == roads.coords);
        // The start lot has tile type 8 and lies within half a cell of the rider.
        Assert.Equal(8, under.myTileType);
        Assert.InRange(Vector2.Distance(Flat(under.transform.position), Flat(player.transform.position)), 0, scene.city.zScale / 2);
        AssertRoadsAroundRider();
        Assert.NotEmpty(roads.spawnedCars);

        Vector2 from = roads.coords;
        // Jumping 4 cells in x and 3 in y with dayTime 0.5; after 1.1 s the coordinates follow and
        // the street lights are off.
        player.transform.position = CellPosition(roads.xCell + 4, roads.yCell + 3);
        scene.timeOfDay.dayTime = 0.5f;
        Engine.Run(1.1f);
        Assert.Equal(from + new Vector2(4, 3), roads.coords);
        Assert.False(scene.timeOfDay.lightState);
        AssertRoadsAroundRider();
        // Cells more than 1 left or 2 below the old cell must have been released.
        Assert.DoesNotContain(roads.activeCellObjects, n => n.myCellIndex.x < from.x - 1 || n.myCellIndex.y < from.y - 2);

        // Past the city's edge the countryside is drawn; far out the glowing fringe turns acid mode on.
        Camera cam = scene.camRig.cam.GetComponent<Camera>();
        // Cell -2 lies outside the city, where countryside cells are spawned instead.
        player.transform.position = CellPosition(-2, roads.yCell);
        Engine.Run(0.5f);
        Assert.NotEmpty(scene.countryside._spawnedCells);
        Assert.False(scene.countryside.inVrFringes);
        // Three cells past vrBiomeStartDistance the fringe turns on acid mode, a 50 far clip and
        // 0.045 fog; back at -2 all of it is undone.
        player.transform.position = CellPosition(-scene.countryside.vrBiomeStartDistance - 3, roads.yCell);
        Engine.Run(0.5f);
        Assert.True(scene.countryside.inVrFringes);
        Assert.True(player.acidMode.activeSelf);
        Assert.Equal(50f, cam.farClipPlane);
        Assert.Equal(0.045f, RenderSettings.fogDensity);
        player.transform.position = CellPosition(-2, roads.yCell);
        Engine.Run(0.5f);
        Assert.False(scene.countryside.inVrFringes);
        Assert.False(player.acidMode.activeSelf);
        Assert.NotEqual(50f, cam.farClipPlane);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TrafficSpawnsAtSpawnPointsUnderTheCapsAndNeverOnTheRidersCellOrALot()
    {
        // Caps of 2 cars, 1 bike and 1 human, with a far despawn distance so spawned traffic
        // stays.
        StartRiding(3, s => { s.roads.maxVehicles = 2; s.roads.maxBicycles = 1; s.roads.maxHumans = 1; s.roads.carDespawnDistance = 1000f; });
        int spawned = 0, most = 0;
        for (int step = 0; step < 8; step++)
        {
            var before = Traffic();
            // Each step moves one cell in x and alternates y, bringing new cells into range so
            // spawning can run every step.
            player.transform.position = CellPosition(roads.xCell + 1, roads.yCell + (step % 2));
            Engine.Step();
            foreach (GameObject v in Traffic().Except(before))
            {
                spawned++;
                var a = v.GetComponent<AutoVehicle>();
                // A new vehicle must sit on exactly one node's spawn point for its type, one unit
                // above it and aimed at that point's nextGoal, on a cell other than the rider's
                // and with tile type 1 to 6, which rules out type 8 lots.
                var node = Assert.Single(roads.activeCellObjects, n => Spawns(n, a.myAiType).Any(p => Flat(p.transform.position) == Flat(v.transform.position)));
                GameObject point = Spawns(node, a.myAiType).First(p => Flat(p.transform.position) == Flat(v.transform.position));
                Assert.Equal(point.transform.position.y + 1, v.transform.position.y, 3);
                Assert.Same(point.GetComponent<GoalData>().nextGoal, a.currentTarget);
                Assert.NotEqual(roads.coords, node.myCellIndex);
                Assert.InRange(node.myTileType, 1, 6);
            }
            most = Mathf.Max(most, roads.spawnedCars.Count);
            Assert.InRange(roads.spawnedCars.Count, 0, 2);
            Assert.InRange(roads.spawnedBikes.Count, 0, 1);
            Assert.InRange(roads.spawnedHumans.Count, 0, 1);
        }
        // Across the 8 steps more than three vehicles spawn, and the car count reaches its cap of
        // 2 but never passes it.
        Assert.True(spawned > 3);
        Assert.Equal(2, most);
    }

    static GameObject[] Spawns(TrafficNode n, AutoVehicle.aiType type)
    {
        // Any type other than car or bicycle uses the human spawn points.
        return type == AutoVehicle.aiType.car ? n.vehicleSpawns : type == AutoVehicle.aiType.bicycle ? n.bicycleSpawns : n.humanSpawns;
    }

    [Fact]
    public void CullingShowsTheTileAheadAndHidesTheOneBehindWhereverTheRiderFaces()
    {
        StartGame();
        WorldTile tile = scene.city.spawnedObjects.First(t => t != null);
        // Facing -x with the distance check too; then facing -z, where the view cone crosses 180/-180.
        foreach (var (yaw, dx, dy, withDistance) in new[] { (270f, -3, 0, true), (180f, 0, -3, false) })
        {
            // The tile goes 3 cells ahead for side 1 or behind for -1; yaw 270 faces -x and yaw
            // 180 faces -z, and only the tile ahead keeps its renderer on.
            tile.useFrustrumCulling = true;
            tile.useDistanceCulling = withDistance;
            player.transform.eulerAngles = new Vector3(0, yaw, 0);
            foreach (int side in new[] { 1, -1 })
            {
                tile.myXvalue = (int)roads.coords.x + dx * side;
                tile.myYvalue = (int)roads.coords.y + dy * side;
                tile.UpdateCulling();
                Assert.Equal(side == 1, tile._meshRenderer.enabled);
            }
        }
    }

    [Fact]
    public void WithPoolsOffARefreshGivesTheTrafficAFreshContainer()
    {
        // With pools off, a refresh must still respawn traffic, and each vehicle must have a
        // parent object that still exists.
        StartRiding(3, s => s.roads.useObjectPools = false);
        roads.RefreshRoadSystem();
        Engine.Run(1f);
        Assert.NotEmpty(Traffic());
        Assert.All(Traffic(), v => Assert.True(v && v.transform.parent.gameObject));
    }

    [Fact]
    public void TrafficOutOfRangeOrTooFarGoesBackToItsPool()
    {
        StartRiding(3, s => s.roads.carDespawnDistance = 1000f);
        var first = Traffic();
        // After a 7-cell jump, every vehicle's x cell lies within the draw radius of the rider's;
        // some old vehicles stay and the rest go inactive.
        player.transform.position = CellPosition(roads.xCell + 7, roads.yCell);
        Engine.Run(0.2f);
        int r = roads.roadDrawRadius;
        Assert.All(Traffic(), v => Assert.InRange(v.GetComponent<AutoVehicle>().xCell - roads.xCell, -r, r));
        Assert.Contains(first, v => Traffic().Contains(v));
        Assert.All(first.Except(Traffic()), v => Assert.False(v.activeSelf));
        Assert.Contains(first, v => !v.activeSelf);

        var kept = Traffic();
        // Lowering the despawn distance to 25 sends vehicles farther away back inactive, and every
        // one left is within 25 of the rider.
        roads.carDespawnDistance = 25f;
        Engine.Run(0.2f);
        Assert.All(Traffic(), v => Assert.InRange(Vector3.Distance(v.transform.position, player.transform.position), 0, 25f));
        Assert.Contains(kept, v => !v.activeSelf);
        Assert.All(kept.Except(Traffic()), v => Assert.False(v.activeSelf));
    }
}
