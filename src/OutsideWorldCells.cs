/*
 * Builds and keeps the countryside tiles around the square city grid, centred on the player's
 * current cell. Each FixedUpdate reads the player's cell from _roadMaker, and UpdateOuterGrid runs
 * only when that cell changes. UpdateOuterGrid first decides whether the player is in the VR
 * fringes. If the draw square reaches past the city edge, it asks _GetMesh for a tile id and
 * rotation for each cell outside the city, clones the prefab for each new non-grass tile and
 * destroys clones that have left the square. ChangedFringes swaps the backgrounds and the player's
 * mode and flags a full rebuild, so tiles switch between the normal and VR sets.
 */
using System.Collections.Generic;
using UnityEngine;

public class OutsideWorldCells : MonoBehaviour
{
    // meshes
    [Space]
    public Mesh grassTile;
    public Mesh fewTrees;
    public Mesh someTrees;
    public Mesh manyTrees;
    public Mesh countryBuilding;

    public Mesh countryRoad;
    public Mesh countryCrossroad;

    [Space]
    public Mesh grassTileB;
    public Mesh fewTreesB;
    public Mesh someTreesB;
    public Mesh manyTreesB;
    public Mesh countryBuildingB;
    public Mesh countryRoadB;
    public Mesh countryCrossroadB;

    // city maker class ref
    [Space]
    public CityMaker _cityMaker;
    public RoadPopulator _roadMaker;
    public PlayerController _player;

    public GameObject prefab;
    public ObjectPool prefabPool;
    public MeshFilter prefabMesh;
    public MeshCollider prefabCollider;

    /// <summary>
    /// drawnCells and cellData are parallel lists: the (road type, rotation) entry at an index in
    /// cellData belongs to the coordinates at the same index in drawnCells, so both are always
    /// added to and removed from together.
    /// </summary>
    public List<Vector2> drawnCells;
    public List<Vector2> cellData;

    // local runtime
    public int xCoord = 0;
    public int yCoord = 0;
    private int lastX = 0;
    private int lastY = 0;
    public List<Vector2> desiredCells;
    /// <summary>
    /// Holds the grid coordinates of every clone in _spawnedCells; it is the lookup used to skip
    /// cells that already have a tile.
    /// </summary>
    public List<Vector2> _cellList;
    public List<GameObject> _spawnedCells;
    /// <summary>
    /// Cells more than this many beyond the city on either axis count as outside it for the fringe
    /// check; with cityWidth 30 the inside band is -20..50.
    /// </summary>
    public int vrBiomeStartDistance = 20;

    /// <summary>
    /// One radial road sits at x or y = -radialRoadDistance, the other at radialOffset = cityWidth
    /// + radialRoadDistance; both are set in Start.
    /// </summary>
    int radialRoadDistance = 10;
    int radialOffset = 0;

    public MeshFilter grassDisc;
    public Mesh grassDiscMesh;
    public Mesh blackDiscMesh;

    public GameObject mountainBG;
    public GameObject vrBG;
    public GameObject glowTrail;

    /// <summary>
    /// Set by UpdateOuterGrid from the player's cell; lastInFringes holds the value ChangedFringes
    /// last applied to the scene.
    /// </summary>
    public bool inVrFringes = false;
    private bool lastInFringes = false;

    public Vector2 vrEntryCell = new Vector2(0f, 0f);

    [Space]
    public Mesh VRgrassTile;
    public Mesh VRfewTrees;
    public Mesh VRsomeTrees;
    public Mesh VRmanyTrees;
    public Mesh VRmanyTrees1;
    public Mesh[] VRcountryBuildings;
    public Mesh VRcountryRoad;
    public Mesh VRcountryCrossroad;

    [Space]
    public Mesh VRfewTreesB;
    public Mesh VRsomeTreesB;
    public Mesh VRmanyTreesB;
    public Mesh VRmanyTrees1B;
    public Mesh VRcountryRoadB;
    public Mesh VRcountryCrossroadB;

