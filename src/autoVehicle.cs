/*
 * Drives an AI car, bicycle or pedestrian along a chain of goal triggers by pushing its rigidbody.
 * Entering a GoalData trigger whose nodeUser matches the vehicle's type makes its nextGoal the new
 * target. Each physics step then measures the signed yaw d to that target through _looker, builds
 * turnMomentum and momentum, and applies yaw and force. Staggered raycasts set halt when anything
 * but a waypoint is ahead, and RagdollStrike hands control to the ragdoll. The grid cell is
 * recomputed from CityMaker's scale and size each step, and driving stops while the player's
 * controls are frozen.
 */
using UnityEngine;

public class AutoVehicle : MonoBehaviour {
    public GameObject currentTarget;
    public bool distributeRaycasts = true;
    public float turnSpeed = 1;
    public float moveSpeed = 5;
    /// <summary>
    /// Upper bound of a per-vehicle bonus added to moveSpeed; Start truncates a random value below
    /// it to an int.
    /// </summary>
    public float extraMoveSpeedRandom = 50000;
    Vector3 targetSpot = new Vector3(-1,-1,-1);
    public float triggerDist = 2;
    public int xoffset = 1;
    public int yoffset = 1;
    public enum aiType { car, bicycle, human, Main }
    public aiType myAiType;
    public bool canRagdoll = true;
    /// <summary>
    /// Drive scale from 0 to 1 multiplying the applied force. OnEnable sets it to 1, it rises while
    /// driving and falls fast under halt.
    /// </summary>
    float momentum = 0.6f;
    public Mesh[] vehicleMeshes;
    public int currentMesh;
    int extraSpeed;
    public float targetDist;
    /// <summary>
    /// -1 matches no lockAxis value, so the first non-ragdoll step always applies constraints.
    /// </summary>
    int lastWhichAxis = -1;

    public enum lockAxis { none, lockZ, lockXandZ }
    public bool leftRaycast;
    public bool rightRaycast;
    public float rayLen;
    public GameObject[] raycastPoints;
    public bool useTurnMomentum = true;
    public int myVehicleIndex;
    public GameObject _looker;
    public PlayerController player;
    public CityMaker _cityMaker;
    public Rigidbody _rb;
    public int xCell, yCell;
    public int currentCell;
    public Vector2 coords;
    /// <summary>
    /// Signed yaw from the vehicle to its target in -180..180 degrees, taken from _looker.
    /// </summary>
    public float d;
    public bool halt;
    public int xDiff, yDiff;
    public bool ragdollMode;
    public RagdollController _ragdollController;
    float ragdollSince;
    public GameObject nightLights;
    public int currentColourIndex;
    public MeshRenderer vehicleMesh;
    float lastNightLightCheck;
    public Animator _anim;
    public float currentSpeed;
    Vector3 moveDir;
    public bool causeRagdoll;
    public bool halted;
    public lockAxis lockWhichAxis;
    public float enabledSince;
    public float turnMomentum;
    public float playerDist;

    public bool looking;
    public GameObject tilter;
    float lastSound;
    public float lastRaycast;

    // Use this for initialization
    void Start () {
        halted = false;
        extraSpeed = (int)Random.Range(0f, extraMoveSpeedRandom);
    }

    public void RandomizeVehicleMesh()
    {
        if (myAiType != aiType.car)
            return;

        currentMesh = Random.Range(0, vehicleMeshes.Length);
        vehicleMesh.GetComponent<MeshFilter>().mesh = vehicleMeshes[currentMesh];
    }

    void OnTriggerEnter(Collider other)
    {
        // Goal triggers are ignored for 1.5 s after enabling, and only goals for this vehicle's
        // type advance the target.
        if (Time.time - enabledSince > 1.5f &&  other.GetComponent<GoalData>() && other.GetComponent<GoalData>().nodeUser == myAiType)
        {
            currentTarget = other.GetComponent<GoalData>().nextGoal;
            targetSpot = other.GetComponent<GoalData>().nextGoal.transform.position;
        }
    }

