/*
 * Streams road pieces, parked cars, moving cars, bicycles and pedestrians into a square of grid
 * cells around the player, and removes them again as the player moves. Each Update turns the
 * player's position into a cell; when that cell changes, GenerateRoads builds the set of road
 * cells inside the square, asks CreateRoad for each missing piece, and prunes pieces that left the
 * square. CreateRoad places the piece and may also spawn traffic on it. The spawned lists are then
 * trimmed by grid and world distance. The tracking lists (activeCells and its object list,
 * outerCells and its object list, and the three spawned lists) are shared by every method and must
 * stay in step with the objects in the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Uses pools or plain Instantiate/Destroy according to useObjectPools, and parents everything
/// under two child containers it creates itself.
/// </summary>
public class RoadPopulator : MonoBehaviour
{
    public OutsideWorldCells _outerWorld;
    /// <summary>
    /// Chooses pool Spawn/DeSpawn over Instantiate/Destroy in every create and remove path, so it
    /// should not be switched while objects from the other mode are still live.
    /// </summary>
    public bool useObjectPools = true;
    public ObjectPool carPool;
    public ObjectPool bikePool;
    public ObjectPool humanPool;
    /// <summary>
    /// Indexed by road type number, as prefabs is, so slot N must hold the piece for type N; types
    /// 0 to 8 occur in CreateRoad.
    /// </summary>
    public ObjectPool[] roadPiecePools;

    public GameObject[] prefabs;
    public GameObject autoVehiclePrefab;
    public GameObject bicyclePrefab;
    public GameObject humanPrefab;

    public bool generateOuterTraffic = true;
    /// <summary>
    /// A cap of 0 skips car placement altogether; otherwise CreateRoad stops adding cars once
    /// spawnedCars reaches this count.
    /// </summary>
    public int maxVehicles = 1;
    [Space]
    public int activeVehicles;
    /// <summary>
    /// Every car placed by CreateRoad is added here; DespawnCar and ResetSpawnedCars are the only
    /// places that take them out.
    /// </summary>
    public List<GameObject> spawnedCars = new List<GameObject>();
    public int maxBicycles = 1;
    [Space]
    public int activeBicycles;
    public List<GameObject> spawnedBikes = new List<GameObject>();
    public int maxHumans = 1;
    [Space]
    public int activeHumans;
    public List<GameObject> spawnedHumans = new List<GameObject>();

    [Space]
    public CityMaker _cityMaker;
    public PlayerController player;

    /// <summary>
    /// Player's grid column, recomputed every Update; it is the centre of the square that
    /// GenerateRoads fills.
    /// </summary>
    public int xCell;
    public int yCell;
    /// <summary>
    /// Flat index of the player's cell, xCell + yCell * cityWidth; CreateRoad spawns no traffic on
    /// the piece with this index.
    /// </summary>
    public int currentCell;
    public bool centerGrid;
    /// <summary>
    /// Compared with lastCoords each frame so roads are only regenerated when the player crosses
    /// into another cell.
    /// </summary>
    public Vector2 coords;
    Vector2 lastCoords;
    /// <summary>
    /// Subtracted from the computed cell in Update, shifting the whole square by this many cells.
    /// </summary>
    public int xOfst = 1;
    public int yOfst = 1;

    /// <summary>
    /// Rebuilt by every GenerateRoads call as the set of inner road cells that should exist; pieces
    /// whose cell is not in it are removed.
    /// </summary>
    public List<Vector2> newCells = new List<Vector2>();
    public List<Vector2> outerNewCells = new List<Vector2>();
    GameObject _DrawnRoads;
    GameObject _SpawnedCars;
    /// <summary>
    /// Cells that currently have a piece; kept parallel to activeCellObjects and checked so a cell
    /// is never built twice.
    /// </summary>
    public List<Vector2> activeCells = new List<Vector2>();

    /// <summary>
    /// Same role as activeCells, for pieces outside the city bounds, keyed by their raw, possibly
    /// negative, coordinates.
    /// </summary>
    public List<Vector2> outerCells = new List<Vector2>();
    public List<TrafficNode> activeCellObjects = new List<TrafficNode>();
    public List<TrafficNode> outerCellObjects = new List<TrafficNode>();

    public int distributionTicks;
    /// <summary>
    /// Half-width of the square in cells; 5 gives an 11 by 11 square of 121 cells centred on the
    /// player.
    /// </summary>
    public int roadDrawRadius = 5;

    /// <summary>
    /// World-unit distance from the player beyond which Update despawns a car, bike or pedestrian
    /// even if its cell is still in range.
    /// </summary>
    public float carDespawnDistance = 10f;
    public float carScale = 1f;
    /// <summary>
    /// One-shot flag; Update regenerates roads once and clears it.
    /// </summary>
    public bool updateGrid;
    public bool offsetArray;
    public TimeOfDay _timeOfDay;
    /// <summary>
    /// One-shot flag; Update clears it and starts RefreshRoadSystem.
    /// </summary>
    public bool forceRefresh;
    // Start is called before the first frame update
    void Start()
    {
        // Creates the two container objects before the first GenerateRoads call needs them.
        ResetSpawnedCars();
    }


    /// <summary>
    /// Runs as a coroutine so the reset and the rebuild happen on later physics steps, not inside
    /// the caller's frame.
    /// </summary>
    public void RefreshRoadSystem()
    {
        StartCoroutine(DelayedRefresh());
    }

    /// <summary>
    /// Waits three fixed steps, clears everything, waits two more, then rebuilds; because the reset
    /// empties activeCells, GenerateRoads treats every cell in range as new.
    /// </summary>
    IEnumerator DelayedRefresh()
    {
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        ResetSpawnedCars();
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        GenerateRoads();
    }
    /// <summary>
    /// Releases every tracked traffic object and road piece, ensures both containers exist under
    /// this object, and empties all tracking lists.
    /// </summary>
    public void ResetSpawnedCars()
    {
        if (useObjectPools)
        {
            for (int i = 0; i < spawnedCars.Count; i++)
            {
                // Objects in ragdoll mode go through DeleteObject rather than back into the pool;
                // the same split is used by the three Despawn methods.
                if (spawnedCars[i].GetComponent<AutoVehicle>().ragdollMode)
                    carPool.DeleteObject(spawnedCars[i]);
                else
                    carPool.DeSpawn(spawnedCars[i]);
            }
            for (int i = 0; i < spawnedBikes.Count; i++)
            {
                if (spawnedBikes[i].GetComponent<AutoVehicle>().ragdollMode)
                    bikePool.DeleteObject(spawnedBikes[i]);
                else
                    bikePool.DeSpawn(spawnedBikes[i]);
            }
            for (int i = 0; i < spawnedHumans.Count; i++)
            {
                if (spawnedHumans[i].GetComponent<AutoVehicle>().ragdollMode)
                    humanPool.DeleteObject(spawnedHumans[i]);
                else
                    humanPool.DeSpawn(spawnedHumans[i]);
            }
           // Road pieces are returned through the pool recorded on their own TrafficNode, since
           // pieces of different types come from different pools.
           for (int i = 0; i < activeCellObjects.Count; i++)
            {
                activeCellObjects[i].myPool.DeSpawn(activeCellObjects[i].gameObject);
            }
           for (int i = 0; i < outerCellObjects.Count; i++)
            {
                outerCellObjects[i].myPool.DeSpawn(outerCellObjects[i].gameObject);
            }
          
        }
        else
        {
            // Destroy is deferred, so the references are cleared by hand to get fresh containers
            // below.
            if (_DrawnRoads)
            {
                Destroy(_DrawnRoads);
                _DrawnRoads = null;
            }
            if (_SpawnedCars)
            {
                Destroy(_SpawnedCars);
                _SpawnedCars = null;
            }
        }
        // In pool mode the containers are kept, so these only create them the first time or after
        // the destroy branch above.
        if (_DrawnRoads == null)
        {
            _DrawnRoads = new GameObject("_DrawnRoads");
        }
        if (_SpawnedCars == null)
        {
            _SpawnedCars = new GameObject("_SpawnedCars");
        }
        // Re-parenting and resetting the local transform keeps the containers at this object's
        // origin, which CreateRoad relies on when it sets local positions.
        _DrawnRoads.transform.parent = this.gameObject.transform;
        _DrawnRoads.transform.localPosition = Vector3.zero;
        _DrawnRoads.transform.localScale = Vector3.one;
        _SpawnedCars.transform.parent = this.gameObject.transform;
        _SpawnedCars.transform.localPosition = Vector3.zero;
        _SpawnedCars.transform.localScale = Vector3.one;

        // Clearing these lists without touching scene objects means the next GenerateRoads
        // rebuilds every cell from scratch.
        activeCells.Clear();
        outerCells.Clear();
        activeCellObjects.Clear();
        outerCellObjects.Clear();

        spawnedCars.Clear();
        spawnedBikes.Clear();
        spawnedHumans.Clear();
    }

    /// <summary>
    /// Runs in three passes: build the target cell sets, create pieces for target cells not yet
    /// built, then remove built pieces that fell out of the target sets.
    /// </summary>
    public void GenerateRoads()
    {
        // Nothing is built until the city grid exists, because every pass below reads it.
        if (!_cityMaker.mapReady)
        {
            return;
        }
        if (_DrawnRoads == null)
        {
            _DrawnRoads = new GameObject("_DrawnRoads");
            _DrawnRoads.transform.parent = this.gameObject.transform;
            _DrawnRoads.transform.localPosition = Vector3.zero;
        }



        // Square side and cell count; with roadDrawRadius 5 this is 11 and 121, and index i maps
        // to offset (i % 11 - 5, i / 11 - 5), so i = 0 is (-5, -5) and i = 60 is the centre (0,
        // 0).
        int doubleRadius = roadDrawRadius * 2 + 1;
        int arrayLength = doubleRadius * doubleRadius;

        newCells.Clear();
        outerNewCells.Clear();
        // First pass only records which cells should hold a piece; nothing is created here.
        for (int i = 0; i < arrayLength; i++)
        {
            //get offsetted x & y coordinates. 
            int xIndex = (i % doubleRadius) - roadDrawRadius;
            int yIndex = (i / doubleRadius) - roadDrawRadius;
            int xLoc = xCell + xIndex;
            int yLoc = yCell + yIndex;
            // Both axes are checked against cityWidth, so the grid is treated as square here.
            if (xLoc >= 0 && xLoc < _cityMaker.cityWidth && yLoc >= 0 && yLoc < _cityMaker.cityWidth)
            {
                int cellIndex = xLoc + yLoc * _cityMaker.cityWidth;
                if (cellIndex >= 0 && cellIndex < _cityMaker.citySize)
                {
                    // Only cells whose grid value is one of these four count as roads.
                    if (_cityMaker._CityGrid[cellIndex] == 2 || _cityMaker._CityGrid[cellIndex] == 3 || _cityMaker._CityGrid[cellIndex] == 4 || _cityMaker._CityGrid[cellIndex] == 8)
                    {
                        newCells.Add(new Vector2(xLoc, yLoc));
                    }
                }
            }
            else
            {
                // Cells outside the city are looked up in the outer world instead; only the listed
                // tile ids from the x component are kept.
                if (xLoc < 0 || xLoc >= _cityMaker.cityWidth || yLoc < 0 || yLoc >= _cityMaker.cityWidth)
                {
                    Vector2 outsideCell = _cityMaker._outsideCells._GetMesh(xLoc, yLoc);
                    int outerTileId = (int)outsideCell.x;
                    if (outerTileId == 26 || outerTileId == 20 || outerTileId == 13 || outerTileId == 6 || outerTileId == 27 || outerTileId == 21 || outerTileId == 14 || outerTileId == 7)
                    {
                        outerNewCells.Add(new Vector2(xLoc, yLoc));
                    }
                }
            }
        }

        // Second pass creates pieces; it repeats the same offset arithmetic so gridIndex i can be
        // handed to CreateRoad.
        for (int i = 0; i < arrayLength; i++)
        {
            //get offsetted x & y coordinates. 
            int xIndex = (i % doubleRadius) - roadDrawRadius;
            int yIndex = (i / doubleRadius) - roadDrawRadius;
            int cellIndex = ((xCell + xIndex) + (yCell + yIndex) * _cityMaker.cityWidth);
            int xLoc = xCell + xIndex;
            int yLoc = yCell + yIndex;

            if (xLoc >= 0 && xLoc < _cityMaker.cityWidth && yLoc >= 0 && yLoc < _cityMaker.cityWidth)
            {
                if (_cityMaker._CityGrid[cellIndex] == 2 || _cityMaker._CityGrid[cellIndex] == 3 || _cityMaker._CityGrid[cellIndex] == 4 || _cityMaker._CityGrid[cellIndex] == 8)
                {
                    // Skips cells that already have a piece, which is what lets GenerateRoads run
                    // every cell change without duplicating roads.
                    if (!activeCells.Contains(new Vector2(xCell + xIndex, yCell + yIndex)))
                    {
                        if (xCell + xIndex >= 0 && xCell + xIndex < _cityMaker.cityWidth && yCell + yIndex >= 0 && yCell + yIndex < _cityMaker.cityWidth)
                        {
                            Vector2 roadCoords = new Vector2(xCell + xIndex, yCell + yIndex);
                            CreateRoad(roadCoords, false, i, 0, 0);
                        }
                    }
                }

            }
            if (xLoc < 0 || xLoc >= _cityMaker.cityWidth || yLoc < 0 || yLoc >= _cityMaker.cityWidth)
            {
                Vector2 outsideCell = new Vector2(xCell + xIndex, yCell + yIndex);
                if (!outerCells.Contains(outsideCell))
                {
                    int outerRoadType = 0;
                    int outerRoadRot = 0;
                    // Outer road type and rotation come from the drawn-cell list and its parallel
                    // cellData list; a cell that was never drawn keeps type 0 and gets no piece.
                    if (_cityMaker._outsideCells.drawnCells.Contains(outsideCell))
                    {
                        Vector2 cellInfo = _cityMaker._outsideCells.cellData[_cityMaker._outsideCells.drawnCells.IndexOf(outsideCell)];
                        outerRoadType = (int)cellInfo.x;
                        outerRoadRot = (int)cellInfo.y;

                    }

                    if (outerRoadType != 0)
                    {
                        print("create road " + outsideCell);
                        CreateRoad(outsideCell, true, i, outerRoadType, outerRoadRot);
                    }
                }
            }
        }

        //REMOVE OBJECTS OUTSIDE OF NEW RANGE
        for (int i = activeCellObjects.Count - 1; i >= 0; i--)
        {
            // The loop runs backwards because matching entries are removed from the list during
            // the walk.
            TrafficNode roadObject = activeCellObjects[i];
            // A piece survives only if its cell is still in the target set built by the first
            // pass.
            if (!newCells.Contains(roadObject.myCellIndex))
            {
                GameObject g = roadObject.gameObject;
                activeCells.Remove(roadObject.myCellIndex);
                activeCellObjects.Remove(roadObject);
                if (useObjectPools)
                {
                    roadObject.myPool.DeSpawn(g);
                }
                else
                {
                    Destroy(g);
                }
            }
        }
        // Same pruning for outer pieces, against outerNewCells.
        for (int i = outerCellObjects.Count - 1; i >= 0; i--)
        {
            TrafficNode roadObject = outerCellObjects[i];
            if (!outerNewCells.Contains(roadObject.myCellIndex))
            {
                GameObject g = roadObject.gameObject;
                outerCells.Remove(roadObject.myCellIndex);
                outerCellObjects.Remove(roadObject);
                if (useObjectPools)
                {
                    roadObject.myPool.DeSpawn(g);
                }
                else
                {
                    Destroy(g);
                }
            }
        }
    }
    /// <summary>
    /// Chooses a road type and rotation for one cell, places the piece, registers its TrafficNode
    /// in the tracking lists, then may spawn parked cars, a car, a bike and a pedestrian on it.
    /// gridIndex must be the square index matching this cell for the current xCell, yCell and
    /// roadDrawRadius, because inner positions are rebuilt from it.
    /// </summary>
    public void CreateRoad(Vector2 _cellCoord, bool isOuterCell, int gridIndex, int outerRoadType, int outerRoadRot)
    {
        // Outer cells get -1 because they have no slot in the city arrays; the inner-only branches
        // below never index with it.
        int currentCellIndex = (int)(_cellCoord.x + (_cellCoord.y * _cityMaker.cityWidth));
        if (isOuterCell)
        {
            currentCellIndex = -1;
        }
        // Recovers the offset from the player's cell that GenerateRoads used for this gridIndex.
        int doubleRadius = roadDrawRadius * 2 + 1;
        int xIndex = (gridIndex % doubleRadius) - roadDrawRadius;
        int yIndex = (gridIndex / doubleRadius) - roadDrawRadius;
        int currentCellRoadType = 0;
        int currentCellRoadRot = 0;
        int x = (int)_cellCoord.x;
        int y = (int)_cellCoord.y;
        if (isOuterCell)
        {
            currentCellRoadType = outerRoadType;
            currentCellRoadRot = outerRoadRot;
        }
        else
        {
            // Grid value 8 is handled separately; every other road cell takes its type and
            // rotation from the city maker.
            if (_cityMaker._CityGrid[currentCellIndex] != 8)
            {
                Vector2 roadSet = _cityMaker.GetRoadType(currentCellIndex);
                currentCellRoadType = (int)roadSet.x;
                currentCellRoadRot = (int)roadSet.y;
                // Type 2 becomes type 6 when the cell's mesh is 21 or 23, which later decides its
                // parking setup.
                if (currentCellRoadType == 2)
                {
                    if (_cityMaker.spawnedObjects[currentCellIndex].currentMesh == 21 || _cityMaker.spawnedObjects[currentCellIndex].currentMesh == 23)
                    {
                        currentCellRoadType = 6;
                    }
                }
            }
            else
            {
                // Type 8 is used instead of 7 only for the starting spawn cell; rotation follows
                // the already spawned object on that cell, turned 180 degrees.
                currentCellRoadType = 7;
                if (currentCellIndex == _cityMaker.startingSpawnIndex)
                {
                    currentCellRoadType = 8;
                }
                currentCellRoadRot = (int)_cityMaker.spawnedObjects[currentCellIndex].transform.eulerAngles.y + 180;
            }
        }

        // Type 0 means no piece, so nothing is placed or tracked and no traffic spawns.
        if (currentCellRoadType != 0)
        {
            print("TRYIN TO INSTANTIATE");
            GameObject g;
            if (useObjectPools)
            {
                // Type selects the pool or prefab directly, so both arrays must be long enough for
                // the highest type.
                g = roadPiecePools[currentCellRoadType].Spawn();
            }
            else
            {
                g = Instantiate(prefabs[currentCellRoadType], Vector3.zero, Quaternion.identity, _DrawnRoads.transform);
            }
            // Parent is set in both modes because pooled objects come back with whatever parent
            // they had.
            g.transform.parent = _DrawnRoads.transform;

            if (!isOuterCell)
            {
                // Centres the grid on the container origin: with cityWidth 21 and zScale 10, cell
                // 0 lands at -100 and cell 20 at +100.
                g.transform.localPosition = new Vector3((xCell + xIndex) * _cityMaker.zScale, 0.05f, (yCell + yIndex) * _cityMaker.zScale);
                g.transform.localPosition -= new Vector3((_cityMaker.cityWidth - 1) / 2f * _cityMaker.zScale, 0, (_cityMaker.cityWidth - 1) / 2f * _cityMaker.zScale);
            }
            else
            {
                // Outer pieces use a world position from their own coordinates with the same
                // centring, so negative coordinates land beyond the city edge.
                g.transform.position = new Vector3((x - (_cityMaker.cityWidth - 1) * 0.5f) * _cityMaker.zScale, 0, (y - (_cityMaker.cityWidth - 1) * 0.5f) * _cityMaker.zScale);
            }
            g.transform.localEulerAngles = new Vector3(0, currentCellRoadRot, 0);
            if (!isOuterCell)
            {
                g.name = "Cell_" + currentCellIndex + "_Road";
            }
            else
            {
                g.name = "OuterCell_" + x + "-" + y + "_Road";
            }
            // Scaled by zScale so a piece fills one cell at any cell size.
            g.transform.localScale = Vector3.one * _cityMaker.zScale;
            TrafficNode node = g.GetComponent<TrafficNode>();
            // myCellIndex is the key GenerateRoads uses to decide whether to keep or remove this
            // piece.
            node.isOuterCell = isOuterCell;
            if (!isOuterCell)
            {
                node.myCellIndex = new Vector2(xCell + xIndex, yCell + yIndex);
                node.isTransition = _cityMaker.spawnedObjects[currentCellIndex].isTransitionRoad;
            }
            else
            {
                node.myCellIndex = new Vector2(x, y);
                node.isTransition = false;
            }
            node.myTileType = currentCellRoadType;
            node._tod = _timeOfDay;
            // Coordinate list and object list are appended together so their entries stay paired.
            if (isOuterCell)
            {
                outerCells.Add(new Vector2(x, y));
                outerCellObjects.Add(node);
            }
            else
            {
                activeCells.Add(new Vector2(xCell + xIndex, yCell + yIndex));
                activeCellObjects.Add(node);
            }
            if (!isOuterCell)
            {
                // Type 6 pieces hide the parking group for mesh 23 and fill it for mesh 21.
                if (currentCellRoadType == 6)
                {
                    if (_cityMaker.spawnedObjects[currentCellIndex].currentMesh == 23)
                    {
                        node.parkingGroup.SetActive(false);

                    }
                    if (_cityMaker.spawnedObjects[currentCellIndex].currentMesh == 21)
                    {
                        node.parkingGroup.SetActive(true);
                        for (int t = 0; t < node.parkingVehicles.Length; t++)
                        {
                            // Each parked car shows with a 5 in 10 chance, and independently gets
                            // willOpenDoor with a 2 in 16 chance.
                            node.parkingVehicles[t].SetActive(Random.Range(0, 10) < 5);
                            if (Random.Range(0, 16) < 2)
                            { node.parkingVehicles[t].GetComponent<ParkedCar>().willOpenDoor = true; }
                        }

                    }
                }
                // Types 7 and 8 always show the parking group, with each parked car at a 5 in 10
                // chance.
                if (currentCellRoadType == 7 || currentCellRoadType == 8)
                {
                    node.parkingGroup.SetActive(true);
                    for (int t = 0; t < node.parkingVehicles.Length; t++)
                    {
                        node.parkingVehicles[t].SetActive(Random.Range(0, 10) < 5);
                    }
                }
            }
            // Moving traffic never spawns on types 7 and 8 or on the player's own cell.
            if (maxVehicles != 0)
            { //place vehicles!
                if (currentCellRoadType != 7 && currentCellRoadType != 8)
                {
                    if (currentCellIndex != currentCell)
                    {
                        // Under the cap, a car spawns on 9 of 12 rolls for inner cells and 5 of 12
                        // for outer cells.
                        if ((spawnedCars.Count < maxVehicles && Random.Range(0, 12) < 9 && isOuterCell == false) || (spawnedCars.Count < maxVehicles && Random.Range(0, 12) < 5 && isOuterCell == true))
                        {
                            int whichSpawn = 0;
                            if (node.vehicleSpawns.Length > 1)
                            {
                                // Picks one of the piece's spawn points; with 3 points, a roll of
                                // 17 gives 17 % 3 = 2.
                                whichSpawn = (Random.Range(0, 25) % node.vehicleSpawns.Length);
                            }
                            Vector3 loc = node.vehicleSpawns[whichSpawn % node.vehicleSpawns.Length].transform.position;
                            float rot = node.vehicleSpawns[whichSpawn % node.vehicleSpawns.Length].transform.eulerAngles.y;
                            // The spawn is dropped if another AutoVehicle is already near the
                            // point.
                            if (CheckLocationForVehicles(loc) == false)
                            {
                                GameObject vehicle;
                                if (useObjectPools)
                                {
                                    vehicle = carPool.Spawn();
                                }
                                else
                                {
                                    vehicle = Instantiate(autoVehiclePrefab, Vector3.zero, Quaternion.identity, _SpawnedCars.transform);
                                }
                                vehicle.transform.parent = _SpawnedCars.transform;
                                // Placed one unit above the spawn point.
                                vehicle.transform.position = loc + new Vector3(0, 1, 0);
                                vehicle.transform.localScale = Vector3.one * carScale;
                                vehicle.transform.eulerAngles = new Vector3(0, rot, 0);
                                spawnedCars.Add(vehicle);
                                vehicle.name = "Car " + Time.time;
                                AutoVehicle v = vehicle.GetComponent<AutoVehicle>();
                                // Stores the spawn cell; Update compares it with the player's cell
                                // to decide despawning.
                                v.myVehicleIndex = gridIndex;
                                v.xCell = x; v.yCell = y;
                                v._cityMaker = _cityMaker;
                                v.player = player;
                                v.halted = false;
                                // The first target is the spawn point's next goal; LookAt may tilt
                                // the object, so the following line keeps only its yaw.
                                v.currentTarget = node.vehicleSpawns[(whichSpawn % node.vehicleSpawns.Length)].GetComponent<GoalData>().nextGoal;
                                v.transform.LookAt(v.currentTarget.transform.position);
                                v.transform.localEulerAngles = new Vector3(0f, v.transform.localEulerAngles.y, 0f);
                                // Headlights follow the current time-of-day light state at spawn.
                                if (v.nightLights != null)
                                {
                                    v.nightLights.SetActive(_timeOfDay.lightState);
                                }
                            }
                        }
                    }
                }
            }

            if (maxBicycles != 0)
            { //place bikes!
                if (currentCellRoadType != 7 && currentCellRoadType != 8)
                {
                    if (currentCellIndex != currentCell)
                    {
                        if (spawnedBikes.Count < maxBicycles)
                        {

                            // && binds tighter than ||, so this is a 8 in 10 chance for inner
                            // cells and 4 in 10 for outer cells.
                            if ((!isOuterCell && Random.Range(0, 10) < 8 || isOuterCell && Random.Range(0, 10) < 4))
                            {
                                int whichSpawn = 0;
                                if (node.bicycleSpawns.Length > 1)
                                {
                                    whichSpawn = (Random.Range(0, 25) % node.bicycleSpawns.Length);
                                }
                                Vector3 loc = node.bicycleSpawns[whichSpawn % node.bicycleSpawns.Length].transform.position;
                                float rot = node.bicycleSpawns[whichSpawn % node.bicycleSpawns.Length].transform.eulerAngles.y;
                                if (CheckLocationForVehicles(loc) == false)
                                {
                                    GameObject vehicle;
                                    if (useObjectPools)
                                    {
                                        vehicle = bikePool.Spawn();
                                    }
                                    else
                                    {
                                        vehicle = Instantiate(bicyclePrefab, Vector3.zero, Quaternion.identity, _SpawnedCars.transform);
                                    }
                                    vehicle.transform.parent = _SpawnedCars.transform;
                                    vehicle.transform.position = loc + new Vector3(0, 1, 0);
                                    vehicle.transform.localScale = Vector3.one * carScale;
                                    vehicle.transform.eulerAngles = new Vector3(0, rot, 0);
                                    spawnedBikes.Add(vehicle);
                                    AutoVehicle v = vehicle.GetComponent<AutoVehicle>();
                                    // Ragdoll state is cleared on every bike taken from a pool or
                                    // prefab before it is set up.
                                    v.ragdollMode = false;
                                    v._ragdollController.DeactivateRagdoll();
                                    vehicle.name = "Bike " + Time.time;
                                    v._cityMaker = _cityMaker;
                                    v.player = player;
                                    v.halted = false;
                                    v.myVehicleIndex = gridIndex;
                                    v.xCell = x; v.yCell = y;
                                    v.currentTarget = node.bicycleSpawns[(whichSpawn % node.bicycleSpawns.Length)].GetComponent<GoalData>().nextGoal;
                                    v.transform.LookAt(v.currentTarget.transform.position);
                                    v.transform.localEulerAngles = new Vector3(0f, v.transform.localEulerAngles.y, 0f);
                                    if (v.nightLights != null)
                                    {
                                        v.nightLights.SetActive(_timeOfDay.lightState);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Pedestrians spawn only on inner cells, with the same type and player-cell exclusions
            // as vehicles.
            if (maxHumans != 0)
            { //place humans!
                if (currentCellRoadType != 7 && currentCellRoadType != 8)
                {
                    if (currentCellIndex != currentCell)
                    {
                        if (isOuterCell == false)
                        {
                            if (spawnedHumans.Count < maxHumans)
                            {
                                // Under the cap, a pedestrian spawns on 7 of 10 rolls.
                                if (Random.Range(0, 10) < 7)
                                {
                                    int whichSpawn = 0;
                                    if (node.humanSpawns.Length > 1)
                                    {
                                        whichSpawn = (Random.Range(0, 25) % node.humanSpawns.Length);
                                    }
                                    Vector3 loc = node.humanSpawns[whichSpawn % node.humanSpawns.Length].transform.position;
                                    float rot = node.humanSpawns[whichSpawn % node.humanSpawns.Length].transform.eulerAngles.y;
                                    if (CheckLocationForVehicles(loc) == false)
                                    {
                                        GameObject vehicle;
                                        if (useObjectPools)
                                        {
                                            vehicle = humanPool.Spawn();
                                        }
                                        else
                                        {
                                            vehicle = Instantiate(humanPrefab, Vector3.zero, Quaternion.identity, _SpawnedCars.transform);
                                        }
                                        vehicle.transform.parent = _SpawnedCars.transform;
                                        vehicle.transform.position = loc + new Vector3(0, 1, 0);
                                        vehicle.transform.localScale = Vector3.one * carScale;
                                        vehicle.transform.eulerAngles = new Vector3(0, rot, 0);
                                        spawnedHumans.Add(vehicle);
                                        AutoVehicle v = vehicle.GetComponent<AutoVehicle>();
                                        v.ragdollMode = false;
                                        v._ragdollController.DeactivateRagdoll();
                                        v.myVehicleIndex = gridIndex;
                                        v.xCell = x; v.yCell = y;
                                        v._cityMaker = _cityMaker;
                                        v.player = player;
                                        v.halted = false;
                                        vehicle.name = "Human " + Time.time;
                                        v.currentTarget = node.humanSpawns[(whichSpawn % node.humanSpawns.Length)].GetComponent<GoalData>().nextGoal;
                                        v.transform.LookAt(v.currentTarget.transform.position);
                                        v.transform.localEulerAngles = new Vector3(0f, v.transform.localEulerAngles.y, 0f);
                                    }
                                }
                            }
                        }


                    }
                }
            }
        }


    }
    /// <summary>
    /// Sweeps a sphere of radius 8 from loc for 16 units along world forward and returns true if
    /// any collider hit carries an AutoVehicle.
    /// </summary>
    bool CheckLocationForVehicles(Vector3 loc)
    {
        bool result = false;
        float radius = 8f;
        RaycastHit[] hits = Physics.SphereCastAll(loc, radius, Vector3.forward, radius * 2f);
        for (int i = 0; i < hits.Length; i++)
        { //returns true if ANYTHING hit is an AutoVehicle nearby
            if (hits[i].collider.GetComponent<AutoVehicle>())
            {
                result = true;
            }

        }
        return result;
    }

    /// <summary>
    /// Releases the car at index i and removes it from spawnedCars; an out-of-range index or a null
    /// entry does nothing.
    /// </summary>
    void DespawnCar(int i)
    {
        if (spawnedCars.Count - 1 >= i && spawnedCars[i] != null)
        {
            if (useObjectPools)
            {
                if (spawnedCars[i].GetComponent<AutoVehicle>().ragdollMode)
                    carPool.DeleteObject(spawnedCars[i]);
                else
                    carPool.DeSpawn(spawnedCars[i]);
            }
            else
            {
                Destroy(spawnedCars[i]);
            }
            // RemoveAt shifts later entries down one place.
            spawnedCars.RemoveAt(i);
        }

    }
    /// <summary>
    /// Same release and removal as DespawnCar, for bikes.
    /// </summary>
    void DespawnBike(int i)
    {
        if (spawnedBikes.Count - 1 >= i && spawnedBikes[i] != null)
        {
            if (useObjectPools)
            {
                if (spawnedBikes[i].GetComponent<AutoVehicle>().ragdollMode)
                    bikePool.DeleteObject(spawnedBikes[i]);
                else
                    bikePool.DeSpawn(spawnedBikes[i]);
            }
            else
            {
                Destroy(spawnedBikes[i]);
            }
            spawnedBikes.RemoveAt(i);
        }
    }
    /// <summary>
    /// Same release and removal as DespawnCar, for pedestrians.
    /// </summary>
    void DespawnHuman(int i)
    {
        if (spawnedHumans.Count - 1 >= i && spawnedHumans[i] != null)
        {
            if (useObjectPools)
            {
                if (spawnedHumans[i].GetComponent<AutoVehicle>().ragdollMode)
                    humanPool.DeleteObject(spawnedHumans[i]);
                else
                    humanPool.DeSpawn(spawnedHumans[i]);
            }
            else
            {
                Destroy(spawnedHumans[i]);
            }
            spawnedHumans.RemoveAt(i);
        }
    }
    /// <summary>
    /// Counts fixed physics steps since this component started.
    /// </summary>
    private void FixedUpdate()
    {
        distributionTicks += 1;

    }

    // Update is called once per frame
    void Update()
    {
        // Refresh is started before the cell is recomputed, but the rebuild itself waits inside
        // the coroutine.
        if (forceRefresh)
        {
            forceRefresh = false;
            RefreshRoadSystem();
        }
        // Converts world position to a cell: with x 25, zScale 10, cityWidth 20 and xOfst 1, 25 /
        // 10 + 10 - 1 gives 11.
        xCell = (int)((int)player.transform.position.x / _cityMaker.zScale + _cityMaker.cityWidth / 2 - xOfst);
        yCell = (int)((int)player.transform.position.z / _cityMaker.zScale + _cityMaker.cityHeight / 2 - yOfst);

        currentCell = xCell + yCell * _cityMaker.cityWidth;
        coords = new Vector2(xCell, yCell);
        // Roads are rebuilt only on a cell change or a requested update, not every frame.
        if (coords != lastCoords || updateGrid)
        {
            lastCoords = coords;
            updateGrid = false;
            GenerateRoads();
        }

        // Cars are removed when too high, when their stored cell is more than roadDrawRadius away
        // on either axis, or when farther than carDespawnDistance.
        if (spawnedCars.Count != 0)
        { //remove old cars!
            for (int i = 0; i < spawnedCars.Count; i++)
            {
                if (spawnedCars[i].transform.position.y >= 1.5f)
                { //THIS REMOVES CARS THAT HAVE BEEN CLIPPED TO CAUSE HEIGHT!
                    DespawnCar(i);
                }
                else
                {
                    // With radius 5, player cell (10, 10) and car cell (16, 12), xDiff is -6,
                    // which is below -5, so the car is removed.
                    int xDiff = xCell - spawnedCars[i].GetComponent<AutoVehicle>().xCell;
                    int yDiff = yCell - spawnedCars[i].GetComponent<AutoVehicle>().yCell;
                    if (xDiff > roadDrawRadius || xDiff < -roadDrawRadius || yDiff > roadDrawRadius || yDiff < -roadDrawRadius)
                    {
                        DespawnCar(i);
                    }
                    else
                    {
                        // Only cars still inside the cell square reach the world-distance test.
                        float d = Vector3.Distance(player.transform.position, spawnedCars[i].transform.position);
                        if (d > carDespawnDistance)
                        {
                            DespawnCar(i);
                        }
                    }
                }
            }
        }

        // Bikes use the cell and distance tests but not the height test.
        if (spawnedBikes.Count != 0)
        { //remove old bikes!
            for (int i = 0; i < spawnedBikes.Count; i++)
            {
                int xDiff = xCell - spawnedBikes[i].GetComponent<AutoVehicle>().xCell;
                int yDiff = yCell - spawnedBikes[i].GetComponent<AutoVehicle>().yCell;
                if (xDiff > roadDrawRadius || xDiff < -roadDrawRadius || yDiff > roadDrawRadius || yDiff < -roadDrawRadius)
                {
                    DespawnBike(i);
                }
                else
                {
                    float d = Vector3.Distance(player.transform.position, spawnedBikes[i].transform.position);
                    if (d > carDespawnDistance)
                    {
                        DespawnBike(i);
                    }
                }
            }
        }

        // Pedestrians use the same two tests as bikes.
        if (spawnedHumans.Count != 0)
        { //remove old humans!
            for (int i = 0; i < spawnedHumans.Count; i++)
            {
                int xDiff = xCell - spawnedHumans[i].GetComponent<AutoVehicle>().xCell;
                int yDiff = yCell - spawnedHumans[i].GetComponent<AutoVehicle>().yCell;
                if (xDiff > roadDrawRadius || xDiff < -roadDrawRadius || yDiff > roadDrawRadius || yDiff < -roadDrawRadius)
                {
                    DespawnHuman(i);
                }
                else
                {
                    float d = Vector3.Distance(player.transform.position, spawnedHumans[i].transform.position);
                    if (d > carDespawnDistance)
                    {
                        DespawnHuman(i);
                    }
                }
            }
        }
    }
}