    /// <summary>
    /// Cell columns (x) and rows (y) that carry straight country roads in _GetMesh; a cell on a
    /// column gets rotation 90, a cell on a row gets rotation 0.
    /// </summary>
    public int xRoadA = 0;
    public int xRoadB = 0;

    public int yRoadA = 0;
    public int yRoadB = 0;

    private GameObject _outerCells;

    public int drawRadius = 5;

    /// <summary>
    /// Bounds of the interior band, computed in Start.
    /// </summary>
    int max = 1;
    int min = 0;

    /// <summary>
    /// Set by ChangedFringes so the next UpdateOuterGrid pass destroys every tile and rebuilds with
    /// the other tile set.
    /// </summary>
    private bool clearAll = false;

    /// <summary>
    /// Half-width, in cells, of the strip around each road used by the fringe test.
    /// </summary>
    private float roadProx = 6f;

    void Start()
    {
        desiredCells = new List<Vector2>();
        // Random.Range with ints excludes the upper bound, so this gives 10..19.
        radialRoadDistance = Random.Range(10, 20);
        radialOffset = radialRoadDistance + _cityMaker.cityWidth;
        // Starting with the two flags different forces ChangedFringes on the first FixedUpdate, so
        // the backgrounds, disc mesh and player mode start out matching inVrFringes.
        lastInFringes = !inVrFringes;
        // While the player's cell is in [drawRadius, cityWidth - 1 - drawRadius] on both axes, the
        // whole draw square lies inside the city, so no outer cells are needed. With cityWidth 30
        // and drawRadius 5, that is cells 5..24.
        max = _cityMaker.cityWidth - 1 - drawRadius;
        min = drawRadius;

        // The prefab is only a template for Instantiate; it stays inactive except while clones are
        // being made.
        prefab.SetActive(false);
    }

    void FixedUpdate()
    {
        xCoord = _roadMaker.xCell;
        yCoord = _roadMaker.yCell;

        if (lastInFringes != inVrFringes)
            ChangedFringes();

        // do only when transition chunks
        if (lastX != xCoord || lastY != yCoord)
        {
            // reset state
            lastX = xCoord;
            lastY = yCoord;

            // update what we really need to draw
            UpdateOuterGrid();
        }
    }

    void ChangedFringes()
    {
        // lastInFringes is updated first, so the UpdateOuterGrid call at the end returns here only
        // if its own recomputation flips inVrFringes again.
        lastInFringes = inVrFringes;

        print("Changing fringes - new state is " + inVrFringes);

        // background toggling
        mountainBG.SetActive(!inVrFringes);
        vrBG.SetActive(inVrFringes);
        glowTrail.SetActive(inVrFringes);

        // clear all at next update
        clearAll = true;

        if (inVrFringes)
        {
            // player needs to know about acid mode toggle
            _player.ToggleAcidMode(true);

            vrEntryCell = new Vector2(xCoord, yCoord);

            grassDisc.mesh = blackDiscMesh;
        }
        else
        {
            _player.ToggleAcidMode(false);

            grassDisc.mesh = grassDiscMesh;
        }

        // Rebuilds at once instead of waiting for the next cell change; clearAll makes this pass
        // discard every current tile.
        UpdateOuterGrid();
    }