    void OnEnable()
    {
        // Resets motion each time the object is enabled, so it starts still, unhalted and at full
        // momentum. enabledSince also drives the 1.5 s trigger window and the 0.5 s heading
        // window.
        enabledSince = Time.time;
        RandomizeVehicleMesh();
        halted = false;
        _rb.velocity = Vector3.zero;
        _rb.angularVelocity = Vector3.zero;
        turnMomentum = 0;
        momentum = 1;
    }

    public void PickRandomColour()
    {
        currentColourIndex = Random.Range(0, _cityMaker.GetComponent<ColourSet>().bikeColours.Length);
        vehicleMesh.material.SetColor("_Color", _cityMaker.GetComponent<ColourSet>().bikeColours[currentColourIndex]);
    }

    public void RagdollStrike()
    {
        // Cars never ragdoll, and other types that can ragdoll switch only once. A type that
        // cannot ragdoll is instead halted with ragdollMode set, which keeps its axis locks but
        // stops raycasts and steering.
        if (canRagdoll)
        {
            if (myAiType == aiType.car)
                return;
            if (!ragdollMode)
            {
                ragdollMode = true;
                _ragdollController.ActivateRagdoll();
                print("VEHICLE IS RAGDOLLING");
                ragdollSince = Time.time;
            }
        }
        else
        {
            halted = true;
            ragdollMode = true;
        }
    }

    void LookAtCharacter()
    {
        // Turns the head toward the player while the player is close by
        playerDist = Vector3.Distance(player.transform.position, this.transform.position);
        // Recomputed every step, so looking turns off again once the player is 10 units or more
        // away.
        _ragdollController.looking = playerDist<10f;
    }

