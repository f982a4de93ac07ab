/*
 * Drives a player bicycle. Each physics step, FixedUpdate turns mouse, touch or keyboard input
 * into turnValue and momentum, casts rays from the wheels to decide grounding and close calls,
 * moves the body by force or by MovePosition, and animates the wheels, cranks, handlebars and tilt
 * from the measured speed. A collision either moves the story on to a new destination taken from
 * the city maker's story spawn locations or calls Crashed, which ragdolls the rider, waits in
 * playerDied and comes back through ShowTextMenu. ShowText is the shared reset path: it sets
 * traffic and time of day for the section, writes the menu text, may swap the avatar and reseed
 * the city, and clears ragdoll state one physics step later. Bike looks are held as index fields;
 * FixedUpdate compares each with its last applied copy and swaps meshes or paint only when they
 * differ.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// When true, the yaw step is blended as 0.3 times the signed square plus 0.7 times the raw
    /// turn, which softens turns under one degree per step.
    /// </summary>
    public bool exponentialSteering = true;

    public string[] supportTexts;
    public GameObject settingsMenu;
    public Animator _avatarAnim;
    public Mesh[] handlbarMeshes;
    /// <summary>
    /// Index into handlbarMeshes. FixedUpdate and RandomizeBicycleAppearance wrap it with modulo
    /// before using it, so an out-of-range value set from outside still picks a valid mesh.
    /// </summary>
    public int whichHandlebar; //allow selection of handlebar
    /// <summary>
    /// Handlebar index last applied to the meshes; FixedUpdate swaps meshes only when
    /// whichHandlebar differs from this.
    /// </summary>
    public int lastHandlebar;
    //frame type
    public GameObject animBikeFrame;
    public Mesh[] frameMeshes;
    public int whichFrame;
    /// <summary>
    /// Frame index last applied; works like lastHandlebar for whichFrame.
    /// </summary>
    int lastFrame;

    public bool idle;
    /// <summary>
    /// Time.time at the moment momentum first fell to 0.01 or below while controls were free and
    /// the rider was not ragdolled; it is not updated again until idle is cleared.
    /// </summary>
    public float idleSince;
    public AdManager _adMan;
    //wheels
    public Mesh[] frontWheels;
    /// <summary>
    /// Runs from 0 to twice frontWheels.Length minus one. Values at or above the length select the
    /// black wheel objects, and the mesh is whichFront modulo the length. Example with 3 meshes: 4
    /// means black wheel, mesh 1.
    /// </summary>
    public int whichFront;
    /// <summary>
    /// Front wheel index last applied to the meshes, compared each FixedUpdate.
    /// </summary>
    private int lastFront;
    public Mesh[] backWheels;
    /// <summary>
    /// Same two-range scheme as whichFront, over backWheels.
    /// </summary>
    public int whichBack;
    private int lastBack;
    /// <summary>
    /// One-shot request: FixedUpdate clears it as soon as it moves the bike to a city edge road.
    /// </summary>
    public bool teleportToFringe;
    public MeshFilter _frame;
    public GameObject _front;
    public GameObject _frontBlack;
    public GameObject _back;
    public GameObject _backBlack;

    public MeshFilter _menuframe;
    public GameObject _menufront;
    public GameObject _menufrontBlack;
    public GameObject _menuback;
    public GameObject _menubackBlack;
    public MeshFilter _menuForks;
    public GameObject continueButton;

    public GameObject acidMode;
    public SFXsounds _sfx;
    public bool autoDrive;
    public bool useRigidbodyForce;
    public GameObject startingFader;
    /// <summary>
    /// Used only when useRigidbodyForce is set, as the multiplier on the force pushed at
    /// forcePoint.
    /// </summary>
    public float topSpeed = 10f; //controls how fast the bicycle can go per tick
    /// <summary>
    /// Used only when useRigidbodyForce is off, as the multiplier on the MovePosition step.
    /// </summary>
    public float topSpeedB = 5;
    
    public float maxSteeringAngle;
    public Material bikePaintMat;
    public int thisPaintColor;
    /// <summary>
    /// Starts at -1 so it cannot match any valid colour index, and the first FixedUpdate applies
    /// the paint.
    /// </summary>
    int lastPaintColor = -1;
    public GameObject textScreen;
    public TextMesh statusText;
    public GameObject simpleColliderFront;
    public GameObject simpleColliderBack;
    public GameObject forcePoint;
    public GameObject frontWheelCastPoint;
    public GameObject backWheelCastPoint;
    public GameObject generativeCity;
    public bool useGenCity;
    public float steerValue;
    /// <summary>
    /// Signed forward speed in rigidbody mode (local z velocity). Otherwise it is ten times the
    /// distance moved since the last step, which cannot be negative.
    /// </summary>
    public float moveSpeed = 0;
    public Vector3 moveDir;
    public Rigidbody _rb;
    public bool forceZrotationToZero;
    public GameObject vehicleTiltNull;
    public bool tiltBasedOnSpeed;
    public GameObject frontWheel;
    public GameObject rearWheel;
    public GameObject closeCallRaycastLeft;
    public GameObject closeCallRaycastRight;
    public GameObject visualFrontWheel;
    public GameObject visualBackWheel;
    public GameObject kickStand;
    public GameObject kickstandLeg;
    public GameObject handlebarRotation;
    public GameObject pedalPlatformA;
    public GameObject pedalPlatformB;
    public GameObject breakIndicator;
    public GameObject unstuckCollider;
    public GameObject pointerArrow;
    public bool finishedStory;
    /// <summary>
    /// Starts far in the past so the first camera tap is not held back by the 0.25 second throttle.
    /// </summary>
    private float lastChangeCamera = -100f;
    /// <summary>
    /// Drive level, kept between 0 and 10 by the clamps in the motor code; reaching 10 starts
    /// filling overcharge.
    /// </summary>
    public float momentum = 0;
    public GameObject breakUIObject;
    public GameObject cranks;
    /// <summary>
    /// Crank angle in degrees, kept in 0 to 360. It also sets the normalized time of the riding
    /// animation.
    /// </summary>
    public float crankRotation = 0;
    public GameObject sliderGraphic;
    /// <summary>
    /// Grows by moveSpeed * deltaTime * 200 each step; it sets the wheel spin angle and, scaled by
    /// 0.0001, the KM readout.
    /// </summary>
    public float travelCounter = 0;
    public float cullingTicks = 0;
    public bool ragdollMode;
    public RagdollController _ragdollController;
    /// <summary>
    /// Set to Time.time by Crashed.
    /// </summary>
    public float freezeContolTime;
    public float tiltScale = 1;
    public float crankRatio = 100;
    public float brakeForce = 100;
    public float maxReverseSpeed = 10f;
    /// <summary>
    /// Steering position from 0 (full left) to 1 (full right), with 0.5 straight ahead; Start sets
    /// it to 0.5.
    /// </summary>
    public float turnValue;
    public bool frontWheelGrounded;
    public bool rearWheelGrounded;
    public GameObject rearSkidMark;
    public bool skidding;
    public bool breaking;
    public bool reversing;
    public GameObject suggestWebStore;
    public GameObject suggestInstructions;
    public CityMaker _cityMaker;
    float beachedFor;
    /// <summary>
    /// Last time both wheels were off the ground; collisions within 0.1 seconds after it do not
    /// count as speed crashes.
    /// </summary>
    float lastAirBourne;
    /// <summary>
    /// Debounce stamp: destination hits less than 5 seconds apart are ignored.
    /// </summary>
    float lastDestinationCollision;
    public float startedLevelTime;
    public GameObject fadeIn;
    public GameObject music;
    bool leftCloseCall;
    bool rightCloseCall;
    public bool changeSetting;
    public TextMesh speedText;
    public TextMesh kmText;
    public SettingsMenu shadowSetting;
    bool performingCloseCall;
    int whichCloseCall;
    public bool freezeControls;
    public bool useStandingAnimation;
    public TextMesh menuText;
    public int currentLevel = 0;
    public TextMesh levelText;
    [Multiline]
    public string[] levelTextBlocks;

    public GameObject powerBar;
    public GameObject powerBarB;
    public GameObject fullPowerBar;
    /// <summary>
    /// Extra drive between 0 and 1 that builds while momentum sits at 10; it adds up to 16 to the
    /// momentum used for driving.
    /// </summary>
    public float overcharge;
    public CameraRig camRig;
    public GameObject menuLineA;
    public GameObject menuLineB;
    public GameObject closeCallGrpahic;
    public GameObject closeCallGrpahicGold;
    /// <summary>
    /// Position at the previous step, used for the distance-based speed; it is also refreshed while
    /// controls are frozen.
    /// </summary>
    Vector3 oldPosition = Vector3.zero;
    public bool onQuest;
    public bool reportFrameRate = true;
    /// <summary>
    /// Base distance for the quit check in FixedUpdate: going 20 percent farther than this from the
    /// level 1 destination counts as quitting.
    /// </summary>
    public float startingWorkDistance;
    public float distanceToWork;
    public bool quitYourJob;
    public SaveData _saveData;
    public ObjectPool avatarPool;
    public GameObject currentAvatar;
    public GameObject avatarPos;
    public bool forceLowSettingsOnLegacyDevices = true;
    public GameObject batchingIcon;
    float tiltUp;
    /// <summary>
    /// Set once the FPS report has been sent, so it is sent a single time per run.
    /// </summary>
    bool didReport;

    public float lastSawAd;
    public float spawnTime;
    public GameObject looker;
    bool wrongWay;
    public GameObject wrongWayGraphic;
    bool lastShowAvatar;
    public GameObject emptyBike;
    public GameObject avatarBike;
    /// <summary>
    /// Smoothed step time for the FPS estimate; it is separate from Time.deltaTime.
    /// </summary>
    float deltaTime;
    float fpsSum;
    int avgTicks;
    /// <summary>
    /// True only until the first ShowText call; later calls hide the continue button while the
    /// screen is being set up.
    /// </summary>
    bool firstPlay = true;

    /// <summary>
    /// Handles story progress and crashes. A QuestLocation or Destination hit counts only while the
    /// story is unfinished; any collision that does not take the destination branch is then checked
    /// for a crash unless the rider is already ragdolled.
    /// </summary>
    public void OnCollisionEnter(Collision collision)
    {
        // A quest giver is switched off once touched, so it cannot trigger again.
        if (!finishedStory && collision.collider.gameObject.CompareTag("QuestLocation"))
        {
            onQuest = true;
            print("collided with quest giver");
            collision.collider.gameObject.SetActive(false);
        }
        // Reaching the destination ends any quest. The 5 second debounce below stops a single
        // arrival from firing on several contacts.
        if (!finishedStory && collision.collider.gameObject.CompareTag("Destination"))
        {
            onQuest = false;
            if (Time.time - lastDestinationCollision > 5)
            {
                // Sends the time since the last destination hit and the time since the last spawn.
                ReportCheckpoint(currentLevel, Time.time - lastDestinationCollision, Time.time - spawnTime);
                lastDestinationCollision = Time.time;
                // From 0 or 1 the next level is 2 (3 in the else branch); after that each level
                // steps by two up to 10, and 9 also goes to 10. Example: 4 becomes 6.
                switch (currentLevel)
                {
                    case 0:
                    case 1:
                        if (Time.time - startedLevelTime < 99999)
                        {
                            currentLevel = 2;
                        }
                        else
                            currentLevel = 3;
                        break;
                    case 2:
                        currentLevel = 4;
                        break;
                    case 3:
                        currentLevel = 5;
                        break;
                    case 4:
                        currentLevel = 6;
                        break;
                    case 5:
                        currentLevel = 7;
                        break;
                    case 6:
                        currentLevel = 8;
                        break;
                    case 7:
                        currentLevel = 9;
                        break;
                    case 8:
                        currentLevel = 10;
                        break;
                    case 9:
                        currentLevel = 10;
                        break;
                    default:
                        currentLevel += 1;
                        break;
                }
                // Only the default case can go past 10; such values start again at level 1.
                if (currentLevel > 10)
                    currentLevel = 1;

                // Level 10 ends the story: the destination, menu lines and pointer are hidden and
                // the time of day starts moving on its own.
                if (currentLevel == 10)
                {
                    finishedStory = true;
                    suggestWebStore.SetActive(true);
                    _cityMaker.destinationCollider.SetActive(false);
                    menuLineA.SetActive(false);
                    menuLineB.SetActive(false);
                    camRig.pointerArrow.SetActive(false);
                    _cityMaker.roadMaker._timeOfDay.autoAdvanceTime = true;
                }
                else if (currentLevel > levelTextBlocks.Length)
                {
                    print("LEVEL INDEX OUT OF RANGE, SETTING IT TO 1");
                    Debug.LogError("FORGOT TO ADD TEXT FOR INDEX #" + currentLevel);
                    currentLevel = 1;
                    _cityMaker.destinationCollider.transform.position = _cityMaker.spawnedObjects[_cityMaker.destinationIndex].gameObject.transform.position + new Vector3(1f, 0, 1f);
                    _cityMaker.destinationOutfit.Randomize();
                }
                else
                {
                    print("SET NEW DESTINATION FOR LEVEL " + currentLevel);
                    // Random.Range on ints excludes the upper bound, so any story spawn location
                    // can be picked here. The list must hold at least one entry.
                    int listIndex = UnityEngine.Random.Range(0, _cityMaker.storySpawnLocations.Count);
                    int newDestinationIndex = _cityMaker.storySpawnLocations[listIndex];

                    // The destination just reached becomes the next spawn point and spawn index,
                    // so a later respawn starts from where this section ended.
                    _cityMaker.spawnPoint = _cityMaker.destinationPos;
                    _cityMaker.startingSpawnIndex = _cityMaker.destinationIndex;
                    _cityMaker.destinationIndex = newDestinationIndex;
                    _cityMaker.destinationPos = _cityMaker.spawnedObjects[newDestinationIndex].gameObject.transform.position;

                    // The collider sits one unit off in x and z from the chosen object.
                    _cityMaker.destinationCollider.transform.position = _cityMaker.spawnedObjects[newDestinationIndex].gameObject.transform.position + new Vector3(1f, 0, 1f);
                    _cityMaker.destinationOutfit.Randomize();
                    // The chosen location is removed so it cannot come up again in this run. This
                    // must happen after listIndex has been used to read it.
                    _cityMaker.storySpawnLocations.RemoveAt(listIndex);
                }

                // Opens the section screen for the new level, which also resets the rider and
                // city.
                ShowTextMenu(currentLevel);
            }
        }
        else if (!ragdollMode)
        {
            // A crash needs a relative speed over 13, or over 9.5 while the bike itself goes
            // faster than 9.5. Example: a hit at 11 crashes at moveSpeed 10 but not at moveSpeed
            // 5.
            if (collision.relativeVelocity.magnitude > 13 || (collision.relativeVelocity.magnitude > 9.5f && moveSpeed > 9.5f))
            {
                if (!collision.collider.gameObject.CompareTag("NoCrash"))
                {  //vehicle collision?
                    // At least one wheel must be on the ground, and 0.1 seconds must have passed
                    // since both were in the air, so landings from jumps do not count.
                    if (frontWheelGrounded || rearWheelGrounded)
                    {
                        if ((Time.time - lastAirBourne) > 0.1f)
                        {
                            Crashed(collision.collider.name);
                            // Non-Main AI vehicles that were hit are told to ragdoll as well.
                            if (collision.collider.gameObject.GetComponent<AutoVehicle>())
                            {//any but Main
                                if (collision.collider.gameObject.GetComponent<AutoVehicle>().myAiType != AutoVehicle.aiType.Main)
                                {
                                    collision.collider.gameObject.GetComponent<AutoVehicle>().RagdollStrike();
                                }
                            }
                        }
                    }
                }
            }
            // MustCrash colliders crash the rider at any speed. The AutoVehicle and npcController
            // lookups go through the collider's parent, so such colliders are expected to have
            // one.
            if (collision.collider.CompareTag("MustCrash"))
            {
                Crashed(collision.collider.name);
                print("Crashed on a mustcrash tag " + collision.collider.name);
                if (collision.collider.transform.parent.gameObject.GetComponent<AutoVehicle>())
                {
                    if (collision.collider.transform.parent.gameObject.GetComponent<AutoVehicle>().myAiType != AutoVehicle.aiType.Main)
                    {
                        collision.collider.transform.parent.gameObject.GetComponent<AutoVehicle>().RagdollStrike();
                    }
                }
                if (collision.collider.transform.parent.gameObject.GetComponent<npcController>())
                {
                    collision.collider.transform.parent.gameObject.GetComponent<npcController>().CrashedInto();
                }
            }
        }
    }
    /// <summary>
    /// Turns the fader on at Awake so the screen starts covered before Start and the first ShowText
    /// run.
    /// </summary>
    private void Awake()
    {
        startingFader.SetActive(true);
        startingFader.GetComponent<MeshRenderer>().enabled = true;
    }
    /// <summary>
    /// Keeps anti-aliasing, the saved shadow choice, the sun's shadow mode and the settings button
    /// text in step, so the settings menu shows what is in use.
    /// </summary>
    void OptimizeQuality()
    {
        bool legacy = false;
        if (legacy)
        {
            print("QUALITY SETTINGS: Older Device (no AA, no shadows)");
            QualitySettings.antiAliasing = 0;
            _saveData.whichShadow = 0;
            _cityMaker.roadMaker._timeOfDay.sunLight.shadows = LightShadows.None;
            shadowSetting.buttonValueText.text = "OFF";
        }
        else
        {
            print("QUALITY SETTINGS: Newer Device (high quality)");
            QualitySettings.antiAliasing = 2;
            _saveData.whichShadow = 3;
            _cityMaker.roadMaker._timeOfDay.sunLight.shadows = LightShadows.Hard;
            shadowSetting.buttonValueText.text = "HIGH";
        }
    }
    /// <summary>
    /// Sets up the first session: hides menus and close call graphics, starts level 1, and picks
    /// random look indices that FixedUpdate later turns into meshes. The avatar is swapped one
    /// physics step later through DelayReplace.
    /// </summary>
    void Start()
    {
        if (forceLowSettingsOnLegacyDevices)
        {
            OptimizeQuality();
        }
        suggestWebStore.SetActive(false);
        StartCoroutine(DelayReplace());

        settingsMenu.SetActive(false);

        batchingIcon.SetActive(_cityMaker.staticBatchMeshes);

        finishedStory = false;
		closeCallGrpahic.SetActive (false);
		closeCallGrpahicGold.SetActive (false);
        startingFader.SetActive(true);
        startingFader.GetComponent<MeshRenderer>().enabled = true;
        currentLevel = 1;

        // The int overload of Random.Range leaves out its upper bound, so each pick is a valid
        // index.
        thisPaintColor = UnityEngine.Random.Range(0, _cityMaker.gameObject.GetComponent<ColourSet>().bikeColours.Length);

        whichFrame = UnityEngine.Random.Range(0, frameMeshes.Length);

        whichHandlebar = UnityEngine.Random.Range(0, handlbarMeshes.Length);

        // Twice the array length, so half of the possible values choose the black wheel variant.
        whichFront = UnityEngine.Random.Range(0, frontWheels.Length * 2);

        whichBack = UnityEngine.Random.Range(0, backWheels.Length * 2);

        travelCounter = 0;
        simpleColliderFront.SetActive(true);
        simpleColliderBack.SetActive(true);
        turnValue = 0.5f;
        
    }
    /// <summary>
    /// Waits one physics step before replacing the avatar, so the swap happens after this first
    /// frame's setup.
    /// </summary>
    IEnumerator DelayReplace()
    {
        yield return new WaitForFixedUpdate();
        ReplaceRagdollAvatar();
    }
    /// <summary>
    /// Sends a reached_checkpoint analytics event with the level, travel time, time since spawn and
    /// time since scene load.
    /// </summary>
    public void ReportCheckpoint(int whichLevel, float travelTime, float spawnedSince)
    {
        // Nothing is sent when running in the macOS editor.
        if (Application.platform == RuntimePlatform.OSXEditor)
            return;

        string eventName = "reached_checkpoint";
        Dictionary<string, object> eventParameters = new Dictionary<string, object>();
        eventParameters.Add("checkpointNumber", whichLevel);
        eventParameters.Add("travelTime", travelTime);
        eventParameters.Add("timeSinceSpawn", spawnedSince);
        eventParameters.Add("time_elapsed", Time.timeSinceLevelLoad);
        AnalyticsEvent.Custom(eventName, eventParameters);
    }
    /// <summary>
    /// Sends a crashed analytics event naming what was hit, with the time since spawn and since
    /// scene load; editor runs on macOS are skipped.
    /// </summary>
    public void ReportCrashed(string colliderName, float spawnedSince)
    {
        if (Application.platform == RuntimePlatform.OSXEditor)
            return;

        string eventName = "crashed";
        Dictionary<string, object> eventParameters = new Dictionary<string, object>();
        eventParameters.Add("crashedInto", colliderName);
        eventParameters.Add("timeSinceSpawn", spawnedSince);
        eventParameters.Add("time_elapsed", Time.timeSinceLevelLoad);
        AnalyticsEvent.Custom(eventName, eventParameters);
    }
    /// <summary>
    /// Sends an fps_report event with the average and current frame rate. The platform field is
    /// "Android" on Android and the literal string "null" elsewhere.
    /// </summary>
    public void ReportFPS(float averageFPS, float fpsNow)
    {
        if (Application.platform == RuntimePlatform.OSXEditor)
            return;

        string iosDeviceModel = "null";
        string runtimePlatform = "null";
        if (Application.platform == RuntimePlatform.Android)
            runtimePlatform = "Android";

        string eventName = "fps_report";
        Dictionary<string, object> eventParameters = new Dictionary<string, object>();
        eventParameters.Add("averageFPS", averageFPS);
        eventParameters.Add("currentFPS", fpsNow);
        eventParameters.Add("runtimePlatform", runtimePlatform);
        eventParameters.Add("iosDeviceModel", iosDeviceModel);
        AnalyticsEvent.Custom(eventName, eventParameters);
    }
    /// <summary>
    /// Returns the current avatar to the pool, spawns a new one and takes its RagdollController,
    /// Animator and force object for later use. The new avatar is parented to avatarPos with zero
    /// local offset and rotation.
    /// </summary>
    void ReplaceRagdollAvatar()
    {//destroy old
        if (currentAvatar != null)
        {
            avatarPool.DeleteObject(currentAvatar);
        }//spawn new
        GameObject currentAvatarInstance = avatarPool.Spawn();
        currentAvatar = currentAvatarInstance;
        // avatarBike points at the new instance, so the showAvatar toggle in FixedUpdate shows or
        // hides this avatar.
        avatarBike = currentAvatarInstance;

        _ragdollController = currentAvatarInstance.GetComponent<RagdollController>();
        if (_ragdollController.headPos)
        {
            print("NEW FPV POS");
        }
        else
        {
            print("NO RAGDOLL");
        }
        // The bike frame that ShowText and ReSpawn zero out is the ragdoll's force object.
        animBikeFrame = _ragdollController.forceObject.gameObject;
        _avatarAnim = currentAvatarInstance.GetComponent<Animator>();

        // Parenting first and then zeroing the local transform puts the avatar exactly on
        // avatarPos.
        currentAvatarInstance.transform.parent = avatarPos.transform;
        currentAvatarInstance.transform.localPosition = Vector3.zero;
        currentAvatarInstance.transform.localEulerAngles = Vector3.zero;

        avatarPool.prefab.SetActive(false);
    }
    /// <summary>
    /// Turns a crash into ragdoll mode and schedules the restart. Within 2 seconds of spawning, or
    /// while already ragdolled, it only saves and returns.
    /// </summary>
    public void Crashed(string colName)
    {
        // The save runs before the guards, so every call saves, even one that is ignored.
        _saveData.SaveNow();

        // A 2 second grace period after each spawn ignores crashes from settling at the spawn
        // point.
        if (Time.time - spawnTime < 2)
        {
            return;
        }
        if (ragdollMode)
        {
            return;
        }

        // The full crash sound plays above 0.5 speed; slower hits only get a bump.
        if (moveSpeed > 0.5f)
            _sfx.Crashed();
        else
            _sfx.BumpSound();

       
        autoDrive = false;
        ReportCrashed(colName, Time.time - spawnTime);
        Handheld.Vibrate();
        // Tweens are removed from the close call graphics before they are hidden, and
        // performingCloseCall is cleared below, so a crash does not finish as a close call.
        if (closeCallGrpahic.GetComponent<iTween>())
        {
            Destroy(closeCallGrpahic.GetComponent<iTween>());
        }
        if (closeCallGrpahicGold.GetComponent<iTween>())
        {
            Destroy(closeCallGrpahicGold.GetComponent<iTween>());
        }
        closeCallGrpahic.SetActive(false);
        closeCallGrpahicGold.SetActive(false);
        performingCloseCall = false;

        // Pushes the bike upward at forcePoint to throw it into the air.
        _rb.AddForceAtPosition(gameObject.transform.up * 30000, forcePoint.transform.position);
        if (ragdollMode == false)
        {
            // The int Random.Range calls give -1 or 0 for x and z and 0 to 4 for y. Example: (-1,
            // 3, 0) gives a torque of (-5, 3, 0) times 7500.
            _rb.AddTorque(new Vector3(UnityEngine.Random.Range(-1, 1) * 5, UnityEngine.Random.Range(0, 5), UnityEngine.Random.Range(-1, 1) * 5) * 7500);
        }

        // A crash sends the story back to level 1.
        currentLevel = 1;
        statusText.text = "Crashed";
        ragdollMode = true;
        _ragdollController.ActivateRagdoll();
        freezeContolTime = Time.time;

        if (closeCallGrpahic.GetComponent<iTween>())
        {
            Destroy(closeCallGrpahic.GetComponent<iTween>());
        }
        if (closeCallGrpahicGold.GetComponent<iTween>())
        {
            Destroy(closeCallGrpahicGold.GetComponent<iTween>());
        }
        closeCallGrpahic.SetActive(false);
        closeCallGrpahicGold.SetActive(false);
        menuLineA.SetActive(false);
        menuLineB.SetActive(false);
        settingsMenu.SetActive(false);
        camRig.pointerArrow.SetActive(false);
        // Starts the wait-and-restart sequence; ragdollMode stays set until ShowText clears it.
        StartCoroutine(playerDied());
    }
    /// <summary>
    /// After a crash it waits 1.5 seconds, fades, waits 2 more seconds, may show an ad, then
    /// reopens the first section screen.
    /// </summary>
    IEnumerator playerDied()
    {
        print("PLAYER DIED");
        if (closeCallGrpahic.GetComponent<iTween>())
        {
            Destroy(closeCallGrpahic.GetComponent<iTween>());
        }
        if (closeCallGrpahicGold.GetComponent<iTween>())
        {
            Destroy(closeCallGrpahicGold.GetComponent<iTween>());
        }
        closeCallGrpahic.SetActive(false);
        closeCallGrpahicGold.SetActive(false);
        yield return new WaitForSeconds(1.5f);
        fadeIn.SetActive(true);
        yield return new WaitForSeconds(2);

		// An ad is shown only on Android or iPhone, when ads are active and more than 5 seconds
		// have passed since lastSawAd.
		if (Time.time - lastSawAd > 5f) {
            if (Application.platform == RuntimePlatform.Android || Application.platform==RuntimePlatform.IPhonePlayer)
            {
                if (_adMan.adsAreActive)
                {
                    _adMan.ShowAd();
                }
            }
		}
        // Waits for the end of the frame and then a physics step, so the ad call and fade have
        // settled before the reset.
        yield return new WaitForEndOfFrame();
        yield return new WaitForFixedUpdate();
        finishedStory = false;
        // Screen 1 randomizes the bike and makes a new city seed in ShowText.
        ShowTextMenu(1);
    }
    /// <summary>
    /// Setting freezeControls makes FixedUpdate return before any input or movement, so the bike
    /// holds still while the menu is open.
    /// </summary>
    public void ShowSettingsMenu()
    {
        settingsMenu.SetActive(true);
        freezeControls = true;
    }

    /// <summary>
    /// Puts the rider back at the current spawn point, upright and un-ragdolled, and points the
    /// camera at the destination.
    /// </summary>
    public void ReSpawn()
    {
        print("USING RESPAWN CODE?");
        finishedStory = false;
        beachedFor = 0;
        ragdollMode = false;
        _ragdollController.DeactivateRagdoll();
        momentum = 0;
        statusText.text = string.Empty;
        // finishedStory was just cleared, so the destination is re-enabled and redressed here on
        // every call.
        if (!finishedStory)
        {
            _cityMaker.destinationCollider.SetActive(true);
            _cityMaker.destinationOutfit.Randomize();
        }

        animBikeFrame.transform.localPosition = Vector3.zero;
        animBikeFrame.transform.localEulerAngles = Vector3.zero;
        menuLineA.SetActive(true);
        menuLineB.SetActive(true);
        settingsMenu.SetActive(false);
        camRig.pointerArrow.SetActive(true);
       
        fadeIn.SetActive(false);


        // Spawns two units above the spawn point and takes only the yaw of the spawn object, so
        // the bike starts upright.
        transform.position = _cityMaker.spawnPoint + new Vector3(0, 2, 0);
        transform.eulerAngles = new Vector3(0, _cityMaker.spawnedObjects[_cityMaker.startingSpawnIndex].gameObject.transform.eulerAngles.y, 0f);
        // Looking at the destination and then keeping only the yaw points the camera toward it
        // without tilting.
        camRig.transform.LookAt(_cityMaker.destinationCollider.transform);
        camRig.transform.localEulerAngles = new Vector3(0, camRig.transform.localEulerAngles.y, 0);
    }
    /// <summary>
    /// Sets both wheel grounded flags from short rays, and scores close calls from side rays. A
    /// close call counts when a MustCrash object comes within 0.4 units of a side ray and is shown
    /// once it has passed. The green and red debug rays only draw in the editor.
    /// </summary>
    public void CheckRaycasts()
    {//Draws a ray towards wheel position, if there's an object within max distance height, wheel can indeed touch something
        //front wheel
        var fwd = frontWheelCastPoint.transform.forward.normalized;
        RaycastHit frontHit;
        Ray frontRay = new Ray(frontWheelCastPoint.transform.position, fwd);
        // The front ray reaches 0.2 units along the cast point's forward axis, so that axis has to
        // point toward the ground.
        if (Physics.Raycast(frontRay, out frontHit, .2f))
        {
            Debug.DrawRay(frontWheelCastPoint.transform.position, frontWheelCastPoint.transform.forward * frontHit.distance, Color.green);
        }
        else
        {
            Debug.DrawRay(frontWheelCastPoint.transform.position, fwd * 0.2f, Color.red);
        }
        // frontHit.collider is null on a miss, so the wheel counts as grounded only when the ray hit
        // something.
        frontWheelGrounded = frontHit.collider ? true : false;

        //back wheel
        fwd = backWheelCastPoint.transform.forward;
        RaycastHit backHit;
        Ray backRay = new Ray(backWheelCastPoint.transform.position, fwd);
        // The rear ray is a little longer, at 0.3 units; its hit collider sets rearWheelGrounded
        // just below.
        if (Physics.Raycast(backRay, out backHit, 0.3f))
        {
            Debug.DrawRay(backWheelCastPoint.transform.position, backWheelCastPoint.transform.forward * backHit.distance, Color.green);
        }
        else
        {
            Debug.DrawRay(backWheelCastPoint.transform.position, fwd * 0.3f, Color.red);
        }
        rearWheelGrounded = backHit.collider ? true : false;

        //RAYCAST SIDE TO SIDE CLOSE CALLS
        fwd = closeCallRaycastLeft.transform.forward;
        RaycastHit leftHit;

        Ray leftRay = new Ray(closeCallRaycastLeft.transform.position, fwd);
        // Both side rays reach 0.4 units; only MustCrash-tagged hits count as close calls.
        if (Physics.Raycast(leftRay, out leftHit, 0.4f))
        {
            Debug.DrawRay(closeCallRaycastLeft.transform.position, closeCallRaycastLeft.transform.forward * leftHit.distance, Color.green);
        }
        else
        {
            Debug.DrawRay(closeCallRaycastLeft.transform.position, fwd * 0.4f, Color.red);
        }

        //RIGHT SIDE
        fwd = closeCallRaycastRight.transform.forward;
        RaycastHit rightHit;
        Ray rightRay = new Ray(closeCallRaycastRight.transform.position, fwd);
        if (Physics.Raycast(rightRay, out rightHit, 0.4f))
        {
            Debug.DrawRay(closeCallRaycastRight.transform.position, closeCallRaycastRight.transform.forward * rightHit.distance, Color.green);
        }
        else
        {
            Debug.DrawRay(closeCallRaycastRight.transform.position, fwd * 0.4f, Color.red);
        }

        //CHECK COLLIDERS
        if (leftHit.collider)
        {
            leftCloseCall = leftHit.collider.CompareTag("MustCrash");
        }
        else
        {
            leftCloseCall = false;
        }
        if (rightHit.collider)
        {
            rightCloseCall = rightHit.collider.CompareTag("MustCrash");
        }
        else
        {
            rightCloseCall = false;
        }
        //double close call
        if (leftCloseCall && rightCloseCall)
        {
            performingCloseCall = true;
            whichCloseCall = 2;
        }
        else if (leftCloseCall && !rightCloseCall)
        {
            performingCloseCall = true;
            whichCloseCall = 0;
        }
        else if (!leftCloseCall && rightCloseCall)
        {
            performingCloseCall = true;
            whichCloseCall = 1;
        }
        //almost door?
        if (rightHit.collider && rightHit.collider.name == "Door")
        {
            performingCloseCall = true;
            whichCloseCall = 3;
        }
        if (leftHit.collider && leftHit.collider.name == "Door")
        {
            performingCloseCall = true;
            whichCloseCall = 3;
        }//check for when we have no close call, wait until after the fact
        // While a MustCrash object is beside the bike, performingCloseCall stays set. The first
        // call with both sides clear shows the graphic for the last code and resets the flag.
        if (!leftCloseCall && !rightCloseCall && performingCloseCall)
        {//close call complete

            ShowCloseCallGraphic(whichCloseCall);
            performingCloseCall = false;

        }
    }
    /// <summary>
    /// Runs the graphic as a coroutine so FixedUpdate is not blocked.
    /// </summary>
    void ShowCloseCallGraphic(int _whichCloseCall)
    {
        StartCoroutine(ShowAndHideGraphic(_whichCloseCall));
    }
    /// <summary>
    /// Codes 2 and 3 show the gold graphic and 0 and 1 the plain one. Only one is visible at a
    /// time, and both are hidden after 2 seconds.
    /// </summary>
    IEnumerator ShowAndHideGraphic(int _whichCloseCall)
    {
        whichCloseCall = _whichCloseCall;
        bool isGold = false;
        switch (whichCloseCall)
        {
            case 0:
                print("CLOSE CALL LEFT");
                break;
            case 1:
                print("CLOSE CALL RIGHT");
                break;
            case 2:
                print("THREADING THE NEEDLE");
                isGold = true;
                break;
            case 3:
                print("ALMOST DOORED!!");
                isGold = true;
                break;
        }
        //SHOW IT
        if (isGold)
        {
            closeCallGrpahicGold.SetActive(true);
            closeCallGrpahic.SetActive(false);
        }
        else
        {
            closeCallGrpahic.SetActive(true);
            closeCallGrpahicGold.SetActive(false);
        }
        yield return new WaitForSeconds(2f);
        closeCallGrpahic.SetActive(false);
        closeCallGrpahicGold.SetActive(false);
    }
    /// <summary>
    /// Copies thisPaintColor into lastPaintColor so FixedUpdate stops calling this until the index
    /// changes again.
    /// </summary>
    void UpdateBicyclePaint()
    {
        lastPaintColor = thisPaintColor;
        bikePaintMat.color = _cityMaker.gameObject.GetComponent<ColourSet>().bikeColours[thisPaintColor];
    }
    /// <summary>
    /// Steps through the bike colours and wraps to 0 after the last; FixedUpdate applies the
    /// change.
    /// </summary>
    public void NextPaint()
    {
        thisPaintColor = (thisPaintColor + 1) % _cityMaker.gameObject.GetComponent<ColourSet>().bikeColours.Length;
    }
    public void NextFrame()
    {
        whichFrame = (whichFrame + 1) % frameMeshes.Length;
    }
    public void NextHandlebar()
    {
        whichHandlebar = (whichHandlebar + 1) % handlbarMeshes.Length;
    }
    /// <summary>
    /// Steps through plain then black variants. Example with 3 meshes: 2 goes to 3 (black, mesh 0)
    /// and 5 wraps to 0 (plain, mesh 0).
    /// </summary>
    public void NextFrontWheel()
    {
        whichFront = (whichFront + 1) % (frontWheels.Length * 2);

        if (whichFront >= frontWheels.Length)
        {//SET AS BLACK WHEEL
            _frontBlack.SetActive(true);
            _front.SetActive(false);
            _menufrontBlack.SetActive(true);
            _menufront.SetActive(false);
        }
        else
        {
            _frontBlack.SetActive(false);
            _front.SetActive(true);
            _menufrontBlack.SetActive(false);
            _menufront.SetActive(true);
        }
        // Both the plain and black objects, in game and in the menu, get the same mesh, so
        // switching colour later needs no mesh change.
        int frontMeshIndex = whichFront % frontWheels.Length;
        _front.GetComponent<MeshFilter>().mesh = frontWheels[frontMeshIndex];
        _frontBlack.GetComponent<MeshFilter>().mesh = frontWheels[frontMeshIndex];
        _menufront.GetComponent<MeshFilter>().mesh = frontWheels[frontMeshIndex];
        _menufrontBlack.GetComponent<MeshFilter>().mesh = frontWheels[frontMeshIndex];
        // Updating lastFront here stops FixedUpdate from applying the same mesh again.
        lastFront = whichFront;
    }
    /// <summary>
    /// Works like NextFrontWheel on the back wheel objects.
    /// </summary>
    public void NextBackWheel()
    {
        whichBack = (whichBack + 1) % (backWheels.Length * 2);
        if (whichBack >= backWheels.Length)
        {//SET AS BLACK WHEEL
            _backBlack.gameObject.SetActive(true);
            _back.gameObject.SetActive(false);
            _menubackBlack.gameObject.SetActive(true);
            _menuback.gameObject.SetActive(false);
        }
        else
        {
            _backBlack.gameObject.SetActive(false);
            _back.gameObject.SetActive(true);
            _menubackBlack.gameObject.SetActive(false);
            _menuback.gameObject.SetActive(true);
        }
        int backMeshIndex = whichBack % backWheels.Length;
        _back.GetComponent<MeshFilter>().mesh = backWheels[backMeshIndex];
        _backBlack.GetComponent<MeshFilter>().mesh = backWheels[backMeshIndex];
        _menuback.GetComponent<MeshFilter>().mesh = backWheels[backMeshIndex];
        _menubackBlack.GetComponent<MeshFilter>().mesh = backWheels[backMeshIndex];
        lastBack = whichBack;
    }

    /// <summary>
    /// Flips the current active state of the acid mode object.
    /// </summary>
    public void ToggleAcidMode()
    {
        bool newState = !acidMode.activeSelf;
        ToggleAcidMode(newState);
    }
    /// <summary>
    /// Turning it on leaves the camera buffer uncleared, which keeps old frames on screen, and
    /// shortens the far plane to 50 with thick fog. Turning it off restores solid colour clearing,
    /// a 750 far plane and light fog.
    /// </summary>
    public void ToggleAcidMode(bool newState)
    {
        Camera cam = camRig.cam.GetComponent<Camera>();
        if (newState == false)
        {
            // The cloud animation is reset before the object is deactivated below.
            acidMode.GetComponent<CloudAnimation>().ResetAndTurnoff();
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.farClipPlane = 750f;
            RenderSettings.fogDensity = 0.0017f;
        }
        else
        {
            cam.clearFlags = CameraClearFlags.Nothing;
            cam.farClipPlane = 50f;
            RenderSettings.fogDensity = 0.045f;
        }
        acidMode.SetActive(newState);
    }
    /// <summary>
    /// Picks and applies a random colour, frame, handlebar and wheels at once, setting every
    /// last-applied index so FixedUpdate does not apply them again.
    /// </summary>
    public void RandomizeBicycleAppearance()
    {
        thisPaintColor = UnityEngine.Random.Range(0, _cityMaker.gameObject.GetComponent<ColourSet>().bikeColours.Length);
        lastPaintColor = thisPaintColor;
        bikePaintMat.color = _cityMaker.gameObject.GetComponent<ColourSet>().bikeColours[thisPaintColor];

        whichFrame = UnityEngine.Random.Range(0, frameMeshes.Length);
        whichHandlebar = UnityEngine.Random.Range(0, handlbarMeshes.Length);
        whichFront = UnityEngine.Random.Range(0, frontWheels.Length * 2);
        whichBack = UnityEngine.Random.Range(0, backWheels.Length * 2);
        // Raises the back index to at least the front one. With arrays of the same length, a black
        // front wheel therefore always gets a black back wheel; for example, front 4 and back 1
        // become back 4.
        if (whichFront > whichBack)
        {
            whichBack = whichFront;
        }
        if (whichFront >= frontWheels.Length)
        {//SET AS BLACK WHEEL
            _frontBlack.gameObject.SetActive(true);
            _front.gameObject.SetActive(false);
            _menufrontBlack.gameObject.SetActive(true);
            _menufront.gameObject.SetActive(false);
        }
        else
        {
            _frontBlack.gameObject.SetActive(false);
            _front.gameObject.SetActive(true);
            _menufrontBlack.gameObject.SetActive(false);
            _menufront.gameObject.SetActive(true);
        }

        // As with the front wheel, the in-game and the menu's back objects are both switched.
        if (whichBack >= backWheels.Length)
        {//SET AS BLACK WHEEL
            _backBlack.gameObject.SetActive(true);
            _back.gameObject.SetActive(false);
            _menubackBlack.gameObject.SetActive(true);
            _menuback.gameObject.SetActive(false);
        }
        else
        {
            _backBlack.gameObject.SetActive(false);
            _back.gameObject.SetActive(true);
            _menubackBlack.gameObject.SetActive(false);
            _menuback.gameObject.SetActive(true);
        }
        // The random indices are already in range, so these modulo steps leave them unchanged.
        whichHandlebar = whichHandlebar % handlbarMeshes.Length;
        handlebarRotation.GetComponent<MeshFilter>().mesh = handlbarMeshes[whichHandlebar];
        _menuForks.mesh = handlbarMeshes[whichHandlebar];
        lastHandlebar = whichHandlebar;

        whichFrame = whichFrame % frameMeshes.Length;
        _frame.mesh = frameMeshes[whichFrame];
        _menuframe.mesh = frameMeshes[whichFrame];
        lastFrame = whichFrame;
        int frontMeshIndex = whichFront % frontWheels.Length;
        _front.GetComponent<MeshFilter>().mesh = frontWheels[frontMeshIndex];
        _frontBlack.GetComponent<MeshFilter>().mesh = frontWheels[frontMeshIndex];
        _menufront.GetComponent<MeshFilter>().mesh = frontWheels[frontMeshIndex];
        _menufrontBlack.GetComponent<MeshFilter>().mesh = frontWheels[frontMeshIndex];

        lastFront = whichFront;
        int backMeshIndex = whichBack % backWheels.Length;
        _back.GetComponent<MeshFilter>().mesh = backWheels[backMeshIndex];
        _backBlack.GetComponent<MeshFilter>().mesh = backWheels[backMeshIndex];
        _menuback.GetComponent<MeshFilter>().mesh = backWheels[backMeshIndex];
        _menubackBlack.GetComponent<MeshFilter>().mesh = backWheels[backMeshIndex];
        lastBack = whichBack;
    }
    /// <summary>
    /// Runs ShowText as a coroutine so its waits do not block the caller.
    /// </summary>
    public void ShowTextMenu(int whichScreen)
    {
		StartCoroutine (ShowText (whichScreen));
    }
    /// <summary>
    /// Shows the section screen and resets the world for it: traffic limits and time of day by
    /// section, menu text, avatar and city refresh, then ragdoll and camera reset after a physics
    /// step. Screens 0 and 1 also restyle the bike.
    /// </summary>
    IEnumerator ShowText(int whichScreen)
    {//randomize bike appearance
        startingFader.SetActive(true);
        startingFader.GetComponent<MeshRenderer>().enabled = true;
        fadeIn.SetActive(false);
        if (whichScreen==0 || whichScreen==1)
        {
            RandomizeBicycleAppearance();
        }
       
       
        if (!finishedStory)
        {
            _cityMaker.destinationCollider.SetActive(true);
            _cityMaker.destinationOutfit.Randomize();
        }

      
        menuLineA.SetActive(true);
        menuLineB.SetActive(true);
        camRig.pointerArrow.SetActive(true);
        animBikeFrame.transform.localPosition = Vector3.zero;
        animBikeFrame.transform.localEulerAngles = Vector3.zero;
        textScreen.SetActive(true);
        // After the first call the continue button stays hidden while setup runs; the end of this
        // method shows it again.
        if (!firstPlay)
        {
            continueButton.SetActive(false);
        }
        firstPlay = false;

        bool finishedRace = false;
        // Any screen number of 10 or more shows the ending text and ends the story.
        if (whichScreen >= 10)
        {
            finishedRace = true;
        }
        int chapterNum = 1;
        // Pairs of screens share a chapter: 0 and 1 give chapter 1, 2 and 3 give 2, 4 and 5 give
        // 3, 6 and 7 give 4, and 8 and above give 5, with traffic and a fixed time of day for
        // each.
        switch (whichScreen)
        {
            case 0:
                _cityMaker.roadMaker.maxVehicles = 25;
                _cityMaker.roadMaker.maxBicycles = 15;
                _cityMaker.roadMaker.maxHumans = 10;
                _cityMaker.roadMaker._timeOfDay.autoAdvanceTime = false;
                _cityMaker.roadMaker._timeOfDay.dayTime = 0.064f;
                chapterNum = 1;
                break;
            case 1:
                _cityMaker.roadMaker.maxVehicles = 25;
                _cityMaker.roadMaker.maxBicycles = 15;
                _cityMaker.roadMaker.maxHumans = 10;
                _cityMaker.roadMaker._timeOfDay.autoAdvanceTime = false;
                _cityMaker.roadMaker._timeOfDay.dayTime = 0.064f;
                chapterNum = 1;
                break;
            case 2:
                _cityMaker.roadMaker.maxVehicles = 35;
                _cityMaker.roadMaker.maxBicycles = 25;
                _cityMaker.roadMaker.maxHumans = 15;
                _cityMaker.roadMaker._timeOfDay.autoAdvanceTime = false;
                _cityMaker.roadMaker._timeOfDay.dayTime = 0.085f;
                chapterNum = 2;
                break;
            case 3:
                _cityMaker.roadMaker.maxVehicles = 35;
                _cityMaker.roadMaker.maxBicycles = 25;
                _cityMaker.roadMaker.maxHumans = 15;
                _cityMaker.roadMaker._timeOfDay.autoAdvanceTime = false;
                _cityMaker.roadMaker._timeOfDay.dayTime = 0.085f;
                chapterNum = 2;
                break;
            case 4:
                _cityMaker.roadMaker.maxVehicles = 45;
                _cityMaker.roadMaker.maxBicycles = 10;
                _cityMaker.roadMaker.maxHumans = 8;
                _cityMaker.roadMaker._timeOfDay.autoAdvanceTime = false;
                _cityMaker.roadMaker._timeOfDay.dayTime = 0.149f;
                chapterNum = 3;
                break;
            case 5:
                _cityMaker.roadMaker.maxVehicles = 45;
                _cityMaker.roadMaker.maxBicycles = 10;
                _cityMaker.roadMaker.maxHumans = 8;
                _cityMaker.roadMaker._timeOfDay.autoAdvanceTime = false;
                _cityMaker.roadMaker._timeOfDay.dayTime = 0.149f;
                chapterNum = 3;
                break;
            case 6:
                _cityMaker.roadMaker.maxVehicles = 30;
                _cityMaker.roadMaker.maxBicycles = 15;
                _cityMaker.roadMaker.maxHumans = 7;
                _cityMaker.roadMaker._timeOfDay.autoAdvanceTime = false;
                _cityMaker.roadMaker._timeOfDay.dayTime = 0.365f;
                chapterNum = 4;
                break;
            case 7:
                _cityMaker.roadMaker.maxVehicles = 30;
                _cityMaker.roadMaker.maxBicycles = 15;
                _cityMaker.roadMaker.maxHumans = 7;
                _cityMaker.roadMaker._timeOfDay.autoAdvanceTime = false;
                _cityMaker.roadMaker._timeOfDay.dayTime = 0.365f;
                chapterNum = 4;
                break;
            default:
                _cityMaker.roadMaker.maxVehicles = 35;
                _cityMaker.roadMaker.maxBicycles = 15;
                _cityMaker.roadMaker.maxHumans = 10;
                _cityMaker.roadMaker._timeOfDay.autoAdvanceTime = false;
                _cityMaker.roadMaker._timeOfDay.dayTime = 0.476f;
                chapterNum = 5;
                break;
        }
        levelText.text = "Section " + chapterNum;
        freezeControls = true;
        // Time since startedLevelTime is split into whole minutes and seconds. Example: 135
        // seconds gives "2 minutes and 15 seconds"; 45 seconds uses the "only 45 seconds" wording.
        int sectionTime = (int)(Time.time - startedLevelTime);
        int minutes = sectionTime / 60;
        int seconds = sectionTime % 60;
        // supportTexts is read at chapterNum minus one even when the text is later replaced, so it
        // needs an entry for every chapter reached.
        string _menuText = "Completed section in " + minutes + " minutes and " + seconds + " seconds. \n" + supportTexts[chapterNum-1] + "\n\n\n Get to the next checkpoint.";
        if (minutes == 0)
        {
            _menuText = "Completed section in only " + seconds + " seconds. \n" + supportTexts[chapterNum - 1] + "\n\n\n Get to the next checkpoint.";
        }
        // Chapter 1 always shows the opening story text in place of the section time.
        if (chapterNum==1 || chapterNum==0)
        {
            _menuText = "You wake up from a strange dream. \n\n Today is the big race, and you've overslept. \nThey'll let you participate, but you better \nget moving and make up for lost time! \n \n \n Get to the first checkpoint.";
        }
        // The ending text overrides all others and hides the destination, menu lines and pointer,
        // as reaching level 10 does.
        if (finishedRace)
        {
            _menuText = "You raced well, but today was not your day.  \n\n\n Despite all that hustle you didnt even see another racer. \nOh well, there's always next time.\n\n\nYou go home to get some sleep, and dream of biking.";
            finishedStory = true;
            _cityMaker.destinationCollider.SetActive(false);
            menuLineA.SetActive(false);
            menuLineB.SetActive(false);
            camRig.pointerArrow.SetActive(false);
            _cityMaker.roadMaker._timeOfDay.autoAdvanceTime = true;
        }

        menuText.GetComponent<DialogueText>().currentDialogueText = _menuText;
        // Waits a frame so the text screen is drawn before the heavier avatar and city work below.
        yield return new WaitForEndOfFrame();


        // The avatar is replaced only at level 1 or below, which covers a new game and every
        // crash, since Crashed resets the level to 1.
        if (currentLevel <= 1)
            ReplaceRagdollAvatar();

        // Screen 1 makes a whole new city; other screens only ask the city maker to refresh its
        // grid.
        if (whichScreen == 1)
        {
            _cityMaker.NewSeed();
        }
        else
        {
            _cityMaker.updateGrid = true;
        }
        spawnTime = Time.time;
        // Waits one physics step before clearing ragdoll state, so the refreshed city and avatar
        // are in place first.
        yield return new WaitForFixedUpdate();
        beachedFor = 0f;
        ragdollMode = false;
        momentum = 0;
        statusText.text = string.Empty;
        if (!finishedStory)
        {
            _cityMaker.destinationCollider.SetActive(true);
            _cityMaker.destinationOutfit.Randomize();
        }
        vehicleTiltNull.transform.localEulerAngles = Vector3.zero;

        // Turns the ragdoll off and asks it to reset its position, then puts the bike frame back
        // at its local origin.
        _ragdollController.DeactivateRagdoll();
        _ragdollController.resetPosNow = true;
        animBikeFrame.transform.localPosition = Vector3.zero;
        animBikeFrame.transform.localEulerAngles = Vector3.zero;
        // Menu lines and pointer show only while the story is unfinished.
        menuLineA.SetActive(!finishedStory);
        menuLineB.SetActive(!finishedStory);
        settingsMenu.SetActive(false);
        camRig.pointerArrow.SetActive(!finishedStory);
       
        fadeIn.SetActive(false);
        // The first-person camera snaps to the rig's origin; other views turn toward the
        // destination by yaw only.
        if (camRig.thisCameraView == CameraRig.cameraViews.firstPerson)
        {
            camRig.transform.localEulerAngles = Vector3.zero;
            camRig.transform.localPosition = Vector3.zero;
        }
        else
        {
            camRig.transform.LookAt(_cityMaker.destinationCollider.transform);
            camRig.transform.localEulerAngles = new Vector3(0,camRig.transform.localEulerAngles.y, 0);
        }
        continueButton.SetActive(true);
        print("SET BUTTON TRUE");
        // spawnTime is set again here so the 2 second crash grace in Crashed counts from the end
        // of this reset.
        spawnTime = Time.time;
    }

    /// <summary>
    /// Read by FixedUpdate, which compares it with lastShowAvatar and switches between the empty
    /// bike and the avatar bike.
    /// </summary>
    public bool showAvatar = true;
    /// <summary>
    /// Runs every physics step. It handles debug keys, idle timing, the one-time FPS report, look
    /// changes, the pointer and wrong-way sign and the quit-job check; unless controls are frozen
    /// it then does input, steering, motor, crash checks and visuals.
    /// </summary>
    public void FixedUpdate()
    {
        if (Input.GetKeyDown(KeyCode.A))
        {
            autoDrive = !autoDrive;
        }
        // The T key or the teleportToFringe flag moves the bike onto one of two roads at the city
        // edge.
        if (Input.GetKeyDown(KeyCode.T) || teleportToFringe)
        {
            teleportToFringe = false;
            // Random.Range(0, 10) gives 0 to 9, so road A is chosen for 6 to 9 (four in ten) and
            // road B otherwise.
            if (UnityEngine.Random.Range(0, 10) > 5)
            {
                // Example with cityWidth 10, xRoadA 3 and zScale 4: x = (3 - 4.5) * 4 = -6, y = 1,
                // z = 5 * 4 = 20; road B uses z = -20.
                transform.position = new Vector3((_cityMaker._outsideCells.xRoadA - (_cityMaker.cityWidth - 1) / 2f) * _cityMaker.zScale, 1, (_cityMaker.cityWidth / 2) * _cityMaker.zScale);
            }
            else
            {
                transform.position = new Vector3((_cityMaker._outsideCells.xRoadB - (_cityMaker.cityWidth - 1) / 2f) * _cityMaker.zScale, 1, -_cityMaker.cityWidth / 2 * _cityMaker.zScale);
            }
        }
        // idleSince is stamped only on the step momentum drops, so it holds when idling began.
        if (momentum <= 0.01f && idle == false && freezeControls == false && ragdollMode == false)
        {
            idleSince = Time.time;
            idle = true;
        }
        if (momentum > 0.01f)
        {
            idle = false;
        }

        // The FPS is sampled only between 10 and 20 seconds of game time, then reported once.
        if (reportFrameRate && didReport == false)
        {
            if (Time.time > 10 && Time.time <= 20)
            {
                // An exponential average: each step moves the smoothed step time 10 percent toward
                // the current one. Example: from 0.02 and a step of 0.03 it becomes 0.021.
                deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
                float fpsNow = 1.0f / deltaTime;
                fpsSum += fpsNow;
                avgTicks += 1;
            }
            else if (Time.time > 20)
            {
                didReport = true;
                // The average is the sum of the sampled rates divided by the number of samples.
                float averageFPS = fpsSum / avgTicks;
                deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
                float fpsNow = 1.0f / deltaTime;
                ReportFPS(averageFPS, fpsNow);
            }
        }

        // Swaps the visible bike only when showAvatar changes, not on every step.
        if (lastShowAvatar != showAvatar)
        {
            lastShowAvatar = showAvatar;
            emptyBike.SetActive(!showAvatar);
            avatarBike.SetActive(showAvatar);
        }
        // looker aims at the destination and the arrow copies only its local yaw, so it stays
        // flat.
        looker.transform.LookAt(_cityMaker.destinationCollider.transform);
        pointerArrow.transform.localEulerAngles = new Vector3(0, looker.transform.localEulerAngles.y, 0);
        //FRAME
        if (lastHandlebar != whichHandlebar)
        {
            // Each look index is checked against its last-applied copy, so a change from a menu or
            // from outside shows on the next step.
            whichHandlebar = whichHandlebar % handlbarMeshes.Length;
            handlebarRotation.GetComponent<MeshFilter>().mesh = handlbarMeshes[whichHandlebar];
            _menuForks.mesh = handlbarMeshes[whichHandlebar];
            lastHandlebar = whichHandlebar;
        }
        // The frame index is wrapped and applied to both the in-game and the menu frames.
        if (lastFrame != whichFrame)
        {
            whichFrame = whichFrame % frameMeshes.Length;
            _frame.mesh = frameMeshes[whichFrame];
            _menuframe.mesh = frameMeshes[whichFrame];
            lastFrame = whichFrame;
        }
        // The mesh is whichFront modulo the array length; whether it shows plain or black is set
        // elsewhere.
        if (lastFront != whichFront)
        {
            int frontMeshIndex = whichFront % frontWheels.Length;
            _front.GetComponent<MeshFilter>().mesh = frontWheels[frontMeshIndex];
            _frontBlack.GetComponent<MeshFilter>().mesh = frontWheels[frontMeshIndex];
            _menufront.GetComponent<MeshFilter>().mesh = frontWheels[frontMeshIndex];
            _menufrontBlack.GetComponent<MeshFilter>().mesh = frontWheels[frontMeshIndex];
            lastFront = whichFront;
        }
        if (lastBack != whichBack)
        {
            int backMeshIndex = whichBack % backWheels.Length;
            _back.GetComponent<MeshFilter>().mesh = backWheels[backMeshIndex];
            _backBlack.GetComponent<MeshFilter>().mesh = backWheels[backMeshIndex];
            _menuback.GetComponent<MeshFilter>().mesh = backWheels[backMeshIndex];
            _menubackBlack.GetComponent<MeshFilter>().mesh = backWheels[backMeshIndex];
            lastBack = whichBack;
        }
        //ALWAYS ON
        wrongWay = pointerArrow.transform.localEulerAngles.y < -115 || (pointerArrow.transform.localEulerAngles.y > 115 && pointerArrow.transform.localEulerAngles.y < 245 && _cityMaker.startingSpawnIndex != _cityMaker.roadMaker.currentCell);
        // The sign shows when the pointer's yaw is between 115 and 245 degrees (the destination
        // roughly behind) and the bike is no longer in its starting spawn cell.
        wrongWayGraphic.SetActive(wrongWay);

        // On level 1, riding more than 1.2 times startingWorkDistance from the destination ends
        // the story. Example: a start distance of 100 trips at 120.
        if (!quitYourJob && currentLevel == 1)
        {
            // quitYourJob then stays set, so this check does not run again.
            distanceToWork = Vector3.Distance(gameObject.transform.position, _cityMaker.destinationPos);
            //ENFORCE FIRED
            if (distanceToWork > startingWorkDistance * 1.2f)
            {
                Debug.Log("You avoided work so you must have quit");
                quitYourJob = true;
                _cityMaker.destinationCollider.SetActive(false);
                menuLineA.SetActive(false);
                menuLineB.SetActive(false);
                camRig.pointerArrow.SetActive(false);
                _cityMaker.roadMaker._timeOfDay.autoAdvanceTime = true;

                _cityMaker.roadMaker.maxVehicles = 40;
                _cityMaker.roadMaker.maxBicycles = 25;
                _cityMaker.roadMaker.maxHumans = 15;
            }
        }
        //DETECT CHANGE OF COLOUR PAINT SCHEME
        if (lastPaintColor != thisPaintColor)
        {
            // Paint changes from NextPaint or from outside are applied here.
            UpdateBicyclePaint();
        }
        // The generative city object follows useGenCity on every step.
        generativeCity.SetActive(useGenCity);

        //RANDOMIZE OUTFIT ON CLICK
        if (Input.GetMouseButtonDown(2) || changeSetting)
        {
            changeSetting = false;
            if (_ragdollController != null)
            {
				_ragdollController.GetComponent<OutfitCustomizer>().Randomize();
            }
        }
        // When frozen, only oldPosition is updated before returning, so the distance-based speed
        // does not jump when control returns.
        if (freezeControls==true)
        {
            oldPosition = transform.position;
            return;
        }

        // Raycasts come first because the grounding flags feed skidding, acceleration, steering
        // and driving below.
        CheckRaycasts();

        // Rigidbody mode reads the local forward velocity, so moveSpeed is negative when rolling
        // backward.
        if (useRigidbodyForce)
        {
            moveDir = transform.InverseTransformDirection(_rb.velocity);
            moveSpeed = moveDir.z;
        }
        else
        {
            moveDir = transform.forward;
            // Distance since the last step, times ten; at 0.1 units per step this gives a speed of
            // 1.
            moveSpeed = Vector3.Distance(oldPosition, transform.position) * 10;
            oldPosition = transform.position;
        }

        // In position mode moveSpeed is never negative, so reversing can only start here in
        // rigidbody mode.
        reversing = moveSpeed <= -0.01f;

        breakIndicator.SetActive(false);
        // While moving, the loop is played at crankRotation / 360 with animator speed 0, so the
        // pedalling pose follows the cranks. Example: 90 degrees is a quarter of the way through
        // the loop.
        if (moveSpeed > 0.1f)
        {
            if (moveSpeed > 1.2f || useStandingAnimation==false)
                _avatarAnim.Play("RideBikeLoop", -1, crankRotation / 360);
            else
            {
                _avatarAnim.Play("RideBikeStandingLoop", -1, crankRotation / 360);
            }
            _avatarAnim.speed = 0;
        }
        else
        {
            _avatarAnim.SetFloat("moveSpeed", 0);
            _avatarAnim.speed = 1;
        }
        unstuckCollider.SetActive(false);
        // Skidding needs steering outside 0.2 to 0.8, the rear wheel on the ground and forward
        // motion; it shows the skid mark.
        skidding = (turnValue < 0.2f || turnValue > 0.8f) && rearWheelGrounded == true && moveSpeed > 0.1f;
        rearSkidMark.SetActive(skidding);
        // Hard steering drains momentum, at 30 per second in rigidbody mode or 5 per second
        // otherwise, with the brake indicator lit in the latter case.
        if (turnValue < 0.2f || turnValue > 0.8f)
        {

            if (useRigidbodyForce)
            {
                momentum -= Time.deltaTime * 30;
            }
            else
            {
                breakIndicator.SetActive(true);
                momentum -= Time.deltaTime * 5;
            }
            // Below a momentum of 4, hard steering also enables the unstuck collider; it is
            // switched off again at the start of every step.
            if (momentum < 4)
            {
                unstuckCollider.SetActive(true);
            }
        }

        //UPDATE KM
        speedText.text = (Mathf.Clamp(moveSpeed * 10f, 0, 999f).ToString("n0")) + "KM/H";
        // The speed readout shows moveSpeed times ten, clamped to 0 to 999, so 2.37 reads "2 KM/H"
        // as 24. The distance shows travelCounter times 0.0001; one second at speed 5 adds 1000,
        // which is 0.1 KM.
        kmText.text = ((travelCounter * 0.0001f).ToString("n2")) + "KM";

        //CONTROL ROLL
        camRig.cam.transform.localEulerAngles = new Vector3(camRig.cam.transform.localEulerAngles.x, (turnValue - 0.5f) * 10, camRig.cam.transform.localEulerAngles.z);
        bool autoAccel = false;
        bool tryingToBreak = false;
        // Acceleration comes from a press in the lower 40 percent of the screen, the up arrow, a
        // positive vertical axis or autoDrive.
        if (Input.GetMouseButton(0) && Input.mousePosition.y < Screen.height * 0.4f || Input.GetKey(KeyCode.UpArrow) || autoDrive || Input.GetAxisRaw("Vertical") > 0)
        {
            statusText.text = "Moving";
            // The finger's x position as a 0 to 1 steering target across the whole screen.
            float turnToLocation = Input.mousePosition.x / Screen.width;
            if (camRig.landscapeMode)
            {
                if (camRig.guiLeftSide)
                {
                    // In landscape, only the half of the screen holding the GUI maps to 0 to 1.
                    // Example: with the GUI on the right of a 1000 pixel screen, x 750 gives (750
                    // - 500) / 500 = 0.5.
                    turnToLocation = Mathf.Clamp(Input.mousePosition.x / (Screen.width * 0.5f), 0, 1);
                }
                else
                {
                    turnToLocation = Mathf.Clamp((Input.mousePosition.x - (Screen.width * 0.5f)) / (Screen.width * 0.5f), 0, 1);
                }
            }
            autoAccel = true;
            // Keyboard acceleration keeps the current steering; touch steering moves 25 percent of
            // the way to the finger each step.
            if (Input.GetKey(KeyCode.UpArrow) || Input.GetAxisRaw("Vertical") > 0)
            {
                //keyboard acceleration keeps the current steering
            }
            else
            {
                turnValue = Mathf.Lerp(turnValue, turnToLocation, 0.25f);
            }
            sliderGraphic.transform.localPosition = new Vector3(Mathf.Clamp(turnValue, 0.07f, 0.97f), 0, 0);
        }
        // Steering slides 10 percent toward centre each step unless a press is held in the lowest
        // 30 percent. Example: 0.9 becomes 0.86. This also runs during brake-zone presses.
        if (turnValue != 0.5f)
        {
            //ONLY RETURN STEERING IF NOT NEAR BOTTOM FORTH
            if (!Input.GetMouseButton(0) || (Input.GetMouseButton(0) && Input.mousePosition.y > Screen.height * 0.3f))
            {
                statusText.text = " ";
                turnValue = Mathf.Lerp(turnValue, 0.5f, 0.1f);
                sliderGraphic.transform.localPosition = new Vector3(Mathf.Clamp(turnValue, 0.07f, 0.97f), 0, 0);
            }
        }
        //////NEW MOUSE STEERING MODE
        if (Input.GetMouseButton(0))
        {
            // A press between 30 and 80 percent of the height brakes and steers toward the finger.
            // Between 30 and 40 percent it also counts as accelerating, and braking wins while
            // moving forward.
            if (Input.mousePosition.y < Screen.height * 0.8f)
            {

                if (Input.mousePosition.y > Screen.height * 0.3f)
                {
                    statusText.text = "Using Brakes";
                    tryingToBreak = true;
                    float turnToLocation = Input.mousePosition.x / Screen.width;
                    if (camRig.landscapeMode)
                    {
                        if (camRig.guiLeftSide)
                        {
                            turnToLocation = Mathf.Clamp(Input.mousePosition.x / (Screen.width * 0.5f), 0, 1);
                        }
                        else
                        {
                            turnToLocation = Mathf.Clamp((Input.mousePosition.x - (Screen.width * 0.5f)) / (Screen.width * 0.5f), 0, 1);
                        }
                    }
                    turnValue = Mathf.Lerp(turnValue, turnToLocation, 0.25f);
                    sliderGraphic.transform.localPosition = new Vector3(Mathf.Clamp(turnValue, 0.07f, 0.97f), 0, 0);
                }
            }
        }
        if (Input.GetMouseButton(0))
        {
            // The top 20 percent holds buttons: the right 40 percent cycles the camera and the
            // left 40 percent opens settings, but neither works while the instructions are
            // showing.
            if (Input.mousePosition.y >= Screen.height * 0.8f)
            {
                if (!suggestInstructions.activeSelf)
                {
                    if (Input.mousePosition.x >= Screen.width * 0.6f && !settingsMenu.activeSelf)
                    {
                        // A held press changes the camera at most once every 0.25 seconds.
                        if ((Time.time - lastChangeCamera > 0.25f))
                        {
                            lastChangeCamera = Time.time;
                            camRig.NextCameraAngle();
                        }
                    }
                    if (Input.mousePosition.x <= Screen.width * 0.4f && !settingsMenu.activeSelf)
                    {
                        ShowSettingsMenu();
                    }
                }
            }
        }

        // Local pitch is mapped from 0 to 360 into -180 to 180. Example: 350 becomes -10, so a
        // slight nose-up does not look like a flip.
        tiltUp = transform.localEulerAngles.x;
        if (tiltUp > 180)
        {
            tiltUp -= 360;
        }
        // Pitch beyond 80 degrees either way counts as flipping over and calls Crashed.
        if (!ragdollMode && tiltUp > 80 || tiltUp < -80)
        {
            Crashed("FlippedOver");
        }
        //SPACEBAR FORCES A CRASH
        if (Input.GetKey(KeyCode.Space) && !ragdollMode)
        {
            Crashed("CrashButton");
        }
        //RESET RAGDOLL
        if (ragdollMode)
        {
            // While ragdolled the kickstand is hidden, all rigidbody constraints are released and
            // the tilt pivot eases back to level over 0.5 seconds.
            kickStand.SetActive(false);
            _rb.constraints = RigidbodyConstraints.None;
            iTween.RotateUpdate(vehicleTiltNull, iTween.Hash("rotation", Vector3.zero, "time", 0.5f, "islocal", true));
        }
        else
        {//CONTROL MOTOR!
            // localMomentum is the drive used this step; it follows momentum after each change and
            // overcharge is added to it before driving.
            float localMomentum = momentum;
            float turnInDegrees = 0;
            breaking = false;
            // The instructions prompt goes away once momentum passes 1.25.
            if (suggestInstructions.activeSelf)
            {
                if (momentum>1.25f)
                {
                    suggestInstructions.SetActive(false);
                }
            }
            //HOLD DOWN BACK BUTTON ETC TO BREAK
            if (Input.GetKey(KeyCode.DownArrow) || Input.GetAxisRaw("Vertical") < 0 || tryingToBreak)
            {//if moving forward, break!
                // Brake input while moving forward brakes; while rolling backward it marks
                // reversing; near zero speed it sets neither.
                if (moveSpeed >= 0.01f)
                {
                    reversing = false;
                    breaking = true;
                }
                else if (moveSpeed <= -0.01f)
                {
                    reversing = true;
                    breaking = false;
                }
                breakIndicator.SetActive(true);
            }

            // Reversing comes first and leaves momentum unchanged this step; then braking, then
            // acceleration, and otherwise coasting.
            if (reversing)
            {
            }
            else if (breaking)
            {
                // Braking drains 20 per second in rigidbody mode or 8 per second otherwise, never
                // below 0.
                if (useRigidbodyForce)
                {
                    momentum -= Time.deltaTime * 20;
                }
                else
                {
                    momentum -= Time.deltaTime * 8;
                }
                momentum = Mathf.Clamp(momentum, 0, 10);
                localMomentum = momentum;
            }
            else if (autoAccel)
            {//rear wheel to add more power than the front AS IT WOULD IN REAL LIFE

                // With both wheels down, momentum climbs 6 per second up to 2.5 and 0.75 per
                // second after that. Example: 0 to 2.5 takes about 0.42 seconds, and 2.5 to 10
                // takes 10 seconds.
                if (rearWheelGrounded && frontWheelGrounded)
                {
                    if (momentum < 2.5f)
                    {
                        momentum += Time.deltaTime * 6;
                    }
                    else
                    {
                        momentum += Time.deltaTime * 0.75f;
                    }
                    momentum = Mathf.Clamp(momentum, 0, 10);
                    localMomentum = momentum;
                }
                else
                {
                    // With a wheel in the air, or with no input, momentum drains 2 per second.
                    momentum -= Time.deltaTime * 2;
                    momentum = Mathf.Clamp(momentum, 0, 10);
                    localMomentum = momentum;
                }
            }
            else
            {
                momentum -= Time.deltaTime * 2;
                momentum = Mathf.Clamp(momentum, 0, 10);
                localMomentum = momentum;
            }


            //TURN
            if (Input.GetAxis("Horizontal") != 0)
            {
                // The keyboard axis from -1 to 1 maps to a 0 to 1 target, which steering
                // approaches by 30 percent per step.
                turnValue = Mathf.Lerp(turnValue, (Input.GetAxis("Horizontal") + 1) / 2, 0.3f);//move to input
            }
            // Example: turnValue 0.75, maxSteeringAngle 40 and a 0.02 step give 0.5 * 40 * 0.02 =
            // 0.4 degrees.
            turnInDegrees = (((turnValue * 2) - 1) * maxSteeringAngle) * Time.deltaTime;


            // Braking and an airborne front wheel both cancel steering for this step.
            if (tryingToBreak)
            {
                turnInDegrees = 0;
            }//lose control if in air
            if (!frontWheelGrounded)
            {
                turnInDegrees = 0;
            }//unable to move while in air
            if (!rearWheelGrounded && !frontWheelGrounded)
            {
                // beachedFor counts time spent airborne and almost still; lastAirBourne feeds the
                // crash guard in OnCollisionEnter.
                if (_rb.velocity.magnitude < 0.1f)
                {
                    beachedFor += Time.deltaTime;
                }
                lastAirBourne = Time.time;

                momentum -= Time.deltaTime;
                momentum = Mathf.Clamp(momentum, 0, 10);
                localMomentum = momentum;
            }

            //APPLY STEERING AND MOTOR
            //Rotate around our Y axis
            if (exponentialSteering)
            {
                // With the 0.4 example, 0.3 * 0.16 + 0.7 * 0.4 = 0.328, then times 0.02 * 50 gives
                // 0.328 degrees of yaw. The other branch mirrors this for left turns.
                if (turnInDegrees > 0)
                {
                    transform.localEulerAngles += new Vector3(0, Mathf.Lerp(turnInDegrees * turnInDegrees, turnInDegrees, 0.7f) * Time.deltaTime * 50, 0);
                }
                else
                {
                    transform.localEulerAngles += new Vector3(0, Mathf.Lerp(turnInDegrees * -turnInDegrees, turnInDegrees, 0.7f) * Time.deltaTime * 50, 0);
                }
            }
            else
            {
                transform.localEulerAngles += new Vector3(0, turnInDegrees * Time.deltaTime * 50, 0);
            }
            //move Forward/Backwards


            localMomentum += overcharge * 16;

            // After overcharge is added, the bike is driven only while at least one wheel touches
            // the ground.
            if (localMomentum != 0)
            {//NOT PERFECT BUT FIRM
                if (rearWheelGrounded || frontWheelGrounded)
                {
                    if (useRigidbodyForce)
                    {
                        // The force is applied at forcePoint, scaled by localMomentum, topSpeed
                        // and the step time.
                        Vector3 force = transform.forward * localMomentum * topSpeed * Time.deltaTime;
                        _rb.AddForceAtPosition(force, forcePoint.transform.position);
                    }
                    else
                    {
                        // Example: localMomentum 10, topSpeedB 5 and a 0.02 step move the bike 1
                        // unit forward.
                        Vector3 step = transform.forward * localMomentum * topSpeedB * Time.deltaTime;
                        _rb.MovePosition(gameObject.transform.position + step);
                    }
                }
            }
            if (forceZrotationToZero)
            {
                // Locks roll in both the rigidbody and the transform, so the bike cannot fall
                // sideways while ridden.
                _rb.constraints = RigidbodyConstraints.FreezeRotationZ;
                gameObject.transform.eulerAngles = new Vector3(gameObject.transform.eulerAngles.x, gameObject.transform.eulerAngles.y, 0f);
            }
            //JUST VISUALS BELOW
            cullingTicks += 1;
            //
            travelCounter = travelCounter + (Time.deltaTime * moveSpeed) * (200f);//ONLY USE MY MOVE SPEED FOR VISUALS
            // Both wheels turn by travelCounter modulo 360; while skidding the back wheel keeps
            // its last angle.
            visualFrontWheel.transform.localEulerAngles = new Vector3(-(travelCounter % (360)), 0, 0);
            //
            if (!skidding)
            {
                visualBackWheel.transform.localEulerAngles = new Vector3(-(travelCounter % (360)), 0, 0);
                if (!reversing)
                {
                    // Forward pedalling adds moveSpeed * deltaTime * crankRatio degrees, and
                    // reversing takes the same amount away.
                    if (frontWheelGrounded || rearWheelGrounded || moveSpeed > 0.5f)
                    {
                        crankRotation = (crankRotation + (Time.deltaTime * moveSpeed) * (crankRatio)) % 360;
                    }
                }
                else
                {
                    crankRotation = crankRotation - (Time.deltaTime * moveSpeed) * (crankRatio);
                }
                // Negative angles from reversing are wrapped back into 0 to 360 before use.
                if (crankRotation < 0)
                {
                    crankRotation += 360;
                }
                crankRotation = crankRotation % 360;
                cranks.transform.localEulerAngles = new Vector3(crankRotation, 0, 0);
                // The pedals turn opposite to the cranks so they stay level.
                pedalPlatformA.transform.localEulerAngles = new Vector3(-crankRotation, 0, 0);
                pedalPlatformB.transform.localEulerAngles = new Vector3(-crankRotation, 0, 0);
            }
            // Maps steering to plus or minus 25 handlebar degrees, so for turnValue in 0 to 1 the
            // wrap checks below make no change.
            steerValue = ((turnValue * 2) - 1) * 25;
            //
            if (steerValue > 180)
            {
                steerValue -= 360;
            }
            if (steerValue >= 90 || steerValue <= -90)
            {
                steerValue += 180;
            }
            if ((steerValue > 180))
            {
                steerValue = steerValue - 360;
            }

            handlebarRotation.transform.localEulerAngles = new Vector3(0, steerValue, 0);
        }
        // Below full momentum the bar shows momentum / 10 and overcharge drains 2 per second.
        if (momentum < 10)
        {
            powerBar.transform.localScale = new Vector3(1, 1, momentum * 0.1f);
            powerBarB.transform.localScale = new Vector3(1, 1, 0);
            if (overcharge != 0)
            {
                overcharge = Mathf.Clamp(overcharge - (Time.deltaTime * 2), 0f, 1);
            }
        }
        else
        {
            // At momentum 10 overcharge fills at 0.02 per second, taking 50 seconds from 0 to 1.
            // The clamp lets it reach exactly 1, which lights the full bar.
            if (overcharge < 1)
            {
                overcharge = Mathf.Clamp(overcharge + (Time.deltaTime * 0.02f), 0f, 1);
            }
            powerBar.transform.localScale = new Vector3(1, 1, 1);
            powerBarB.transform.localScale = new Vector3(1, 1, Mathf.Clamp(overcharge, 0, 1));
        }

        //
        fullPowerBar.SetActive(overcharge == 1);
        //
        breakUIObject.SetActive(breakIndicator.activeSelf);
        //
        if (tiltBasedOnSpeed && !ragdollMode)
        {
            // The lean is steering times 33 times tiltScale times speed, clamped to 10 degrees
            // either way. Example: turnValue 0.6 at speed 3 gives 0.2 * 33 * 3 = 19.8, which
            // becomes 10.
            float vehicleTilt = ((turnValue * 2) - 1) * 33 * tiltScale;
            if (moveSpeed < 0.1f && moveSpeed > -0.1f)
            {

                // When stopped with both wheels down and steering between 0.35 and 0.65, the
                // kickstand is shown in place of the leg; at a stop the lean is zero.
                if (frontWheelGrounded && rearWheelGrounded && turnValue>0.35f && turnValue<0.65f)
                {
                    kickStand.SetActive(true);
                    kickstandLeg.SetActive(false);
                }
                else
                {
                    kickStand.SetActive(false);
                    kickstandLeg.SetActive(true);
                }
                vehicleTilt = 0;
            }
            else
            {
                kickStand.SetActive(false);
                kickstandLeg.SetActive(true);
                vehicleTilt *= moveSpeed;
            }
            // Each step eases the tilt pivot toward the target roll over 0.9 seconds.
            iTween.RotateUpdate(vehicleTiltNull, iTween.Hash("rotation", new Vector3(0, 0, Mathf.Clamp(vehicleTilt, -10, 10)), "time", 0.9f, "islocal", true));
        }
    }
}
