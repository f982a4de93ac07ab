using UnityEngine;

public class WorldTile : MonoBehaviour
{
    public Mesh[] meshes;
    public int myIndex;
    public int myXvalue, myYvalue;
    public bool isRoad;
    public CityMaker _cityMaker;
    public int currentMesh, cellAbove, cellBelow, cellLeft, cellRight;
    public bool useFrustrumCulling, useDistanceCulling;
    private int maxRenderDistance = 15, frustramAngle = 20;
    public bool isTransitionRoad;
    [Space]
    public bool hasBikeLane = true, tryToFaceRoads = true;
    public MeshFilter _meshFilter;
    public MeshRenderer _meshRenderer;
    public MeshCollider _meshCollider;

    public void SpawnedIn(int newIndex, int newX, int newY)
    {
        myIndex = newIndex;
        myXvalue = newX;
        myYvalue = newY;

        //here we should check if we are a road
        isRoad = _cityMaker._CityGrid[myIndex] == 2 || _cityMaker._CityGrid[myIndex] == 3 || _cityMaker._CityGrid[myIndex] == 4;
        CheckSurroundings();
    }

    public void CheckSurroundings()//make sure we only get array index values INSIDE the city grid limits or the game will break otherwise- same goes for multiple checks down below
    {
        //store references to surrounding values for array positions. If the result is -1 it means its out of bounds
        int aboveValue = -1;
        int belowValue = -1;
        int leftValue = -1;
        int rightValue = -1;
        //a neighbour past the grid's edge counts as empty, not as the last tile's
        cellAbove = cellBelow = cellLeft = cellRight = 0;

        //calculate assets above and below
        int state = myIndex + _cityMaker.cityWidth;
        if (state > 0 && state < _cityMaker.citySize)
        {
            aboveValue = state;
            cellAbove = _cityMaker._CityGrid[state];
        }

        state = myIndex - _cityMaker.cityWidth;
        if (state >= 0 && state < _cityMaker.citySize)
        {
            belowValue = state;
            cellBelow = _cityMaker._CityGrid[state];
        }

        //calculate assets to the left and right, within this row
        state = myIndex + 1;
        if (state % _cityMaker.cityWidth != 0 && state < _cityMaker.citySize)
        {
            rightValue = state;
            cellRight = _cityMaker._CityGrid[state];
        }
        state = myIndex - 1;
        if (myIndex % _cityMaker.cityWidth != 0 && state < _cityMaker.citySize)
        {
            leftValue = state;
            cellLeft = _cityMaker._CityGrid[state];
        }

        /*
        BEFORE WE DO ROAD CALCULATIONS  , WE DO ALL OTHER PROPS
        */

        //start with lamp VS lamp variation
        currentMesh = _cityMaker._CityGrid[myIndex];
        //get these sub-meshes out of the way
        if (currentMesh == 11 || currentMesh == 12 || currentMesh == 13)
        {
            // Coordinates here come from the index, not from myXvalue/myYvalue; they agree only if
            // SpawnedIn was given index = y * cityWidth + x.
            int xCoord = myIndex % _cityMaker.cityWidth;
            int yCoord = myIndex / _cityMaker.cityWidth;
            //do a rotation based on coords calculation
            float noise = Mathf.PerlinNoise(xCoord * _cityMaker.randomVal2 + _cityMaker.randomSeed + 999, yCoord * _cityMaker.randomVal2 + _cityMaker.randomSeed + 999); //calculate perlin noise
            // PerlinNoise gives roughly 0..1, so noise*30 truncated and mod 4 picks one of 0, 90,
            // 180, 270 degrees. For example noise 0.5 gives 15 % 4 = 3, so 270.
            int rotation = ((int)(noise * 30) % 4) * 90; //calculate mod division value
            transform.localEulerAngles = new Vector3(0, rotation, 0);

            if (currentMesh == 11)
            {//anim light variations
                // Variant offset cycles with the index: for index 10, 10 % 4 = 2, so type 11
                // becomes mesh 26.
                int varOffset = myIndex % 4;
                currentMesh = 24 + varOffset;
            }

            if (currentMesh == 12)
            {//wall light variations
                int varOffset = myIndex % 4;
                currentMesh = 28 + varOffset;
            }

            if (currentMesh == 13)
            {//wall light variations
                // Mod 13 spreads type 13 over meshes 32 to 44.
                int varOffset = myIndex % 13;
                currentMesh = 32 + varOffset;
            }
        }

        if (currentMesh == 1 || currentMesh == 7 || currentMesh == 9) //do calculations for tall buildings iterating values
        {
            //calculate offset on where to start at iterator
            int offset = 0;

            //do a rotation based on coords calculation
            int xCoord = myIndex % _cityMaker.cityWidth;
            int yCoord = myIndex / _cityMaker.cityWidth;
            float noise = Mathf.PerlinNoise(xCoord * _cityMaker.randomVal2 + _cityMaker.randomSeed + 999, yCoord * _cityMaker.randomVal2 + _cityMaker.randomSeed + 999); //calculate perlin noise

            //do a secondary calculation for a offset variant
            if (noise > 0.15f && noise <= 0.3f)
            {
                currentMesh = 16;
            }

            if (noise > 0.45f && noise <= 0.6f)
            {
                currentMesh = 17;
            }

            if (noise > 0.6f && noise <= 0.85f)
            {
                currentMesh = 18;
            }

            if (noise > 0.85f && noise <= 1f)
            {
                currentMesh = 19;
            }

            offset = ((int)(noise * 30) % 4) * 90;
            transform.localEulerAngles = new Vector3(0, offset, 0);
        }

        if (currentMesh == 46 || currentMesh == 47 || currentMesh == 48)
        {
            //do a rotation based on coords calculation
            int offset = 0;
            int xCoord = myIndex % _cityMaker.cityWidth;
            int yCoord = myIndex / _cityMaker.cityWidth;
            float val = Mathf.PerlinNoise(xCoord * _cityMaker.randomVal2 + _cityMaker.randomSeed + 999, yCoord * _cityMaker.randomVal2 + _cityMaker.randomSeed + 999); //calculate perlin noise
            offset = ((int)(val * 30) % 4) * 90;
            transform.localEulerAngles = new Vector3(0, offset, 0);
        }

        if (currentMesh == 5)
        {
            int xCoord = myIndex % _cityMaker.cityWidth;
            int yCoord = myIndex / _cityMaker.cityWidth;
            float val = Mathf.PerlinNoise(xCoord * _cityMaker.randomVal2 + _cityMaker.randomSeed + 999, yCoord * _cityMaker.randomVal2 + _cityMaker.randomSeed + 999);
            // The cast truncates val*1.213*12321, which spreads noise in 0..1 over 0 to 14945,
            // so cal takes 0, 1 and 2 about equally.
            int cal = ((int)(val * 1.213f * 12321) % 3);

            if (cal == 1)
            {
                currentMesh = 50;
            }
            if (cal == 2)
            {
                currentMesh = 51;
            }
        }

        //turn towards road
        if (currentMesh != 5 && currentMesh != 6 && tryToFaceRoads)
        {
            int val = 0;
            int mod = 0;
            //burst through +/- checks for this by adding or subtracting grid ints
            /*
			 * +-----+
			 * |  1  |
			 * +-----+
			 * | 4 2 | Road Table Legend
			 * +-----+
			 * |  3  |
			 * +-----+
			 */
            // +values when reading offsets for rotations turns clockwise, just in case we need to know this later
            if (cellAbove == 2 || cellAbove == 3 || cellAbove == 4)
            {
                mod = 0;
                val++;
            }
            if (cellRight == 2 || cellRight == 3 || cellRight == 4)
            {
                mod = 90;
                val++;
            }
            if (cellBelow == 2 || cellBelow == 3 || cellBelow == 4)
            {
                mod = 180;
                val++;
            }
            if (cellLeft == 2 || cellLeft == 3 || cellLeft == 4)
            {
                mod = 270;
                val++;
            }

            //do not face road pieces theirselves
            if (val != 0) { transform.localEulerAngles = new Vector3(0, mod, 0); }
        }

        /*
        First, see if we are a road coord
        */

        int roadRotation = 0;
        int roadPiece = 0;

        if (isRoad)
        {
            //do even/odd road variations -1 for road type variant offset
            /*
			 * +-----+
			 * |  1  |
			 * +-----+
			 * | 4 2 | Road Table Legend
			 * +-----+
			 * |  3  |
			 * +-----+
			 */
            int roadMask = 0;
            // Neighbour road flags form a 4-bit mask: above=1, right=2, below=4, left=8. A tile
            // with road above and below gives 1+4=5, a straight; all four gives 15, a 4-way.
            if (cellAbove == 2 || cellAbove == 3 || cellAbove == 4) { roadMask += 1; }
            if (cellRight == 2 || cellRight == 3 || cellRight == 4) { roadMask += 2; }
            if (cellBelow == 2 || cellBelow == 3 || cellBelow == 4) { roadMask += 4; }
            if (cellLeft == 2 || cellLeft == 3 || cellLeft == 4) { roadMask += 8; }
            switch (roadMask)
            {
                //cases go clockwise counting up around the board
                //DEAD ENDS
                case 1: roadPiece = 1; roadRotation = 180; break; //top
                case 2: roadPiece = 1; roadRotation = -90; break; //right
                case 4: roadPiece = 1; roadRotation = 0; break; //bottom
                case 8: roadPiece = 1; roadRotation = 90; break; //left

                //STRAIGHTS
                case 5: roadPiece = 2; roadRotation = 0; break; //top down
                case 10: roadPiece = 2; roadRotation = 90; break; //left right

                //CORNERDS START FROM BOTTOM TO TOP
                case 3: roadPiece = 3; roadRotation = 180; break; //top right
                case 6: roadPiece = 3; roadRotation = -90; break; //right bottom
                case 12: roadPiece = 3; roadRotation = 0; break; //bottom left
                case 9: roadPiece = 3; roadRotation = 90; break; //left top

                //3 WAYS
                case 14: roadPiece = 4; roadRotation = -90; break; //left right bottom
                case 7: roadPiece = 4; roadRotation = 180; break; //top right left
                case 11: roadPiece = 4; roadRotation = 90; break; //left top bottom
                case 13: roadPiece = 4; roadRotation = 0; break; //top right bottom

                //4 WAYS
                case 15: roadPiece = 5; roadRotation = 0; break; //top right left bottom

                case 0://do this by default
                default: roadPiece = 0; break;
            }

            // Road meshes sit at 10 plus the piece kind: 10 no road neighbours, 11 dead end, 12
            // straight, 13 corner, 14 3-way, 15 4-way. The mesh array must keep that order.
            currentMesh = 10 + roadPiece;
            transform.localEulerAngles = new Vector3(0, roadRotation, 0);

            //change only to cloverleaf road types
            if (currentMesh == 12) //we only do this for roads that connect to themselves however that makes this scan a much smaller group of roads to work with. Up/down/left/right are unaffected
            {
                isTransitionRoad = false;
                int rot = 0;
                hasBikeLane = true;

                //straightaways
                if (roadMask == 5) //if we are facing up/down basically - meaning + cell index will be a +25 value amount because width == 25 (if move upwards 1 tile, add cityWidth to our index value)
                {
                    //here, we should check if the top/bottom of the straitway is a different road or not
                    Vector2 aboveCheck = GetRoadValue(aboveValue);
                    Vector2 belowCheck = GetRoadValue(belowValue);

                    /*
					 * -------
					 *   |b|
					 * -------
					 *   |c|
					 * -------
					 *   |a|
					 * -------
					 */

                    //a) if the bottom is a transition road, we simply set top as transition road
                    if ((int)aboveCheck.x == 2 && (int)belowCheck.x == 2) { currentMesh = 20; } //special case - on a cross type thing. have to do this as a special case so that the grid can take a hybrid basic road tile [cross] and change it to a bi-directional version

                    //b) if the top is a transition road
                    else if ((int)aboveCheck.x == 2 && (int)belowCheck.x != 2) { isTransitionRoad = true; }

                    //c) if the bottom is a transition road, we set TOP to be transition and change our rotation
                    else if ((int)aboveCheck.x != 2 && (int)belowCheck.x == 2) { isTransitionRoad = true; rot = 180; }

                    //d) if neither are transition roads
                    if ((int)aboveCheck.x != 2 && (int)belowCheck.x != 2) { currentMesh = 12; }
                }
                else if (roadMask == 10)//same stuff but facing left/right
                {
                    //here, we should check if the left/right of the straitway is a different road or not
                    Vector2 leftCheck = GetRoadValue(leftValue);
                    Vector2 rightCheck = GetRoadValue(rightValue);

                    /*
					 * -------
					 *    b
					 * |a|c|b|
					 * -------
					 */
                    if ((int)leftCheck.x == 2 && (int)rightCheck.x == 2) { if (roadRotation == 90 || roadRotation == -90 || roadRotation == 270 || roadRotation == -270) { currentMesh = 21; hasBikeLane = false; /*transverse version with no bike lane*/  } else { currentMesh = 20; } }
                    else if ((int)leftCheck.x == 2 && (int)rightCheck.x != 2) { isTransitionRoad = true; rot = 180; }
                    else if ((int)leftCheck.x != 2 && (int)rightCheck.x == 2) { isTransitionRoad = true; }
                    if ((int)leftCheck.x != 2 && (int)rightCheck.x != 2) { currentMesh = 12; }
                }

                //WHEN DO WE DO BIKE LANE CHANGES!!!
                if (isTransitionRoad) //cloverleafs/transition roads
                {
                    // no bike lane for transverse pieces
                    if (roadRotation == 90 || roadRotation == -90 || roadRotation == 270 || roadRotation == -270) { currentMesh = 23; hasBikeLane = false; }
                    else { currentMesh = 22; }
                    transform.localEulerAngles += new Vector3(0, rot, 0);
                }
            }
        }

        //this is for road repair
        if (currentMesh == 11)
        {
            if (myXvalue == 0 || myXvalue == _cityMaker.cityWidth - 1 || myYvalue == 0 || myYvalue == _cityMaker.cityHeight - 1)
            {
                currentMesh = 49;
            }
        }

        //make streetlight variations alternative
        if (
            currentMesh == 24 ||
            currentMesh == 25 ||
            currentMesh == 26 ||
            currentMesh == 27
            )
        {
            // Streetlights alternate in a checkerboard: when x + y is odd, meshes 24 to 27 move to
            // 56 to 59.
            if ((myXvalue + myYvalue) % 2 == 1)
            {
                switch(currentMesh)
                {
                    case 24: currentMesh = 56; break;
                    case 25: currentMesh = 57; break;
                    case 26: currentMesh = 58; break;
                    case 27: currentMesh = 59; break;
                }

            }
        }

        UpdateTile();
    }