    void FixedUpdate () {
        if(currentTarget != null)
        {
            _looker.transform.LookAt(currentTarget.transform);
            // Keeping only the yaw makes d a pure heading difference; 350 is mapped to -10.
            _looker.transform.localEulerAngles = new Vector3(0, _looker.transform.localEulerAngles.y, 0);
            d = _looker.transform.localEulerAngles.y;
            if (d > 180f)
            {
                d -= 360f;
            }
        }
        
        if (causeRagdoll)
        {
            causeRagdoll = false;
            RagdollStrike();
        }

        if (_ragdollController && _ragdollController.useHeadLook)
        {
            LookAtCharacter();
        }

        moveDir = transform.InverseTransformDirection(_rb.velocity);
        currentSpeed = moveDir.z;
        // The halt check is nested under the _anim null test, so nothing is set without an
        // animator. The parameter is forward local speed times 0.2.
        if(_anim!=null)
        if (halted || halt)
        {
            _anim.SetFloat("moveSpeed", 0);
        }
        else
        {
            _anim.SetFloat("moveSpeed", currentSpeed * 0.2f);
        }

        if(nightLights && Time.time - lastNightLightCheck > 3f)
        {
            lastNightLightCheck = Time.time;
            nightLights.SetActive(_cityMaker.roadMaker._timeOfDay.lightState);
        }


        // RAGDOLL IS ON SO NO CONTROL
        if (ragdollMode && !halted)
        {
            _rb.constraints = RigidbodyConstraints.None;
        }
        else
        {
            // Constraints are reassigned only when lockWhichAxis changes, while the angle clamp
            // below runs on every step.
            if (lastWhichAxis != (int)lockWhichAxis)
            {
                lastWhichAxis = (int)lockWhichAxis;
                if (lockWhichAxis == lockAxis.lockZ)
                {
                    _rb.constraints = RigidbodyConstraints.FreezeRotationZ;
                }
                else if (lockWhichAxis == lockAxis.lockXandZ)
                {
                    _rb.constraints = RigidbodyConstraints.FreezeRotationZ| RigidbodyConstraints.FreezeRotationX;
                }
                else if (lockWhichAxis == lockAxis.none)
                {
                    _rb.constraints = RigidbodyConstraints.None;
                }
            }

            

            if (lockWhichAxis == lockAxis.lockZ)
            {
                this.transform.localEulerAngles = new Vector3(this.transform.localEulerAngles.x, this.transform.localEulerAngles.y, 0);
            }
            else if (lockWhichAxis == lockAxis.lockXandZ)
            {
                this.transform.localEulerAngles = new Vector3(0, this.transform.localEulerAngles.y, 0);
            }
        }
            

        // GET WHICH CELL WE ARE ON

        xCell = (int)((int)transform.position.x / _cityMaker.zScale + _cityMaker.cityWidth / 2 - xoffset);
        // yCell comes from world z the same way xCell comes from x.
        yCell = (int)((int)transform.position.z / _cityMaker.zScale + _cityMaker.cityHeight / 2 - yoffset);
        // Row-major cell index. With x = 25, zScale 10, cityWidth 20 and xoffset 1, xCell is 2 +
        // 10 - 1 = 11, and with yCell 3 the index is 11 + 3 × 20 = 71.
        currentCell = xCell + yCell * _cityMaker.cityWidth;
        coords = new Vector2(xCell, yCell);

        // DETERMINE WHICH CELL BELOW THE PLAYER WE ARE ON - WE'LL USE THAT TO DETERMINE IF A VEHICLE IS IN THE DIRECT VICINITY OF A PERSON
        xDiff = _cityMaker.roadMaker.xCell - xCell;
        yDiff = _cityMaker.roadMaker.yCell - yCell;

        // With controls frozen the vehicle keeps its bookkeeping but casts no rays and gets no
        // turn or force.
        if (player.freezeControls)
        {
            return;
        }


        if (ragdollMode == false)
        {
            // Each vehicle casts only on ticks whose remainder by 45 matches its index's, e.g.
            // index 50 on ticks 5, 50, 95. halt keeps its last result in between.
            if (!distributeRaycasts || (distributeRaycasts && _cityMaker.roadMaker.distributionTicks % 45 == myVehicleIndex % 45))
            {
                CheckRaycasts();
            }
        }

        

        if (!ragdollMode && !halt && currentTarget != null)
        {
                
        

            targetDist =  Vector3.Distance(this.gameObject.transform.position, currentTarget.transform.position);

                        

            // With turn momentum, a heading error over 12° builds momentum at 0.2 per second and
            // 3° to 12° at 0.08, so at d = 20 a full turn rate takes 5 s. Within 3° it decays
            // toward zero at 3 per second without crossing it.
            float lastTurnMomentum = turnMomentum;
            if (useTurnMomentum)
            {
                
                if (d > 12 || d < -12)
                {
                    if (d > 0)
                    {
                        turnMomentum = Mathf.Clamp(turnMomentum + Time.deltaTime * 0.2f, -1, 1);
                    }
                    else
                    {
                        turnMomentum = Mathf.Clamp(turnMomentum - Time.deltaTime * 0.2f, -1, 1);
                    }
                }
                else if (d > 3 || d < -3)
                {
                    if (d > 0)
                    {
                        turnMomentum = Mathf.Clamp(turnMomentum + Time.deltaTime * 0.08f, -1, 1);
                    }
                    else
                    {
                        turnMomentum = Mathf.Clamp(turnMomentum - Time.deltaTime * 0.08f, -1, 1);
                    }
                }
                else
                {
                    if (turnMomentum < 0)
                    {
                        turnMomentum = Mathf.Clamp(turnMomentum + Time.deltaTime * 3, -1, 0);
                    }
                    else
                    {
                        turnMomentum = Mathf.Clamp(turnMomentum - Time.deltaTime * 3, 0, 1);
                    }
                }
            }
            else
            {
                // Without turn momentum it changes at 2 per second beyond 2° and drops to zero
                // inside that. A sign flip also resets it to zero.
                if (d > 2 || d < -2)
                {
                    if (d > 0)
                    {
                        turnMomentum = Mathf.Clamp(turnMomentum + Time.deltaTime * 2, -1, 1);
                    }
                    else
                    {
                        turnMomentum = Mathf.Clamp(turnMomentum - Time.deltaTime * 2, -1, 1);
                    }
                }
                else
                {
                    turnMomentum = 0f;
                }

                if ((turnMomentum < 0 && lastTurnMomentum > 0) || (turnMomentum > 0 && lastTurnMomentum < 0))
                {
                    turnMomentum = 0f;
                }
            }

                
            // During the first 0.5 s after enabling, the vehicle takes _looker's world rotation
            // directly, so it starts facing its target.
            if(Time.time - enabledSince < 0.5f)
            {
                turnMomentum = 0;
                transform.eulerAngles = _looker.transform.eulerAngles;
            }
            momentum = Mathf.Clamp(momentum + Time.deltaTime, 0, 1);
        }
        // Halt stops turning and drains momentum at 8 per second, so a full-momentum vehicle stops
        // pushing within 0.125 s.
        if (halt)
        {
            turnMomentum = 0f;
            momentum = Mathf.Clamp(momentum - Time.deltaTime * 8f, 0, 1);
        }

        // Visual lean only: cars pitch with momentum and roll twice turnMomentum, and bicycles
        // roll three times it.
        if (myAiType == aiType.car)
        {
            tilter.transform.localEulerAngles = new Vector3(-momentum * 0.5f, 0, turnMomentum * 2);
        }

        if (myAiType == aiType.bicycle)
        {
            tilter.transform.localEulerAngles = new Vector3(0, 0, turnMomentum * 3);
        }
        

        if (turnMomentum!=0)
        {
            // Turn rate scales with |d| / 45 clamped to 0.1..1, so d = 90 turns at full turnSpeed
            // and d = 4.5 at a tenth of it.
            float turnScale = d / 45f;
            if (turnScale < 0)
                turnScale *= -1;
            transform.localEulerAngles += new Vector3(0, Mathf.Clamp(turnScale,0.1f,1) * turnSpeed * turnMomentum*Time.deltaTime, 0);
        }

        if (momentum!=0)
        {

            // Targets within 80° or closer than 2 units are driven toward. Otherwise the vehicle
            // backs up at 0.6 of moveSpeed without the random bonus.
            if (d < 80 && d > -80 || targetDist<2f)
            {
                _rb.AddForce(transform.forward * (moveSpeed+extraSpeed) * Time.deltaTime*momentum);
            }
            else
            {
                _rb.AddForce(-transform.forward * (moveSpeed*0.6f) * Time.deltaTime * momentum);
            }
        }
        
    }

