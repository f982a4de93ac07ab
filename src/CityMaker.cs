/*
 * Builds a procedural city on a cityWidth by cityHeight grid held row-major in _CityGrid, so cell
 * index = y * cityWidth + x. Then it spawns one tile per occupied cell, draws a map texture and
 * places the player, destination and quest markers. MakeGrid runs the whole pipeline: Perlin noise
 * marks candidate cells, FindMajorIntersections picks spaced hubs, roads grow out from them, and
 * edges and dead ends are eroded. Exit roads are then cut across the grid, and buildings, parking,
 * squares, biomes and forest fill what is left. Every pass reads and rewrites the same integer
 * codes, so the order of passes matters. GetRoadType turns a road cell's four neighbours into a
 * shape and rotation, and several passes use it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CityMaker : MonoBehaviour
{
	/// <summary>
	/// When true, MakeGrid combines every spawned tile under _worldCells into static batches once
	/// spawning is done.
	/// </summary>
	public bool staticBatchMeshes = true;
	public bool useLodCulling = true;
	public GameObject cubePrefab;

	/// <summary>
	/// Added to every Perlin sample coordinate, so the same seed and settings always rebuild the
	/// same city.
	/// </summary>
	public int randomSeed = 111;
	public bool randomSeedOnStart = true;

	/// <summary>
	/// cityWidth and cityHeight set the grid size; citySize is recomputed from them in Start and
	/// MakeGrid, so a value typed into the inspector is overwritten.
	/// </summary>
	public int cityWidth = 400;
	public int cityHeight = 200;
	public int citySize = 80000;

	/// <summary>
	/// Cells whose first noise sample is above this become candidate intersections (code 1) before
	/// any roads exist.
	/// </summary>
	public float cityIntersectThreshold = 0.5f;
	public float randomVal1 = 0.2f;
	public float randomVal2 = 0.8f;
	public float randomVal3 = 0.1f;
	/// <summary>
	/// Minimum grid distance between two major intersections; FindMajorIntersections rejects any
	/// candidate closer than this to one already accepted.
	/// </summary>
	public float intersectionDensity = 5;
	public int mainRoadLength = 15;

	public bool centerGrid = true;
	private int spacing = 1;
	private GameObject _worldCells;
	/// <summary>
	/// Indexed directly by grid code in MakeTexture; codes at or past its length, and -1, are drawn
	/// with element 0, so the array must have at least one entry.
	/// </summary>
	public Color[] cellColors;

	public bool randomize = false;
	/// <summary>
	/// Radius, in cells, around other major intersections inside which a main road being laid is
	/// treated as blocked.
	/// </summary>
	public float roadStopDist = 5;
	/// <summary>
	/// Holds one entry per grid cell in index order, with null where nothing was spawned, so
	/// spawnedObjects[i] is the tile for cell i.
	/// </summary>
	public List<WorldTile> spawnedObjects;

	/// <summary>
	/// These four values are used as integer divisors in modulo tests, so none of them may be zero.
	/// </summary>
	public int streetSpacing = 2;
	public int squareFrequency = 2;
	public int doubleWideFrequency = 3;
	public int singleBuildingFrequency = 2;
	public int parkingLotFrequency = 2;

	/// <summary>
	/// Fractions of the grid width and height over which the edge erosion fades in: beach cells
	/// become candidates (1), water cells are cleared (0).
	/// </summary>
	public float beachEdgeStart = 0.2f;
	public float waterEdgeStart = 0.1f;

	/// <summary>
	/// Beyond the list below, the code also writes 2 for major intersections, 3 for main roads, 4
	/// for side roads, 5 for a square's root, 6 for a double-wide root, 7 for buildings, 8 for
	/// parking, 11 to 13 for biome buildings, and 46 to 48 or 53 to 55 for forest.
	/// </summary>
	public List<int> _CityGrid;
	// -1 = wall
	// 0 = empty
	// 1 = intersections
	// 2 = roads

	public List<int> _majorIntersections;

	public bool updateGrid = false;

	public bool erodeEdges = false;
	public bool erodeDeadEndRoads = false;

	public bool useBiomes = false;
	public float biomeNoiseA = 0.1f;
	public float biomeNoiseB = 0.045f;
	public float forestNoiseScale = 0.1f;
	public float forestNoiseScaleB = 0.1f;

	public int startingSpawnIndex = 0;
	public int destinationIndex = 0;
	public Vector3 spawnPoint;
	public GameObject startingSpawn;
	public Vector3 playerHome;
	public GameObject player;

	[Space(10)]
	public bool createMapTexture = true;

	[Space]
	public Vector3 destinationPos;
	public GameObject destinationCollider;
	public GameObject questCollider;
	public OutfitCustomizer destinationOutfit;

	public GameObject mapPlane;
	public GameObject minimapPlane;
	Texture2D mapTex;

	public GameObject minimapRenderer;

	/// <summary>
	/// Number of EraseDeadEnds passes; each pass removes the dead ends left exposed by the one
	/// before.
	/// </summary>
	public int deadEndRecursions = 3;

	public int maxBuildingDistFromRoad = 5;

	public bool mapReady = false;

	public RoadPopulator roadMaker;

	public OutsideWorldCells _outsideCells;

	public List<int> storySpawnLocations;

	public GameObject loadingGrpahic;

	public List<int> downtownIntersections;
	public List<int> midtownIntersections;
	public List<int> uptownIntersections;

	private int whichQuestLot = 0;

	/// <summary>
	/// Uniform scale applied to the spawned tile parent; the centering offset is multiplied by it
	/// too.
	/// </summary>
	public float zScale = 1.0f;

	public int questIndex;

	public List<int> neighbourhoodIntersections;

	void Start ()
	{
		// Hides the loading graphic and clears mapReady; the grid is only built here when
		// randomSeedOnStart is set.
		loadingGrpahic.SetActive (false);
		mapReady = false;
		citySize = cityWidth * cityHeight;
		if (randomSeedOnStart)
		{
			NewSeed ();
		}
	}

	void Update ()
	{
		// randomize is a one-shot inspector trigger. updateGrid stays set until MakeGrid clears
		// it, so each frame it is true rebuilds the city once.
		if (randomize)
		{
			randomize = false;
			NewSeed ();
			MakeGrid ();
		}

		if (updateGrid)
		{
			MakeGrid ();
		}
	}

	public void NewSeed ()
	{
		// Unity's integer Random.Range excludes its upper bound, so the seed lands between 999 and
		// 99998 before the grid is rebuilt.
		randomSeed = Random.Range (999, 99999);
		MakeGrid ();
	}

	/// <summary>
	/// Returns true as soon as any major intersection other than the one at position
	/// ignoreIntersection in _majorIntersections lies closer than checkRadius. Distance is
	/// Euclidean in cell units, e.g. cells (10,4) and (13,8) are 5 apart.
	/// </summary>
	bool CheckForIntersections (int checkCell, float checkRadius, int ignoreIntersection)
	{
		bool found = false;

		for (int i = 0; i < _majorIntersections.Count; i++)
		{
			if (i != ignoreIntersection)
			{
				float dist = Vector2.Distance (new Vector2 (checkCell % cityWidth, checkCell / cityWidth), new Vector2 (_majorIntersections [i] % cityWidth, _majorIntersections [i] / cityWidth));
			
				if (dist < checkRadius)
				{
					found = true;
					break;
				}
			}

		}

		return found;
	}

	/// <summary>
	/// With upOrDown true it looks at the left and right neighbours on the same row; otherwise it
	/// looks at the cells directly above and below. It reports whether any of them is already main
	/// road (3). The &gt; 0 bounds tests mean cell index 0 is never examined.
	/// </summary>
	bool CheckAroundRoad (bool upOrDown, int cell)
	{
		bool nearby = false;

		if (upOrDown)
		{
			int checkpos = cell + 1;
			if (checkpos / cityWidth == cell / cityWidth && checkpos < citySize)
			{
				if (_CityGrid [checkpos] == 3)
				{
					nearby = true;
				}
			}

			checkpos = cell - 1;
			if (checkpos / cityWidth == cell / cityWidth && checkpos > 0)
			{
				if (_CityGrid [checkpos] == 3)
				{
					nearby = true;
				}
			}
		} 
		else
		{
			int checkpos = cell + cityWidth;
			if (checkpos < citySize)
			{
				if (_CityGrid [checkpos] == 3)
				{
					nearby = true;
				}
			}

			checkpos = cell - cityWidth;

			if (checkpos > 0)
			{
				if (_CityGrid [checkpos] == 3)
				{
					nearby = true;
				}
			}
		}

		return nearby;
	}


	/// <summary>
	/// Used for vertical runs. An empty or candidate cell with no other major intersection within
	/// roadStopDist becomes road 3, and the run is reported blocked if a parallel road already sits
	/// beside it. A nearby intersection blocks the run; any other existing code is passed over
	/// without stopping it.
	/// </summary>
	bool TryToPlaceRoadUpDown (int checkCell, int i)
	{
		bool roadBlocked = false;

		if (checkCell > 0 && checkCell < citySize)
		{
			if (_CityGrid [checkCell] == 0 || _CityGrid [checkCell] == 1)
			{
				if (!CheckForIntersections (checkCell, roadStopDist, i))
				{
					_CityGrid [checkCell] = 3;
					roadBlocked = CheckAroundRoad (true, checkCell);
				} 
				else
				{
					roadBlocked = true;
				}
			}
		}

		return roadBlocked;
	}

	/// <summary>
	/// Used for horizontal runs and limited to the row of intersection i, so a run never wraps onto
	/// the next row. A cell near another intersection is left unchanged without stopping the run; a
	/// cell already holding any code other than 0 or 1 stops it.
	/// </summary>
	bool TryToPlaceRoadLeftRight (int checkCell, int i)
	{
		bool roadBlocked = false;

		if (checkCell > 0 && checkCell < citySize && checkCell / cityWidth == _majorIntersections [i] / cityWidth)
		{
			if (_CityGrid [checkCell] == 0 || _CityGrid [checkCell] == 1)
			{
				if (!CheckForIntersections (checkCell, roadStopDist, i))
				{
					_CityGrid [checkCell] = 3;
					roadBlocked = CheckAroundRoad (false, checkCell);
				}
			} 
			else
			{
				roadBlocked = true;
			}
		}

		return roadBlocked;
	}

	/// <summary>
	/// Called with the rotation GetRoadType gives a dead end. That rotation points along its only
	/// connection: 180 means north (+cityWidth), -90 or 270 east (+1), 0 south (-cityWidth) and 90
	/// west (-1).
	/// </summary>
	void EraseDeadEndRoad (int growPoint, int rotValue)
	{
		List<int> checkedPositions = new List<int>();
		int xDir = 0;
		int yDir = 0;

		if (rotValue == 90)
		{
			xDir = -1;
			yDir = 0;
		}

		if (rotValue == 180)
		{
			xDir = 0;
			yDir = 1;
		}

		if (rotValue == 270 || rotValue == -90)
		{
			xDir = 1;
			yDir = 0;
		}

		if (rotValue == 0)
		{
			xDir = 0;
			yDir = -1;
		}

		int maxR = 25;
		// Walks at most 24 cells along the connection and collects straight pieces (shape 2). For
		// example, a dead end at cell 1000 with rotation 180 checks 1000 + cityWidth, 1000 + 2 *
		// cityWidth and so on until a bend or junction.
		for (int i = 1; i < maxR; i++)
		{
			bool allowed = false;

			int checkpos = 0;
			if (xDir != 0)
			{
				checkpos = growPoint + (xDir * i);

				if (checkpos > 0 && checkpos < citySize && checkpos / cityWidth == growPoint / cityWidth)
				{
					allowed = true;
				}
			} 
			else
			{
				checkpos = growPoint + (yDir * i * cityWidth);
				if (checkpos % cityWidth == growPoint % cityWidth && checkpos > 0 && checkpos < citySize)
				{
					allowed = true;
				}
			}


			if (allowed)
			{
				// Stops at the first road piece that is not straight, so the bend or junction that
				// joins the rest of the network is kept. Reaching a non-road cell prints a
				// diagnostic and stops the walk.
				if (_CityGrid [checkpos] == 2 || _CityGrid [checkpos] == 3 || _CityGrid [checkpos] == 4)
				{
					Vector2 rotData = GetRoadType (checkpos);
					int roadType = (int)rotData.x;
					if (roadType == 2)
					{
						checkedPositions.Add (checkpos);
					}
					else
					{
						break;
					}
				} 
				else
				{
					print ("--ROAD CRAWL ERROR--  checkcell: " + checkpos + " | start cell: " + growPoint + " | xdir: " + xDir + "  yDir: " + yDir + " | checked value was: " + _CityGrid [checkpos]+" || and rot value is "+rotValue);
					break;
				}
			}
		}


		// Clearing happens only after the walk, so GetRoadType sees the untouched network while
		// the walk is deciding where to stop.
		for (int i = 0; i < checkedPositions.Count; i++)
		{
			_CityGrid [checkedPositions [i]] = 0;
		}

		_CityGrid [growPoint] = 0;
	}

	/// <summary>
	/// Grows a side road (code 4) from growPoint along one axis. If xDir is non-zero the run is
	/// horizontal and yDir is ignored.
	/// </summary>
	void GrowRoadFromPoint (int xDir, int yDir, int growPoint)
	{
		xDir = Mathf.Clamp (xDir, -1, 1);
		yDir = Mathf.Clamp (yDir, -1, 1);

		int checkX = growPoint % cityWidth;
		int checkY = growPoint / cityWidth;

		float randomValue = Mathf.PerlinNoise ((checkX * randomVal1) + randomSeed + 9999, (checkY * randomVal1) + randomSeed + 9999);

		// The length comes from noise at the start cell. A sample of 0.3 gives (int)(0.8 * 10) =
		// 8, so cells 1 to 7 steps away are tried.
		int maxRoadLength = (int)((0.5f + randomValue) * 10);

		for (int i = 1; i < maxRoadLength; i++)
		{
			bool allowed = false;

			int checkpos = 0;
			if (xDir != 0)
			{
				checkpos = growPoint + (xDir * i);

				if (checkpos > 0 && checkpos < citySize && checkpos / cityWidth == growPoint / cityWidth)
				{
					allowed = true;
				}
			}
			else
			{
				checkpos = growPoint + (yDir * i * cityWidth);
				if (checkpos % cityWidth == growPoint % cityWidth && checkpos > 0 && checkpos < citySize)
				{
					allowed = true;
				}
			}


			if (allowed)
			{
				// Empty or candidate cells become side road. The run stops at the first existing
				// road of any kind, and other codes are skipped over.
				if (_CityGrid [checkpos] == 0 || _CityGrid [checkpos] == 1)
				{
					_CityGrid [checkpos] = 4;
				} 
				else
				{
					if (_CityGrid [checkpos] == 3 || _CityGrid [checkpos] == 2 || _CityGrid [checkpos] == 4)
					{
						break;
					}
				}
			}
		}
	}



	/// <summary>
	/// Two independent noise fields, each split at 0.5. Both high gives 1, only the first high
	/// gives 2, only the second high gives 3, and both low gives 0.
	/// </summary>
	int GetBiome (int whichCell)
	{
		int checkX = whichCell % cityWidth;
		int checkY = whichCell / cityWidth;

		int biomeType = 0;

		float randomValue = Mathf.PerlinNoise ((checkX * biomeNoiseA) + randomSeed + 92999, (checkY * biomeNoiseA) + randomSeed + 92999);
		float randomValueB = Mathf.PerlinNoise ((checkX * biomeNoiseB) + randomSeed + 72999, (checkY * biomeNoiseB) + randomSeed + 72999);
		if (randomValue > 0.5f)
		{
			if (randomValueB > 0.5f)
			{
				biomeType = 1;
			} else
			{
				biomeType = 2;
			}
		} else
		{
			if (randomValueB > 0.5f)
			{
				biomeType = 3;
			} else
			{
				biomeType = 0;
			}
		}
		return biomeType;
	}

	/// <summary>
	/// Tries to claim a 2x2 block with rootCell at its lower-left: the right, upper and upper-right
	/// cells must each be 0 or 1. On success the root becomes 5 and the other three become -1,
	/// which later passes treat as occupied and spawning skips.
	/// </summary>
	bool CheckForSquareClearence (int rootCell)
	{
		bool clear = true;

		int otherCellA = 0;
		int otherCellB = 0;
		int otherCellC = 0;

		int checkPos = rootCell + 1;
		if (checkPos / cityWidth == rootCell / cityWidth && checkPos < citySize && checkPos > 0)
		{
			if (_CityGrid [checkPos] > 1 || _CityGrid [checkPos] == -1)
			{
				clear = false;
			} else
			{
				otherCellA = checkPos;
			}
		}  else
		{
			clear = false;
		}

		checkPos = rootCell + cityWidth;
		if (checkPos % cityWidth == rootCell % cityWidth && checkPos < citySize && checkPos > 0)
		{
			if (_CityGrid [checkPos] > 1 || _CityGrid [checkPos] == -1)
			{
				clear = false;
			} else
			{
				otherCellB = checkPos;
			}
		}  else
		{
			clear = false;
		}

		// Any failed neighbour leaves clear false, and then nothing is written, so a partly
		// fitting block changes no cells.
		checkPos = rootCell + cityWidth + 1;
		if (checkPos < citySize && checkPos > 0)
		{
			if (_CityGrid [checkPos] > 1 || _CityGrid [checkPos] == -1)
			{
				clear = false;
			} else
			{
				otherCellC = checkPos;
			}
		} else
		{
			clear = false;
		}

		if (clear)
		{
			_CityGrid [rootCell] = 5;
			_CityGrid [otherCellA] = -1;
			_CityGrid [otherCellB] = -1;
			_CityGrid [otherCellC] = -1;
		}

		return clear;
	}

	/// <summary>
	/// Claims a two-cell building only where the noise passes a frequency gate. For example, with
	/// doubleWideFrequency 3 a sample of 0.63 gives (6 + 3) % 3 = 0 and passes, while 0.4 gives 7 %
	/// 3 = 1 and fails.
	/// </summary>
	bool CheckForDoubleWide (int rootCell)
	{
		bool clear = true;

		int otherCell = 0;

		int checkX = rootCell % cityWidth;
		int checkY = rootCell / cityWidth;

		float randomValue = Mathf.PerlinNoise ((checkX * randomVal1) + randomSeed + 9999, (checkY * randomVal1) + randomSeed + 9999);


		if ((((int)(randomValue * 10) + 3) % doubleWideFrequency) != 0)
		{
			clear = false;
		} else
		{
			// Samples above 0.5 pair the root with its right neighbour and lower samples pair it
			// with the cell above. The partner must be 0 or 1, and it becomes -1 while the root
			// becomes 6.
			if (randomValue > 0.5f)
			{
				// wide;
				int checkPos = rootCell + 1;
				if (checkPos / cityWidth == rootCell / cityWidth && checkPos < citySize && checkPos > 0)
				{
					if (_CityGrid [checkPos] > 1 || _CityGrid [checkPos] == -1)
					{
						clear = false;
					} else
					{
						otherCell = checkPos;
					}
				} else
				{
					clear = false;
				}
			} else
			{
				// long
				int checkPos = rootCell + cityWidth;
				if (checkPos % cityWidth == rootCell % cityWidth && checkPos < citySize && checkPos > 0)
				{
					if (_CityGrid [checkPos] > 1 || _CityGrid [checkPos] == -1)
					{
						clear = false;
					} else
					{
						otherCell = checkPos;
					}
				} else
				{
					clear = false;
				}
			}
		}

		if (clear)
		{
			_CityGrid [rootCell] = 6;
			_CityGrid [otherCell] = -1;
		}

		return clear;
	}

	/// <summary>
	/// Builds one pixel per cell in grid order, which matches Texture2D.SetPixels' row-by-row
	/// layout, so pixel (x, y) shows cell (x, y).
	/// </summary>
	void MakeTexture ()
	{
		Color[] finalMapCols = new Color[citySize];

		for (int i = 0; i < citySize; i++)
		{
			int colourValue = _CityGrid [i];

			if (colourValue == -1)
			{
				colourValue = 0;
			}

			// Guards the cellColors lookup for codes past the palette, such as the forest codes,
			// which then get colour 0.
			if (colourValue >= cellColors.Length)
			{
				colourValue = 0;
			}

			finalMapCols [i] = cellColors [colourValue];
		}

		// The last build's texture is released before a new one is made.
		if (mapTex)
		{
			Destroy (mapTex);
		}
		// Point filtering and no mipmaps keep each cell a sharp square; the same texture is
		// assigned to both the map and the minimap plane.
		mapTex = new Texture2D (cityWidth, cityHeight, TextureFormat.ARGB32, false);
		mapTex.SetPixels (finalMapCols);
		mapTex.filterMode = FilterMode.Point;
		mapTex.ClearRequestedMipmapLevel ();
		mapTex.Apply (false);
		mapPlane.GetComponent <Renderer> ().material.mainTexture = mapTex;
		minimapPlane.GetComponent <Renderer> ().material.mainTexture = mapTex;
	}

	/// <summary>
	/// Scans cells in index order, so lower rows claim intersections first. A candidate is accepted
	/// only if it is at least intersectionDensity from every accepted one and both its x and y are
	/// multiples of streetSpacing. Accepted cells become code 2. The caller clears
	/// _majorIntersections first.
	/// </summary>
	void FindMajorIntersections ()
	{
		for (int i = 0; i < citySize; i++)
		{
			if (_CityGrid [i] == 1)
			{
				bool approved = true;
				int checkX = i % cityWidth;
				int checkY = i / cityWidth;
				if (_majorIntersections.Count != 0)
				{
					for (int s = 0; s < _majorIntersections.Count; s++)
					{
						if (approved)
						{
							float dist = Vector2.Distance (new Vector2 (checkX, checkY), new Vector2 (_majorIntersections [s] % cityWidth, _majorIntersections [s] / cityWidth));
							if (dist < intersectionDensity)
							{
								approved = false;
							}
						}
					}
				}

				if (approved)
				{
					// With streetSpacing 2, a candidate at (10, 4) can be accepted but one at (11,
					// 4) cannot.
					if (checkX % streetSpacing == 0)
					{
						if (checkY % streetSpacing == 0)
						{
							_majorIntersections.Add (i);
							_CityGrid [i] = 2;
						}
					}
				}
			}
		}

		uptownIntersections.Clear ();
		neighbourhoodIntersections.Clear ();
		midtownIntersections.Clear ();
		downtownIntersections.Clear ();

		// Sorts the intersections into district lists by GetBiome: 0 uptown, 1 neighbourhood, 2
		// midtown, 3 downtown.
		for (int i = 0; i < _majorIntersections.Count; i++)
		{
			int checkBiome = GetBiome (_majorIntersections [i]);

			switch (checkBiome)
			{
			case 0:
				uptownIntersections.Add (_majorIntersections [i]);
				break;
			case 1:
				neighbourhoodIntersections.Add (_majorIntersections [i]);
				break;
			case 2:
				midtownIntersections.Add (_majorIntersections [i]);
				break;
			case 3:
				downtownIntersections.Add (_majorIntersections [i]);
				break;
			}
		}
	}

	public List<int> parkingList;

	/// <summary>
	/// Lists every parking cell (8) in index order; MakeGrid picks the spawn, destination and quest
	/// lots from this list by position.
	/// </summary>
	void UpdateParkingList ()
	{
		parkingList.Clear ();
		for (int i = 0; i < citySize; i++)
		{
			if (_CityGrid [i] == 8)
			{
				parkingList.Add (i);
			}
		}
	}

	/// <summary>
	/// Rebuilds the intersection list after erosion. A code 2 cell stays major only if its shape is
	/// a 3-way or 4-way junction; otherwise it is demoted to plain road (3). The district lists are
	/// refilled the same way as in FindMajorIntersections.
	/// </summary>
	void RefreshMajorIntersectionList ()
	{
		_majorIntersections.Clear ();
		for (int i = 0; i < citySize; i++)
		{
			if (_CityGrid [i] == 2)
			{
				Vector2 rotData = GetRoadType (i);
				int shapeNumber = (int)rotData.x;

				if (shapeNumber == 4 || shapeNumber == 5)
				{
					_majorIntersections.Add (i);
				} else
				{
					_CityGrid [i] = 3;
				}
			}
		}

		uptownIntersections.Clear ();
		neighbourhoodIntersections.Clear ();
		midtownIntersections.Clear ();
		downtownIntersections.Clear ();

		for (int i = 0; i < _majorIntersections.Count; i++)
		{
			int checkBiome = GetBiome (_majorIntersections [i]);

			switch (checkBiome)
			{
			case 0:
				uptownIntersections.Add (_majorIntersections [i]);
				break;
			case 1:
				neighbourhoodIntersections.Add (_majorIntersections [i]);
				break;
			case 2:
				midtownIntersections.Add (_majorIntersections [i]);
				break;
			case 3:
				downtownIntersections.Add (_majorIntersections [i]);
				break;
			}
		}
	}

	/// <summary>
	/// Adds a single-level LODGroup that uses the object's own renderer. The object is culled once
	/// its screen-relative height falls below lodSize, and the same value is used as the fade
	/// width.
	/// </summary>
	public void AddLod (int whichCell, GameObject _obj, float lodSize)
	{
		LODGroup lodGroup = _obj.AddComponent<LODGroup> ();
		LOD[] lodLevels = new LOD[1];

		for (int l = 0; l < 1; l++)
		{
			Renderer[] renderers = new Renderer[1];
			renderers [0] = _obj.GetComponent <Renderer> ();

			lodLevels [l] = new LOD (lodSize, renderers);
			lodLevels [l].fadeTransitionWidth = lodSize;
		}

		lodGroup.SetLODs (lodLevels);
		lodGroup.RecalculateBounds ();
	}


	/// <summary>
	/// Returns (shape, rotation) for a road cell from a bitmask of neighbouring road cells (codes
	/// 2, 3, 4): north = 1, east = 2, south = 4, west = 8. Neighbours out of range count as not
	/// road.
	/// </summary>
	public Vector2 GetRoadType (int myIndex)
	{
		int northVal = -1;
		int southVal = -1;
		int eastVal = -1;
		int westVal = -1;

		int checkPos = myIndex + cityWidth;
		if (checkPos > 0 && checkPos < citySize)
		{
			northVal = _CityGrid [checkPos];
		}

		checkPos = myIndex - cityWidth;
		if (checkPos > 0 && checkPos < citySize)
		{
			southVal = _CityGrid [checkPos];
		}

		checkPos = myIndex + 1;
		if (checkPos > 0 && checkPos < citySize)
		{
			eastVal = _CityGrid [checkPos];
		}

		checkPos = myIndex - 1;
		if (checkPos > 0 && checkPos < citySize)
		{
			westVal = _CityGrid [checkPos];
		}

		int roadTypeNo = _CityGrid [myIndex] % 10;

		int rotationValue = 0;

		int shapeNo = 0;

		int typeValue = 0;

		// For example, roads to the north and south give 1 + 4 = 5, a straight piece with rotation
		// 0, while north, east and south give 7, a 3-way with rotation 180.
		if (northVal == 2 || northVal == 3 || northVal == 4)
		{
			typeValue = typeValue + 1;
		}

		if (eastVal == 2 || eastVal == 3 || eastVal == 4)
		{
			typeValue = typeValue + 2;
		}

		if (southVal == 2 || southVal == 3 || southVal == 4)
		{
			typeValue = typeValue + 4;
		}

		if (westVal == 2 || westVal == 3 || westVal == 4)
		{
			typeValue = typeValue + 8;
		}

		// get 4 values
		switch (typeValue)
		{
		// 0, no connections
		case 0:
		default:
			shapeNo = 0;
			break;

		// 1, single connector
		case 1:
			shapeNo = 1;
			rotationValue = 180;
			break;

		// 2, single connector
		case 2:
			shapeNo = 1;
			rotationValue = -90;
			break;

		// 3, bend
		case 3:
			shapeNo = 3;
			rotationValue = 180;
			break;

		// 4, single connector
		case 4:
			shapeNo = 1;
			rotationValue = 0;
			break;

		// 5, straight
		case 5:
			shapeNo = 2;
			rotationValue = 0;
			break;

		// 6, bend
		case 6:
			shapeNo = 3;
			rotationValue = -90;
			break;

		// 7, 3 way
		case 7:
			shapeNo = 4;
			rotationValue = 180;
			break;

		// 8, single connector
		case 8:
			shapeNo = 1;
			rotationValue = 90;
			break;

		// 9, bend
		case 9:
			shapeNo = 3;
			rotationValue = 90;
			break;

		// 10, straight
		case 10:
			shapeNo = 2;
			rotationValue = 90;
			break;

		// 11, 3 way
		case 11:
			shapeNo = 4;
			rotationValue = 90;
			break;

		// 12, bend
		case 12:
			shapeNo = 3;
			rotationValue = 0;
			break;

		// 13, 3 way
		case 13:
			shapeNo = 4;
			rotationValue = 0;
			break;

		// 14, 3 way
		case 14:
			shapeNo = 4;
			rotationValue = -90;
			break;

		// 15, 4 way
		case 15:
			shapeNo = 5;
			rotationValue = 0;
			break;
		}

		// Shape numbers: 0 isolated, 1 dead end, 2 straight, 3 bend, 4 three-way, 5 four-way.
		roadTypeNo = shapeNo;


		int checkX = myIndex % cityWidth;
		int checkY = myIndex / cityWidth;

		// ------- FORCE EXIT ROADS
        
		if ((checkX == _outsideCells.xRoadA || checkX == _outsideCells.xRoadB) && (checkY == 0 || checkY == cityHeight - 1) || (checkY == _outsideCells.yRoadA || (checkY == _outsideCells.yRoadB && (checkX == 0 || checkX == cityWidth - 1))))
		{
			// For cells that match the exit-road test against _outsideCells, a dead-end shape is
			// reported as straight, so the erosion passes do not treat those cells as dead ends.
			if (roadTypeNo == 1)
			{
				roadTypeNo = 2;
			}
		}

		return new Vector2 (roadTypeNo, rotationValue);
	}

	/// <summary>
	/// Cells of shape 0 are cleared during the scan, while dead ends are only recorded. They are
	/// erased after the scan, so removing one does not change how the others were classified in the
	/// same pass.
	/// </summary>
	void EraseDeadEnds ()
	{
		List<Vector2> deadEnds = new List<Vector2> ();
		deadEnds.Clear ();

		for (int i = 0; i < citySize; i++)
		{
			if (_CityGrid [i] == 2 || _CityGrid [i] == 3 || _CityGrid [i] == 4)
			{
				Vector2 rotData = GetRoadType (i);
				int shapeNo = (int)rotData.x;
				int rotVal = (int)rotData.y;

				bool deadEnd = false;
				bool loneRoad = false;

				if (shapeNo == 0)
				{
					loneRoad = true;
				}

				if (shapeNo == 1)
				{
					deadEnd = true;
				}

				if (loneRoad)
				{
					// grid pos 0
					_CityGrid [i] = 0;
				}

				if (deadEnd)
				{
					deadEnds.Add (new Vector2 (i, rotVal));
				}
			}
		}

		// Each recorded dead end is erased back to its nearest bend or junction.
		for (int i = 0; i < deadEnds.Count; i++)
		{
			int gridPos = (int)deadEnds [i].x;
			int rotVal = (int)deadEnds [i].y;

			EraseDeadEndRoad (gridPos, rotVal);
		}
	}

	/// <summary>
	/// Clears any road cell left with no road neighbour at all (shape 0).
	/// </summary>
	void CheckForIslandRoads ()
	{
		for (int i = 0; i < citySize; i++)
		{
			if (_CityGrid [i] == 2 || _CityGrid [i] == 3 || _CityGrid [i] == 4)
			{
				Vector2 rotData = GetRoadType (i);
				int shapeNo = (int)rotData.x;
				bool loneRoad = false;
				if (shapeNo == 0)
				{
					loneRoad = true;
				}

				if (loneRoad)
				{
					// grid pos 0
					_CityGrid [i] = 0;
				}
			}
		}
	}

	/// <summary>
	/// Uses the intersections a quarter and three quarters of the way through the list, e.g.
	/// positions 2 and 6 of 8. The list must not be empty.
	/// </summary>
	void MakeOutOfTownRoads ()
	{
		int exitCellA = _majorIntersections [(int)(_majorIntersections.Count * 0.25f)];
		int exitCellB = _majorIntersections [(int)(_majorIntersections.Count * 0.75f)];

		int checkXA = exitCellA % cityWidth;
		int checkYA = exitCellA / cityWidth;
		int checkXB = exitCellB % cityWidth;
		int checkYB = exitCellB / cityWidth;

		_outsideCells.xRoadA = checkXA;
		_outsideCells.xRoadB = checkXB;
		_outsideCells.yRoadA = checkYA;
		_outsideCells.yRoadB = checkYB;

		for (int i = 0; i < citySize; i++)
		{
			int checkX = i % cityWidth;
			int checkY = i / cityWidth;

			// Every cell on those two columns and two rows becomes road 3 across the whole grid,
			// overwriting whatever was there; the coordinates are stored in _outsideCells for
			// GetRoadType.
			if (checkX == checkXA || checkX == checkXB || checkY == checkYA || checkY == checkYB)
			{
				_CityGrid [i] = 3;
			}
		}
	}


	/// <summary>
	/// Clears candidate, square, double-wide, building, parking and code 9 cells unless at least
	/// one of their four direct neighbours is road (2, 3 or 4).
	/// </summary>
	void RemoveNonRoadBuildings ()
	{
		for (int i = 0; i < citySize; i++)
		{
			if (_CityGrid [i] == 1 || _CityGrid [i] == 7 || _CityGrid [i] == 8 || _CityGrid [i] == 9 || _CityGrid [i] == 5 || _CityGrid [i] == 6)
			{
				int roadFound = 0;
				int checkPos = i + cityWidth;
				int maxR = 1;
				// maxR is 1, so only the immediate ring is checked and the loop runs once.
				for (int j = 1; j <= maxR; j++)
				{
					checkPos = i + (cityWidth * j);
					if (checkPos > 0 && checkPos < citySize)
					{
						if (_CityGrid [checkPos] == 2 || _CityGrid [checkPos] == 3 || _CityGrid [checkPos] == 4)
						{
							roadFound++;
						}
					}

					checkPos = i - (cityWidth * j);
					if (checkPos > 0 && checkPos < citySize)
					{
						if (_CityGrid [checkPos] == 2 || _CityGrid [checkPos] == 3 || _CityGrid [checkPos] == 4)
						{
							roadFound++;
						}
					}
					checkPos = i + j;
					if (checkPos > 0 && checkPos < citySize)
					{
						if (_CityGrid [checkPos] == 2 || _CityGrid [checkPos] == 3 || _CityGrid [checkPos] == 4)
						{
							roadFound++;
						}
					}

					checkPos = i - j;
					if (checkPos > 0 && checkPos < citySize)
					{
						if (_CityGrid [checkPos] == 2 || _CityGrid [checkPos] == 3 || _CityGrid [checkPos] == 4)
						{
							roadFound++;
						}
					}

					if (roadFound == 0)
					{
						continue;
					}
					else
					{
						break;
					}
				}


				if (roadFound == 0)
				{
					_CityGrid [i] = 0;
				}
			}

		}
	}

	/// <summary>
	/// Forest thresholds: with cutOff 0.4 and stepSize 0.1, noise above 0.6, 0.5 and 0.4 gives the
	/// three forest tiers.
	/// </summary>
	public float cutOff = 0.4f;
	public float stepSize = 0.1f;

	/// <summary>
	/// Rebuilds the grid, tiles, map and player placement from the current seed and settings. The
	/// order of passes below is required, because each pass tests for codes that earlier passes
	/// wrote.
	/// </summary>
	void MakeGrid ()
	{
		loadingGrpahic.SetActive (true);

		updateGrid = false;
		// The previous tile parent is destroyed and a fresh one is created under this object, so
		// old tiles never mix with new ones.
		citySize = cityWidth * cityHeight;
		if (_worldCells)
		{
			Destroy (_worldCells);
		}
		_worldCells = new GameObject ("_World Cells");
		_worldCells.transform.parent = this.gameObject.transform;
		_worldCells.transform.localPosition = Vector3.zero;
		_worldCells.transform.localEulerAngles = Vector3.zero;


		// grid creation
		_CityGrid.Clear ();
		for (int i = 0; i < citySize; i++)
		{
			int gridValue = 0;
			int checkX = i % cityWidth;
			int checkY = i / cityWidth;

			float randomValue = Mathf.PerlinNoise ((checkX * randomVal1) + randomSeed + 9999, (checkY * randomVal1) + randomSeed + 9999);

			// With the default threshold of 0.5, cells where the noise exceeds 0.5 become
			// candidates (1) and all others start empty.
			if (randomValue > cityIntersectThreshold)
			{
				gridValue = 1;
			}

			_CityGrid.Add (gridValue);
		}

		// fill in
		_majorIntersections.Clear ();
		FindMajorIntersections ();

		for (int i = 0; i < _majorIntersections.Count; i++)
		{
			// check each direction, and stop if not allowed

			int checkX = i % cityWidth;
			int checkY = i / cityWidth;

			// With mainRoadLength 15, a variability below 0.3 gives runs of 4 cells, below 0.6
			// gives 9, and otherwise 15.
			int roadLengthOuter = mainRoadLength;

			float roadLengthVariability = Mathf.PerlinNoise ((checkX * randomVal1) + randomSeed + 9999, (checkY * randomVal1) + randomSeed + 9999);

			if (roadLengthVariability < 0.6f)
			{
				roadLengthOuter = (int)(mainRoadLength * 0.6f);
			}
			if (roadLengthVariability < 0.3f)
			{
				roadLengthOuter = (int)(mainRoadLength * 0.3f);
			}

			for (int j = 1; j < roadLengthOuter + 1; j++)
			{
				// these override each other, so last road has priority

				int checkPos = _majorIntersections [i] + (cityWidth * j);

				if (TryToPlaceRoadUpDown (checkPos, i))
				{
					break;
				} else
				{
					int growDir = 1;
					if (roadLengthVariability > 0.5f)
					{
						growDir = -1;
					}
					// Halfway along a run (j = 4 for a length of 9), a side road is grown at right
					// angles if the cell lies on the streetSpacing lattice. Up and right runs grow
					// in the negative direction when variability is above 0.5; down and left runs
					// do so when it is below 0.5.
					if (j == roadLengthOuter / 2)
					{
						if (checkPos % cityWidth % streetSpacing == 0 && (checkPos / cityWidth) % streetSpacing == 0)
						{
							GrowRoadFromPoint (growDir, 0, checkPos);
						}
					}
				}
			}

			for (int j = 1; j < roadLengthOuter + 1; j++)
			{
				int checkPos = _majorIntersections [i] - (cityWidth * j);
				if (TryToPlaceRoadUpDown (checkPos, i))
				{
					break;
				} else
				{
					int growDir = 1;
					if (roadLengthVariability < 0.5f)
					{
						growDir = -1;
					}

					if (j == roadLengthOuter / 2)
					{
						if (checkPos % cityWidth % streetSpacing == 0 && (checkPos / cityWidth) % streetSpacing == 0)
						{
							GrowRoadFromPoint (growDir, 0, checkPos);
						}
					}
				}
			}

			for (int j = 1; j < roadLengthOuter + 1; j++)
			{
				int checkPos = _majorIntersections [i] - j;
				if (TryToPlaceRoadLeftRight (checkPos, i))
				{
					break;
				} else
				{
					int growDir = 1;
					if (roadLengthVariability < 0.5f)
					{
						growDir = -1;
					}

					if (j == roadLengthOuter / 2)
					{
						if (checkPos % cityWidth % streetSpacing == 0 && (checkPos / cityWidth) % streetSpacing == 0)
						{
							GrowRoadFromPoint (0, growDir, checkPos);
						}
					}
				}
			}

			for (int j = 1; j < roadLengthOuter + 1; j++)
			{
				int checkPos = _majorIntersections [i] + j;
				if (TryToPlaceRoadLeftRight (checkPos, i))
				{
					break;
				}
				else
				{
					int growDir = 1;
					if (roadLengthVariability > 0.5f)
					{
						growDir = -1;
					}

					if (j == roadLengthOuter / 2)
					{
						if (checkPos % cityWidth % streetSpacing == 0 && (checkPos / cityWidth) % streetSpacing == 0)
						{
							GrowRoadFromPoint (0, growDir, checkPos);
						}
					}
				}
			}
		}


		// The edge erosion runs before any buildings exist, so it only reshapes candidates and
		// roads near the border.
		if (erodeEdges)
		{
			// erode at the edges
			for (int i = 0; i < citySize; i++)
			{
				int checkX = i % cityWidth;
				int checkY = i / cityWidth;

				float randomValue = Mathf.PerlinNoise ((checkX * randomVal3) + randomSeed + 9999, (checkY * randomVal3) + randomSeed + 9999);

				// Each ratio grows from 0 at the border. With cityWidth 400 and beachEdgeStart
				// 0.2, leftBeach is 0.5 at x = 40 and rightBeach is 0.5 at x = 360, so a noise
				// value above 0.5 there marks the cell as candidate. Interior ratios exceed 1 and
				// never trigger.
				float leftBeach = checkX / (cityWidth * beachEdgeStart);
				float rightBeach = 1f - (checkX - (cityWidth * (1 - beachEdgeStart))) / (cityWidth * beachEdgeStart);

				float bottomBeach = checkY / (cityHeight * beachEdgeStart);
				float topBeach = 1 - (checkY - (cityHeight * (1 - beachEdgeStart))) / (cityHeight * beachEdgeStart);

				if (randomValue > leftBeach || randomValue > rightBeach || randomValue > topBeach || randomValue > bottomBeach)
				{
					_CityGrid [i] = 1;
				}


				// The water band is narrower, and because it is applied after the beach band, a
				// cell that meets both ends up empty.
				float leftWater = checkX / (cityWidth * waterEdgeStart);
				float rightWater = 1f - (checkX - (cityWidth * (1 - waterEdgeStart))) / (cityWidth * waterEdgeStart);

				float bottomWater = checkY / (cityHeight * waterEdgeStart);
				float topWater = 1 - (checkY - (cityHeight * (1 - waterEdgeStart))) / (cityHeight * waterEdgeStart);

				if (randomValue > leftWater || randomValue > rightWater || randomValue > topWater || randomValue > bottomWater)
				{
					_CityGrid [i] = 0;
				}
			}
		}

		// Dead-end erosion runs before the intersection list is rebuilt, so demotions see the
		// eroded network.
		if (erodeDeadEndRoads)
		{
			for (int i = 0; i < deadEndRecursions; i++)
			{
				EraseDeadEnds ();
			}
		}


		_majorIntersections.Clear ();
		RefreshMajorIntersectionList ();
		CheckForIslandRoads ();





		// Exit roads are laid after erosion, so they always cross the whole grid.
		MakeOutOfTownRoads ();






		// fill in all of the exterior
		for (int i = 0; i < citySize; i++)
		{
			if (_CityGrid [i] == 1 || _CityGrid [i] == 0)
			{
				int checkX = i % cityWidth;
				int checkY = i / cityWidth;
				float randomValue = Mathf.PerlinNoise ((checkX * randomVal2) + randomSeed + 9999, (checkY * randomVal2) + randomSeed + 9999);
				if ((((int)(randomValue * 10) + 1) % singleBuildingFrequency) != 0 && randomValue > 0.5f)
				{
					_CityGrid [i] = 7;
				}
			}
		}

		// Turns every remaining empty or candidate cell into parking or building. For example,
		// with parkingLotFrequency 2, a sample of 0.05 gives (0 + 3) % 2 = 1 and becomes parking,
		// while 0.15 gives 4 % 2 = 0 and becomes a building.
		for (int i = 0; i < citySize; i++)
		{
			if (_CityGrid [i] == 1 || _CityGrid [i] == 0)
			{
				int checkX = i % cityWidth;
				int checkY = i / cityWidth;
				float randomValue = Mathf.PerlinNoise ((checkX * randomVal2) + randomSeed + 9999, (checkY * randomVal2) + randomSeed + 9999);
				if ((((int)(randomValue * 10) + 3) % parkingLotFrequency) != 0 && randomValue < 0.2f)
				{
					_CityGrid [i] = 8;
				} else
				{
					_CityGrid [i] = 7;
				}
			}
		}


		//remove all normal buildings without road adjacencies
		RemoveNonRoadBuildings ();








		// Repeats the water test with the same noise as the earlier water pass, but spares road
		// cells, so roads, including the exit roads, run out through the cleared border.
		for (int i = 0; i < citySize; i++)
		{

			// erode at the edges
			

			int checkX = i % cityWidth;
			int checkY = i / cityWidth;

			float randomValue = Mathf.PerlinNoise ((checkX * randomVal3) + randomSeed + 9999, (checkY * randomVal3) + randomSeed + 9999);

			float leftWater = checkX / (cityWidth * waterEdgeStart);
			float rightWater = 1f - (checkX - (cityWidth * (1 - waterEdgeStart))) / (cityWidth * waterEdgeStart);

			float bottomWater = checkY / (cityHeight * waterEdgeStart);
			float topWater = 1 - (checkY - (cityHeight * (1 - waterEdgeStart))) / (cityHeight * waterEdgeStart);

			if (randomValue > leftWater || randomValue > rightWater || randomValue > topWater || randomValue > bottomWater)
			{
				if (_CityGrid [i] != 2 && _CityGrid [i] != 3 && _CityGrid [i] != 4)
				{
					_CityGrid [i] = 0;
				}
			}


		}



		// add squares

		for (int i = 0; i < citySize; i++)
		{
			// Squares are placed before double-wides, so the -1 cells a square claims already
			// block double-wide partners.
			if (_CityGrid [i] == 1 || _CityGrid [i] == 7 || _CityGrid [i] == 8)
			{
				CheckForSquareClearence (i);
			}
		}

		// The noise gate in CheckForDoubleWide is tested before any neighbour, so most cells
		// return at once.
		for (int i = 0; i < citySize; i++)
		{
			if (_CityGrid [i] == 1 || _CityGrid [i] == 7 || _CityGrid [i] == 8)
			{
				CheckForDoubleWide (i);
			}
		}

		// Candidate and building cells in biomes 1 to 3 get codes 11 to 13; biome 0 keeps its
		// plain code.
		if (useBiomes)
		{
			for (int i = 0; i < citySize; i++)
			{
				int gridValue = _CityGrid [i];
				int biome = GetBiome (i);

				if (gridValue == 1 || gridValue == 7)
				{
					if (biome == 1)
					{
						gridValue = 11;
					}
					if (biome == 2)
					{
						gridValue = 12;
					}
					if (biome == 3)
					{
						gridValue = 13;
					}
				}

				_CityGrid [i] = gridValue;
			}
		}







		// Forest fills an empty cell only if all four neighbours are empty or already forest 46 to
		// 48, with neighbours out of range counting as empty. Writes go straight back into the
		// grid, so lower-index neighbours have already been decided in this pass.
		for (int i = 0; i < citySize; i++)
		{
			int gridValue = _CityGrid [i];
			if (gridValue == 0)
			{
				int northRank = -1;
				int southRank = -1;
				int eastRank = -1;
				int westRank = -1;

				int checkPos = i + cityWidth;
				if (checkPos > 0 && checkPos < citySize)
				{
					northRank = _CityGrid [checkPos];
				} else
				{
					northRank = 0;
				}

				checkPos = i - cityWidth;
				if (checkPos > 0 && checkPos < citySize)
				{
					southRank = _CityGrid [checkPos];
				} else
				{
					southRank = 0;
				}

				checkPos = i + 1;
				if (checkPos > 0 && checkPos < citySize)
				{
					eastRank = _CityGrid [checkPos];
				} else
				{
					eastRank = 0;
				}

				checkPos = i - 1;
				if (checkPos > 0 && checkPos < citySize)
				{
					westRank = _CityGrid [checkPos];
				} else
				{
					westRank = 0;
				}

				if (northRank == 0 || northRank == 46 || northRank == 47 || northRank == 48)
				{
					if (southRank == 0 || southRank == 46 || southRank == 47 || southRank == 48)
					{
						if (westRank == 0 || westRank == 46 || westRank == 47 || westRank == 48)
						{
							if (eastRank == 0 || eastRank == 46 || eastRank == 47 || eastRank == 48)
							{
								int checkX = i % cityWidth;
								int checkY = i / cityWidth;

								float randomValue = Mathf.PerlinNoise ((checkX * forestNoiseScale) + randomSeed + 9999, (checkY * forestNoiseScale) + randomSeed + 9999);
								float randomValueB = Mathf.PerlinNoise ((checkX * forestNoiseScaleB) + randomSeed + 9939, (checkY * forestNoiseScaleB) + randomSeed + 9939);

								bool altVariant = randomValueB > 0.5f;

								// The second noise field selects the alternate set 53 to 55 in
								// place of 46 to 48 for the same density tier.
								if (randomValue > (cutOff + stepSize * 2))
								{
									if (altVariant)
									{
										gridValue = 53;
									} else
									{
										gridValue = 46;
									}
								} else if (randomValue > (cutOff + stepSize))
								{
									if (altVariant)
									{
										gridValue = 54;
									} else
									{
										gridValue = 47;
									}
								} else if (randomValue > cutOff)
								{
									if (altVariant)
									{
										gridValue = 55;
									} else
									{
										gridValue = 48;
									}
								}
							}
						}
					}
				}
			}

			_CityGrid [i] = gridValue;
		}




		///////////////////
		//DONE MAKING GRID
		///////////////////

		UpdateParkingList ();

		// At least one parking lot is required, or these lookups throw. With 20 lots, start,
		// destination and quest take lots 5, 14 and 9. From level 2 on the story keeps its own.
		if (player.GetComponent<PlayerController> ().currentLevel == 0 || player.GetComponent<PlayerController> ().currentLevel == 1)
		{
		int startSpawn = (int)(parkingList.Count * 0.25f);
		startingSpawnIndex = parkingList [startSpawn];

		int destSpawn = (int)((parkingList.Count - 1) * 0.75f);
		destinationIndex = parkingList [destSpawn];


		whichQuestLot = (int)((parkingList.Count - 1)  * 0.5f);
		questIndex = parkingList [whichQuestLot];
		}


		// The prefab is active while it is cloned, so every copy starts active, and it is hidden
		// again afterwards.
		cubePrefab.SetActive (true);
		// spawn
		spawnedObjects = new List<WorldTile> ();
		spawnedObjects.Clear ();
		for (int i = 0; i < citySize; i++)
		{
			int colorVal = _CityGrid [i];

			// Walls (-1), empty cells and code 9 spawn nothing but still add a null entry, which
			// keeps spawnedObjects aligned with cell indices.
			if (colorVal != -1 && colorVal != 9 && colorVal != 0)
			{
				GameObject _spawned = Instantiate (cubePrefab, Vector3.zero, Quaternion.identity, _worldCells.transform);

				int checkX = i % cityWidth;
				int checkY = i / cityWidth;

				// A square's tile is shifted half a cell on both axes so it sits over the centre
				// of its 2x2 block.
				if (colorVal == 5) // if it is four blocks large
				{
					_spawned.transform.localPosition = new Vector3 (checkX * spacing, 0, checkY * spacing) + new Vector3 (.5f * spacing, 0, .5f * spacing);
				} else
				{
					_spawned.transform.localPosition = new Vector3 (checkX * spacing, 0, checkY * spacing);
				}
				_spawned.name = "Node_" + i;
				_spawned.GetComponent <WorldTile> ().SpawnedIn (i, checkX, checkY);
				spawnedObjects.Add (_spawned.GetComponent <WorldTile> ());
			} else
			{
				spawnedObjects.Add (null);
			}
		}
		cubePrefab.SetActive (false);

		if (centerGrid)
		{
			// centering
			_worldCells.transform.localPosition -= new Vector3 (((cityWidth - 1) / 2f) * spacing * zScale, 0, ((cityHeight - 1) / 2f) * spacing * zScale);
			// centering
		}

		// Centering first shifts the parent by half the grid extent, e.g. 199.5 cells for width
		// 400, times zScale, so the middle of the grid lands on this object's origin.
		_worldCells.transform.localScale = Vector3.one * zScale;

		// When no map texture is made, each display object is null-checked before it is hidden.
		if (createMapTexture)
		{
			minimapRenderer.SetActive (true);
			mapPlane.SetActive (true);
			minimapPlane.SetActive (true);
			MakeTexture ();
		} else
		{
			if (minimapRenderer)
			{
				minimapRenderer.SetActive (false);
			}
			if (mapPlane)
			{
				mapPlane.SetActive (false);
			}
			if (minimapPlane)
			{
				minimapPlane.SetActive (false);
			}
		}

		// populate the story locations once all has been created; from level 2 on the story list stays as the checkpoints left it
		if (player.GetComponent<PlayerController> ().currentLevel == 0 || player.GetComponent<PlayerController> ().currentLevel == 1)
		{
		storySpawnLocations.Clear ();

		for (int i = 0; i < parkingList.Count; i++)
		{
			if (parkingList [i] != destinationIndex && parkingList [i] != startingSpawnIndex)
			{
				storySpawnLocations.Add (parkingList [i]);
			}
		}

			// The code check guards the spawnedObjects lookup, which holds null for cells that
			// spawned nothing.
			if (_CityGrid [destinationIndex] == 2 || _CityGrid [destinationIndex] == 3 || _CityGrid [destinationIndex] == 4 || _CityGrid [destinationIndex] == 8)
			{
				destinationPos = spawnedObjects [destinationIndex].gameObject.transform.position;
				destinationCollider.transform.position = destinationPos + new Vector3 (1, 0, 1);
				destinationOutfit.Randomize ();
			}

			if (_CityGrid [startingSpawnIndex] == 2 || _CityGrid [startingSpawnIndex] == 3 || _CityGrid [startingSpawnIndex] == 4 || _CityGrid [destinationIndex] == 8)
			{
				spawnPoint = spawnedObjects [startingSpawnIndex].gameObject.transform.position;
				playerHome = spawnPoint;
			}

			if (_CityGrid [questIndex] == 2 || _CityGrid [questIndex] == 3 || _CityGrid [questIndex] == 4 || _CityGrid [questIndex] == 8)
			{
				questCollider.transform.position = spawnedObjects [questIndex].gameObject.transform.position + new Vector3 (-1, 0, -1);
			}
		}

		PlayerController thisPlayer = player.GetComponent<PlayerController> ();

		// The player is lifted one unit above the spawn tile and given the tile's yaw.
		player.transform.position = spawnPoint + new Vector3 (0, 1, 0);
		player.transform.localEulerAngles = new Vector3 (0, spawnedObjects [startingSpawnIndex].gameObject.transform.localEulerAngles.y, 0);

		thisPlayer.vehicleTiltNull.transform.localEulerAngles = Vector3.zero;

		// fix the camera to look at the blip
		GameObject camFixOb = thisPlayer.camRig.gameObject;
		// The camera rig turns toward the destination and then keeps only its yaw, so it stays
		// level.
		camFixOb.transform.LookAt (destinationCollider.transform);
		camFixOb.transform.localEulerAngles = new Vector3 (0, camFixOb.transform.localEulerAngles.y, 0);
		// fix the camera to look at the blip

		// set the distance the player is away from their destination
		float distFromWork = Vector3.Distance (spawnPoint, destinationPos);
		// Straight-line distance from spawn to destination, handed to the player controller as its
		// starting work distance.
		thisPlayer.startingWorkDistance = distFromWork;
		thisPlayer.quitYourJob = false;

		loadingGrpahic.SetActive (false);

		// Batching runs after every tile is spawned and positioned, since combined static meshes
		// are not meant to move afterwards.
		if (staticBatchMeshes)
		{
			StaticBatchingUtility.Combine (_worldCells);
		}

		// mapReady is set only after the grid, tiles and player are all in place; the road system
		// is then reset and rebuilt from the new grid.
		mapReady = true;

		roadMaker.ResetSpawnedCars ();
		roadMaker.RefreshRoadSystem ();

	}
}