    public Vector2 GetRoadValue(int cellIndex)
    {
        //the neighbour's own surroundings, empty past the grid's edge
        int cellAbove = 0, cellBelow = 0, cellLeft = 0, cellRight = 0;

        //calculate assets above and below
        int state = cellIndex + _cityMaker.cityWidth;
        if (state > 0 && state < _cityMaker.citySize)
        {
            cellAbove = _cityMaker._CityGrid[state];
        }

        state = cellIndex - _cityMaker.cityWidth;
        if (state >= 0 && state < _cityMaker.citySize)
        {
            cellBelow = _cityMaker._CityGrid[state];
        }

        //calculate assets to the left and right, within this row
        state = cellIndex + 1;
        if (state % _cityMaker.cityWidth != 0 && state < _cityMaker.citySize)
        {
            cellRight = _cityMaker._CityGrid[state];
        }
        state = cellIndex - 1;
        if (cellIndex % _cityMaker.cityWidth != 0 && state < _cityMaker.citySize)
        {
            cellLeft = _cityMaker._CityGrid[state];
        }

        // GetRoadValue overwrites this tile's currentMesh as it works; CheckSurroundings only
        // calls it after the road mask is built and before currentMesh is set again, so moving
        // that call earlier would corrupt the tile's own state.
        currentMesh = _cityMaker._CityGrid[cellIndex] % 10;
        //project values into something to return/restore
        int roadPiece = 0;
        int roadRotation = 0;
        int roadMask = 0;
        if (cellAbove == 2 || cellAbove == 3 || cellAbove == 4) { roadMask += 1; }
        if (cellRight == 2 || cellRight == 3 || cellRight == 4) { roadMask += 2; }
        if (cellBelow == 2 || cellBelow == 3 || cellBelow == 4) { roadMask += 4; }
        if (cellLeft == 2 || cellLeft == 3 || cellLeft == 4) { roadMask += 8; }
        switch (roadMask)
        {
            //cases go clockwise counting up around the board
            //DEAD ENDS
            case 1: roadPiece = 1; roadRotation = 180; break; //top
            case 2: roadPiece = 1; roadRotation = -90; break; //right
            case 4: roadPiece = 1; roadRotation = 0; break; //bottom
            case 8: roadPiece = 1; roadRotation = 90; break; //left

            //STRAIGHTS
            case 5: roadPiece = 2; roadRotation = 0; break; //top down
            case 10: roadPiece = 2; roadRotation = 90; break; //left right

            //CORNERDS START FROM BOTTOM TO TOP
            case 3: roadPiece = 3; roadRotation = 180; break; //top right
            case 6: roadPiece = 3; roadRotation = -90; break; //right bottom
            case 12: roadPiece = 3; roadRotation = 0; break; //bottom left
            case 9: roadPiece = 3; roadRotation = 90; break; //left top

            //3 WAYS
            case 14: roadPiece = 4; roadRotation = -90; break; //left right bottom
            case 7: roadPiece = 4; roadRotation = 180; break; //top right left
            case 11: roadPiece = 4; roadRotation = 90; break; //left top bottom
            case 13: roadPiece = 4; roadRotation = 0; break; //top right bottom

            //4 WAYS
            case 15: roadPiece = 5; roadRotation = 0; break; //top right left bottom

            case 0://do this by default
            default: roadPiece = 0; break;
        }
        return new Vector2(roadPiece, roadRotation);
    }