    void CheckRaycasts()
    {
        lastRaycast = Time.time;
        float rayLength = rayLen;
        // Collected over every ray and written to halt only after the loop, so the vehicle moves
        // again only when all rays are clear.
        bool tempHalt = false;

        for (int i = 0;i<raycastPoints.Length;i++)
        {
            Vector3 fwd = raycastPoints[i].transform.forward.normalized;
            Vector3 origin = raycastPoints[i].transform.position;
            RaycastHit detected;
            Ray myRay = new Ray(origin, fwd);
            

                
            if (Physics.Raycast(myRay, out detected, rayLength))
            {
                Debug.DrawRay(origin, fwd * detected.distance, Color.green);
            }
            else
            {
                Debug.DrawRay(origin, fwd * rayLength, Color.red);
            }

            // Any hit that is not a waypoint halts the vehicle, whichever ray meets it.
            tempHalt |= detected.collider && !detected.collider.GetComponent<GoalData>();



            if (detected.collider)
            {

                // A player within half the ray length makes cars honk and other types gasp, at
                // most once a second.
                if (detected.collider.CompareTag("Player"))
                {
                    if (detected.distance < rayLength * 0.5f && Time.time - lastSound > 1f)
                    {
                        lastSound = Time.time;
                        if (myAiType == aiType.car)
                        {
                            player._sfx.Honk();
                        }
                        else
                        {
                            player._sfx.Gasp();
                        }
                    }
                }

                // Another AI vehicle within a fifth of the ray length makes only cars honk; this
                // shares the one-second sound limit with the player check.
                if (detected.collider.GetComponent<AutoVehicle>())
                {
                    if (detected.distance < rayLength * 0.2f && Time.time - lastSound > 1f)
                    {
                        lastSound = Time.time;
                        if (myAiType == aiType.car)
                        {
                            player._sfx.Honk();
                        }
                    }
                }
            }
        }
        halt = tempHalt;
    }

    


}