    void UpdateOuterGrid()
    {
        // update if we're in fringes
        inVrFringes = false;
        // With cityWidth 30 and vrBiomeStartDistance 20, cityEdge is 50, so the player is outside
        // when either coordinate is above 50 or below -20.
        int cityEdge = _cityMaker.cityWidth + vrBiomeStartDistance;

        // is the player outside the city?
        if (xCoord > cityEdge || xCoord < -vrBiomeStartDistance || yCoord > cityEdge || yCoord < -vrBiomeStartDistance)
        {
            // in the fringes?
            if (xCoord > xRoadA + roadProx || xCoord < xRoadA - roadProx ||
                xCoord > xRoadB + roadProx || xCoord < xRoadB - roadProx ||
                yCoord > yRoadA + roadProx || yCoord < yRoadA - roadProx ||
                yCoord > yRoadB + roadProx || yCoord < yRoadB - roadProx ||
                xCoord > radialOffset + roadProx || xCoord < radialOffset - roadProx ||
                xCoord > -radialRoadDistance + roadProx || xCoord < -radialRoadDistance - roadProx ||
                yCoord > radialOffset + roadProx || yCoord < radialOffset - roadProx ||
                yCoord > -radialRoadDistance + roadProx || yCoord < -radialRoadDistance - roadProx)
            {
                inVrFringes = true;
            }
        }

        // A state change hands off to ChangedFringes, which toggles the scene and calls back into
        // this method with clearAll set, so this pass ends here.
        if (lastInFringes != inVrFringes)
        {
            ChangedFringes();
            return;
        }

        if (clearAll)
        {
            print(" - - - clearing all reset - - - ");

            // Destroying the container destroys the clones parented to it, so the lists are only
            // emptied to match and every tile is rebuilt below.
            if (_outerCells)
                Destroy(_outerCells);

            _spawnedCells.Clear();
            _cellList.Clear();
            cellData.Clear();
            drawnCells.Clear();
            _outerCells = null;
        }

        clearAll = false;

        // Unity's overloaded null check also treats a destroyed container as null, so the
        // container is recreated after either cleanup path has destroyed it.
        if (_outerCells == null)
        {
            _outerCells = new GameObject("_Outer Cells");
            _outerCells.transform.parent = gameObject.transform;
            _outerCells.transform.localPosition = Vector3.zero;

            _spawnedCells.Clear();
            _cellList.Clear();
            cellData.Clear();
            drawnCells.Clear();
        }

        // Tiles are needed only when the draw square pokes out of the city, that is, when the
        // player is outside the interior band min..max on some axis.
        if (xCoord < min || xCoord > max || yCoord < min || yCoord > max)
        {
            // With drawRadius 5 the square is 11 by 11, which is 121 cells.
            int diameter = (drawRadius * 2) + 1;
            int numOfCells = diameter * diameter;

            // The template is active while cloning so the clones start active; it is deactivated
            // again after the loop.
            prefab.SetActive(true);

            desiredCells.Clear();

            for (int i = 0; i < numOfCells; i++)
            {
                // The index walks the square row by row: with diameter 11 and the player at (40,
                // 3), i = 0 is (35, -2) and i = 12 is (36, -1).
                int x = (i % diameter) - drawRadius + xCoord; // + for forward revs grid order
                int y = (i / diameter) - drawRadius + yCoord;

                Vector2 coords = new Vector2(x, y);

                // don't do inside city coordinates
                if (x < 0 || x >= _cityMaker.cityWidth || y < 0 || y >= _cityMaker.cityWidth)
                {
                    Vector2 info = _GetMesh(x, y);
                    Mesh childMesh = grassTile;

                    // Ids 0 and 1, and any id not listed, give grassTile, which is never spawned.
                    switch ((int)info.x)
                    {
                        default:
                            childMesh = grassTile;
                            break;
                        case 1:
                            childMesh = grassTile;
                            break;
                        case 2:
                            childMesh = fewTrees;
                            break;
                        case 3:
                            childMesh = someTrees;
                            break;
                        case 4:
                            childMesh = manyTrees;
                            break;
                        case 5:
                            childMesh = countryBuilding;
                            break;
                        case 6:
                            childMesh = countryRoad;
                            break;
                        case 7:
                            childMesh = countryCrossroad;
                            break;

                        // B settings
                        case 8:
                            childMesh = grassTileB;
                            break;
                        case 9:
                            childMesh = fewTreesB;
                            break;
                        case 10:
                            childMesh = someTreesB;
                            break;
                        case 11:
                            childMesh = manyTreesB;
                            break;
                        case 12:
                            childMesh = countryBuildingB;
                            break;
                        case 13:
                            childMesh = countryRoadB;
                            break;
                        case 14:
                            childMesh = countryCrossroadB;
                            break;

                        // VR
                        case 15:
                            childMesh = VRgrassTile;
                            break;
                        case 16:
                            childMesh = VRfewTrees;
                            break;
                        case 17:
                            childMesh = VRsomeTrees;
                            break;
                        case 18:
                            childMesh = VRmanyTrees;
                            break;
                        case 19:
                            childMesh = VRmanyTrees1;
                            break;
                        case 20:
                            childMesh = VRcountryRoad;
                            break;
                        case 21:
                            childMesh = VRcountryCrossroad;
                            break;

                        // VR B
                        case 22:
                            childMesh = VRfewTreesB;
                            break;
                        case 23:
                            childMesh = VRsomeTreesB;
                            break;
                        case 24:
                            childMesh = VRmanyTreesB;
                            break;
                        case 25:
                            childMesh = VRmanyTrees1B;
                            break;
                        case 26:
                            childMesh = VRcountryRoadB;
                            break;
                        case 27:
                            childMesh = VRcountryCrossroadB;
                            break;

                        // vr building types
                        case 28:
                            childMesh = VRcountryBuildings[0];
                            break;
                        case 29:
                            childMesh = VRcountryBuildings[1];
                            break;
                        case 30:
                            childMesh = VRcountryBuildings[2];
                            break;
                        case 31:
                            childMesh = VRcountryBuildings[3];
                            break;
                        case 32:
                            childMesh = VRcountryBuildings[4];
                            break;
                    }

                    int rotVal = (int)info.y;

                    // if new cell is not default terrain
                    if (childMesh != grassTile)
                    {
                        desiredCells.Add(coords);

                        // A cell already in _cellList keeps its clone, so a one-cell move only
                        // instantiates the new edge of the square.
                        if (!_cellList.Contains(coords))
                        {
                            // The template's mesh and collider are set before cloning so that the
                            // clone carries this tile's mesh.
                            prefabMesh.mesh = childMesh;
                            prefabCollider.sharedMesh = childMesh;

                            GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity, _outerCells.transform);

                            go.name = "Node_" + x + "_" + y;
                            go.transform.localScale = Vector3.one * _cityMaker.zScale;

                            // Cell coordinates are centred on the city: with cityWidth 30 and
                            // zScale 2, cell x = -1 sits at (-1 - 14.5) * 2 = -31 world units.
                            go.transform.position = new Vector3((x - ((_cityMaker.cityWidth - 1) * 0.5f)) * _cityMaker.zScale, 0, (y - ((_cityMaker.cityWidth - 1) * 0.5f)) * _cityMaker.zScale);

                            go.transform.localEulerAngles = new Vector3(0f, rotVal, 0);

                            // store
                            go.GetComponent<OuterCell>().indexVec = coords;

                            _cellList.Add(coords);
                            _spawnedCells.Add(go);


                            // store road locations separately for another system

                            int roadType = 0;

                            if (childMesh == countryRoad || childMesh == countryRoadB)
                            {
                                roadType = 2;
                            }
                            if (childMesh == countryCrossroad || childMesh == countryCrossroadB)
                            {
                                roadType = 5;
                            }

                            if (roadType != 0)
                            {
                                int rot = rotVal + 90;
                                print("MAKE ROAD HERE " + coords + " rot is " + rot);
                                drawnCells.Add(coords);
                                cellData.Add(new Vector2(roadType, rot));
                            }
                        }
                    }
                }
            }

            prefab.SetActive(false);

            // CLEAN UP
            if (_spawnedCells.Count != 0 && desiredCells.Count != 0)
            {
                // clean up spawned cells
                for (int i = _spawnedCells.Count - 1; i >= 0; i--)
                {
                    Vector2 vec = _spawnedCells[i].GetComponent<OuterCell>().indexVec;

                    // if the cell has not been found
                    if (!desiredCells.Contains(vec))
                    {
                        // garbage collect
                        GameObject go = _spawnedCells[i];

                        Destroy(go);

                        _spawnedCells.Remove(go);
                        _cellList.Remove(vec);

                        // Because the road lists are parallel, this cell's index in drawnCells
                        // also locates its entry in cellData; a non-road cell gives -1 and removes
                        // nothing.
                        int id = drawnCells.IndexOf(vec);

                        print(" + REMOVED CELL " + id);

                        if (id >= 0 && id < drawnCells.Count)
                            drawnCells.RemoveAt(id);

                        if (id >= 0 && id < cellData.Count)
                            cellData.RemoveAt(id);

                    }
                }

            }
        }
        // outside range - clean up
        else
        {

            // The player is back in the interior band, so all tiles are dropped at once.
            if (_outerCells)
            {
                print("AWAY FROM OUTER CELLS, DESTROYING");
                Destroy(_outerCells);

                _spawnedCells.Clear();
                cellData.Clear();
                drawnCells.Clear();
                _cellList.Clear();
            }

        }


    }

    /// <summary>
    /// Gives the same result for the same cell and state: (tile id, Y rotation in degrees) from the
    /// city seed, two Perlin noise fields, a cell hash and the road lines. Later checks overwrite
    /// earlier ones in this order: forest, building, straight roads, radial roads, crossroads.
    /// </summary>
    public Vector2 _GetMesh(int x, int y)
    {
        int tileId = 0;

        // A linear cell hash: with cityWidth 30, cell (3, 4) gives 3 + 120 + 4 = 127. A zero hash,
        // as at (-31, 1), is raised to 1 so it does not match every building modulus below.
        int rand = (x + (y * _cityMaker.cityWidth)) + y;
        if (rand == 0)
            rand = 1;

        // val sets forest density against cutOff and stepSize; a valB above 0.5 picks the B
        // variant of each tile.
        float val = Mathf.PerlinNoise((x * _cityMaker.forestNoiseScale) + _cityMaker.randomSeed + 9999f, (y * _cityMaker.forestNoiseScale) + _cityMaker.randomSeed + 9999f);
        float valB = Mathf.PerlinNoise((x * _cityMaker.forestNoiseScaleB) + _cityMaker.randomSeed + 9939f, (y * _cityMaker.forestNoiseScaleB) + _cityMaker.randomSeed + 9939f);
        bool isB = valB > 0.5f;

        // forest patch patterns
        if (val > _cityMaker.cutOff + (_cityMaker.stepSize * 2))
        {
            if (inVrFringes)
            {
                if (isB) // vr forest many
                    tileId = 22;
                else
                    tileId = 16;
            }
            else
            { // default forest patterns
                if (isB)
                    tileId = 9;
                else
                    tileId = 2;
            }
        }
        else if (val > _cityMaker.cutOff + _cityMaker.stepSize)
        {
            if (inVrFringes)
            {
                if (isB)
                    tileId = 23;
                else
                    tileId = 17;
            }
            else
            {
                if (isB)
                    tileId = 10;
                else
                    tileId = 3;
            }
        }
        else if (val > _cityMaker.cutOff)
        {
            if (inVrFringes)
            {
                if (isB)
                {
                    // In the fringes the parity of the absolute hash picks between the two dense
                    // VR tree meshes: 127 is odd, so it gives 25 or 19.
                    int rem = rand;
                    if (rem < 0)
                        rem *= -1;
                    if (rem % 2 == 0)
                        tileId = 24;
                    else
                        tileId = 25;
                }
                else
                {
                    int rem = rand;
                    if (rem < 0)
                        rem *= -1;
                    if (rem % 2 == 0)
                    {
                        if (isB)
                            tileId = 24;
                        else
                            tileId = 18;
                    }
                    else
                    {
                        if (isB)
                            tileId = 25;
                        else
                            tileId = 19;
                    }
                }
            }
            else
            {
                if (isB)
                    tileId = 11;
                else
                    tileId = 4;
            }
        }

        // Rotation comes from the forest noise: val 0.6 gives 18.15, truncated to 18, and 18 % 4 =
        // 2, so 180 degrees.
        int rotVal = ((int)(val * 30.25f) % 4) * 90;

        // city building locations
        if (rand % 123 == 0 || rand % 213 == 0 || rand % 397 == 0 || rand % 713 == 0)
        {
            if (inVrFringes)
            {
                int rem = rand;
                if (rem < 0)
                    rem *= -1;

                // The absolute hash mod 5 indexes the five VR building meshes, so
                // VRcountryBuildings needs at least five entries.
                switch (rem % 5)
                {
                    case 0: tileId = 28; break;
                    case 1: tileId = 29; break;
                    case 2: tileId = 30; break;
                    case 3: tileId = 31; break;
                    case 4: tileId = 32; break;
                }

            }
            else
            {
                if (isB)
                    tileId = 12;
                else
                    tileId = 5;
            }
        }
        // horizontal
        if (x == xRoadA || x == xRoadB)
        {
            rotVal = 90;

            if (inVrFringes)
            {
                if (isB)
                    tileId = 26;
                else
                    tileId = 20;
            }
            else
            {
                if (isB)
                    tileId = 13;
                else
                    tileId = 6;
            }
        }
        // vertical
        if (y == yRoadA || y == yRoadB)
        {
            rotVal = 0;

            if (inVrFringes)
            {
                if (isB)
                    tileId = 26;
                else
                    tileId = 20;
            }
            else
            {
                if (isB)
                    tileId = 13;
                else
                    tileId = 6;
            }
        }

        // vertical road
        if (x == radialOffset || x == -radialRoadDistance)
        {
            if (y <= radialOffset || y >= -radialRoadDistance)
            {

                {
                    rotVal = 90;

                    if (inVrFringes)
                    {
                        if (isB)
                            tileId = 26;
                        else
                            tileId = 20;
                    }
                    else
                    {
                        if (isB)
                            tileId = 13;
                        else
                            tileId = 6;
                    }
                }
            }
        }
        // horizontal road
        if (y == radialOffset || y == -radialRoadDistance)
        {
            if (x <= radialOffset || x >= -radialRoadDistance)
            {

                {
                    rotVal = 0;

                    if (inVrFringes)
                    {
                        if (isB)
                            tileId = 26;
                        else
                            tileId = 20;
                    }
                    else
                    {
                        if (isB)
                            tileId = 13;
                        else
                            tileId = 6;
                    }
                }
            }
        }

        // crossroads road, overrides the other roads
        if (y == radialOffset || y == -radialRoadDistance)
        {
            if (x == radialOffset || x == -radialRoadDistance)
            {
                if (inVrFringes)
                {
                    if (isB)
                        tileId = 27;
                    else
                        tileId = 21;
                }
                else
                {
                    if (isB)
                        tileId = 14;
                    else
                        tileId = 7;
                }
            }
        }
        // Where a radial road meets one of the straight road lines, the tile also becomes a
        // crossroad.
        if ((y == radialOffset || y == -radialRoadDistance) && (x == xRoadA || x == xRoadB) || (x == radialOffset || x == -radialRoadDistance) && (y == yRoadA || y == yRoadB))
        {
            if (inVrFringes)
            {
                if (isB)
                    tileId = 27;
                else
                    tileId = 21;
            }
            else
            {
                if (isB)
                    tileId = 14;
                else
                    tileId = 7;
            }
        }

        // x is the tile id read by the switch in UpdateOuterGrid; y is the Y rotation in degrees.
        return new Vector2(tileId, rotVal);
    }
}