    public void UpdateTile()
    {
        // currentMesh must be a valid index into meshes, or this throws.
        _meshFilter.mesh = meshes[currentMesh];
        _meshCollider.sharedMesh = meshes[currentMesh];

        if (_cityMaker.useLodCulling)
        {
            //check if value not within range
            if (currentMesh < 33 || currentMesh > 40) { _cityMaker.AddLod(currentMesh, gameObject, 0.021f); } //simple bounds to non LOD objects
            else { _cityMaker.AddLod(currentMesh, gameObject, 0.026f); } //LOD
        }
    }

    public void UpdateCulling()
    {

        //do both of these
        if (useFrustrumCulling && useDistanceCulling)
        {
            //calculate Distance in x/y plane only
            float distance = Vector2.Distance(_cityMaker.roadMaker.coords, new Vector2(myXvalue, myYvalue));
            bool distanceCheck = distance > maxRenderDistance;

            //calculate FC angles
            float maxFcAngle = frustramAngle - _cityMaker.player.transform.eulerAngles.y;
            float minFcAngle = -frustramAngle - _cityMaker.player.transform.eulerAngles.y;
            //sort or get correct values for fc's
            if (maxFcAngle < minFcAngle)
            {
                float oldMin = minFcAngle;
                minFcAngle = maxFcAngle;
                maxFcAngle = oldMin;
            }
            //turn into relative 180/-180 angles, as the cell angle is below
            minFcAngle %= 360;
            maxFcAngle %= 360;
            if (maxFcAngle > 180) { maxFcAngle -= 360; }
            if (maxFcAngle < -180) { maxFcAngle += 360; }
            if (minFcAngle > 180) { minFcAngle -= 360; }
            if (minFcAngle < -180) { minFcAngle += 360; }

            //fetch angle of cell and player
            float angleCell = Mathf.Atan2(_cityMaker.roadMaker.coords.y - myYvalue, _cityMaker.roadMaker.coords.x - myXvalue) * Mathf.Rad2Deg + 90;
            angleCell %= 360f;

            if (angleCell < -180)
            {
                angleCell += 360;
            }

            if (angleCell > 180)
            {
                angleCell -= 360;
            }

            // A cone that crosses 180/-180 has min above max and holds the angles outside them.
            bool angleCheck = minFcAngle < maxFcAngle ? angleCell < maxFcAngle && angleCell > minFcAngle : angleCell < maxFcAngle || angleCell > minFcAngle;

            // These prints run for every tile on each call while both culling modes are on.
            print("RESULTS for cell : " + myIndex + ", " + angleCheck +
                " - a: " + angleCell +
                " - min: " + minFcAngle +
                " - max: " + maxFcAngle);

            print("A is " + angleCell + " and D is " + distance);

            if (!distanceCheck && angleCheck) { _meshRenderer.enabled = true; }
            else { _meshRenderer.enabled = false; }
        }

        //frustum culling will take priority regardless of whether or not we are in range or not
        if (useFrustrumCulling && !useDistanceCulling)
        {

            //calculate FC angles
            float extra = frustramAngle - _cityMaker.player.transform.eulerAngles.y;
            float minFcAngle = -frustramAngle - _cityMaker.player.transform.eulerAngles.y;
            // C# % keeps the sign of its left operand, so -200 % 360 is -200, which the checks
            // below then turn into 160.
            float maxFcAngle = extra % 360;
            //sort or get correct values for fc's
            minFcAngle %= 360;
            maxFcAngle %= 360;   //restrict 60-120 kind of deal, normal clamp between 0-360

            if (maxFcAngle > 180) { maxFcAngle -= 360; } //turns into relitive 180/-180 angle stuff
            if (maxFcAngle < -180) { maxFcAngle += 360; }

            if (minFcAngle > 180) { minFcAngle -= 360; }
            if (minFcAngle < -180) { minFcAngle += 360; }

            //fetch angle of cell and player
            float angleCell = Mathf.Atan2(_cityMaker.roadMaker.coords.y - myYvalue, _cityMaker.roadMaker.coords.x - myXvalue) * Mathf.Rad2Deg + 90;
            angleCell %= 360f;

            if (angleCell < -180)
            {
                angleCell += 360;
            }

            if (angleCell > 180)
            {
                angleCell -= 360;
            }

            // A cone that crosses 180/-180 has min above max and holds the angles outside them.
            bool angleCheck = minFcAngle < maxFcAngle ? angleCell < maxFcAngle && angleCell > minFcAngle : angleCell < maxFcAngle || angleCell > minFcAngle;

            if (angleCheck) { _meshRenderer.enabled = true; }
            else { _meshRenderer.enabled = false; }

            if (myIndex == 1000)
            {
                print("For cell 1000 values are:  x- " + myXvalue + " | y- " + myYvalue + " | roadmaker player coords:  x- " + _cityMaker.roadMaker.coords.x + " | y- " + _cityMaker.roadMaker.coords.y);
            }
        }

        //distance culling will take priority regardless of frustum being in our out of range
        if (!useFrustrumCulling && useDistanceCulling)
        {
            //calculate Distance in x/y plane only
            float distance = Vector2.Distance(_cityMaker.roadMaker.coords, new Vector2(myXvalue, myYvalue));
            // Exactly 15 tiles away still renders; the combined branch above hides only when
            // distance is over 15.
            if (distance <= maxRenderDistance) { _meshRenderer.enabled = true; }
            else { _meshRenderer.enabled = false; }
        }
    }
}
