/*
 * Positions a camera rig that follows a player object and lays out a 3D menu and HUD for the
 * current screen shape and orientation. Start sorts the screen into a tall, tablet or ordinary
 * aspect, and each Update detects orientation and the side of a landscape tap. Only when
 * orientation or side changes, Update moves and scales the HUD objects. While a follow target is
 * set, it then places the rig in first or third person and finally applies the selected view's
 * tilt and distance through GetCameraDistance. NextCameraAngle and NextFov let other code step
 * through views and field-of-view values.
 */
using UnityEngine;

public class CameraRig : MonoBehaviour 
{

	public GameObject followTarget;
    public GameObject fpvNull;
    public GameObject cam;
    public bool firstPerson;
    public cameraViews thisCameraView;
    public int lastCameraview;
    public bool matchPosition;
    public bool matchYRotation;
    public bool rotLerp;
    public bool posLerp;
    /// <summary>
    /// Read for ragdoll state, the ragdoll head transform and idle timing while following.
    /// </summary>
    public PlayerController _player;
    public GameObject camTiltNull;
    /// <summary>
    /// Pitch in degrees given to the tilt node in the follow and far views.
    /// </summary>
    public float camTilt = 15;
    public GameObject raycastTilt;
    /// <summary>
    /// Base distance behind the tilt node; the far views multiply it.
    /// </summary>
    public float camZoom = 30;
    public bool landscapeMode;
    public bool guiLeftSide;
    /// <summary>
    /// Last orientation and GUI side that the layout block applied; Update compares against them to
    /// decide whether to rebuild the HUD.
    /// </summary>
    bool lastGuiSide;
    bool lastLandscape;
    public GameObject pointerArrow;
    bool topView;
    bool lastTopView;
    float lastTransition;
    public GameObject sliderScaleNull;
    public GameObject hideMenuNull;
    public GameObject menuGroup;
    public GameObject guiGroup;
    public GameObject sliderGroup;
    public GameObject sliderParent;
    public GameObject menuScreen;
    public GameObject leftBG;
    public GameObject rightBG;
    public GameObject powerBars;
    public GameObject bigMap;
    public GameObject littleMap;
    public GameObject textPos;
    /// <summary>
    /// Last screen size seen; starts at zero, so the first Update off iPhone always takes a
    /// reading.
    /// </summary>
    Vector2 res;
    public GameObject settingsCustomGroup;
    public GameObject settingsValueGroup;
    public GameObject settingsValueBG;
    public GameObject continueButton;
    public GameObject instructionsScale;
    public GameObject instructionsLandscapeLeft;
    public GameObject instructionsLandscapeRight;
    public GameObject instructionsPortrait;
    public GameObject bgGraphic;
    /// <summary>
    /// Reset to false in Start, so this default only matters if Start is skipped.
    /// </summary>
    public bool iphoneXratio = true;
    public bool ipadRatio;
    public bool updateOrientationOnFirstClick;
    bool firstClickHappened;
    public float screenAspect;
    public float screenAspectB;
    /// <summary>
    /// Integer field of view; UpdateFov treats 10 or less, including the unset 0, as 90.
    /// </summary>
    public int currentFov;
    public float idleRotSpeed = 1; // how fast to turn when cam is idle
    public bool showTopvieWhenBlocked = true;

	void Start () 
	{
        // Both shape flags are cleared first, so on an iPhone player, where the measurement below
        // is skipped, they stay false and the layout uses the default scales.
        iphoneXratio = false;
        ipadRatio = false;
        if(Application.platform != RuntimePlatform.IPhonePlayer)
        {
        
            // A square screen gives 0 here and counts as portrait.
            landscapeMode = (Screen.width - Screen.height > 0 );
            screenAspect = (float)Screen.height / (float)Screen.width;
            screenAspectB = (float)Screen.width/ (float)Screen.height;

            // Height over width, or width over height, above 2.15 counts as a tall narrow screen
            // in either orientation. For example 1125x2436 gives 2.165, which passes. A screen no
            // longer than 4:3 either way, such as a tablet's, counts as the tablet shape.
            if(screenAspect > 2.15f || screenAspectB > 2.15f)
            {
                iphoneXratio = true;
            }
            else if (screenAspectB < 1.334f && screenAspect < 1.334f)
            {
                ipadRatio = true;
            }
        }
        // Setting the opposite value makes the first Update see a change and run the full HUD
        // layout once.
        lastLandscape = !landscapeMode; // make sure it sets on first load
	}

    /// <summary>
    /// Awake runs before Start, so the menu screen is already active when the first layout runs.
    /// </summary>
    void Awake()
    {
        menuScreen.SetActive(true);
    }


	/// <summary>
	/// Called at the end of every Update while a follow target exists, so these local transforms
	/// are reapplied each frame.
	/// </summary>
	void GetCameraDistance () 
	{
        // Update reads firstPerson before calling this method, so a view change reaches Update's
        // first-person branch one frame later.
        firstPerson = thisCameraView == cameraViews.firstPerson;

        if(!firstPerson && transform.parent != null)
        {
            transform.parent = null;
        }
        // Generic tilt and zoom, which every case of the switch then overwrites.
        camTiltNull.transform.localEulerAngles = new Vector3(camTilt,0,0);
        cam.transform.localPosition = new Vector3(0,0, -camZoom);
       
        switch (thisCameraView)
        {

            case cameraViews.follow:
            // Sharing the follow case, any enum value outside the listed members gets the follow
            // layout.
            default:
                camTiltNull.transform.localEulerAngles = new Vector3(camTilt,0,0);
                cam.transform.localPosition = new Vector3(0,0, -camZoom);
                cam.transform.localEulerAngles = new Vector3(10,0,0);
                break;

            case cameraViews.far:
                camTiltNull.transform.localEulerAngles = new Vector3(camTilt,0,0);
                // Distances scale camZoom: with 30, far is 60 back, reallyFar 120, topDown 45 and
                // farTopDown 150.
                cam.transform.localPosition = new Vector3(0,0, -camZoom*2f);
                cam.transform.localEulerAngles = new Vector3(10,0,0);
                break;

            case cameraViews.reallyFar:
                camTiltNull.transform.localEulerAngles = new Vector3(camTilt,0,0);
                cam.transform.localPosition = new Vector3(0,0, -camZoom*4f);
                cam.transform.localEulerAngles = new Vector3(10,0,0);
                break;

            case cameraViews.topDown:
                // A 90 degree tilt points the camera straight down on the rig.
                camTiltNull.transform.localEulerAngles = new Vector3(90,0,0);
                cam.transform.localPosition = new Vector3(0,0, -camZoom * 1.5f);
                cam.transform.localEulerAngles = new Vector3(2.5f,0,0);     // so mesh holes don't show at certain angles
                break;

            case cameraViews.farTopDown:
                camTiltNull.transform.localEulerAngles = new Vector3(90,0,0);
                cam.transform.localPosition = new Vector3(0,0, -camZoom*5f);
                cam.transform.localEulerAngles = new Vector3(2.5f,0,0);
                break;

            case cameraViews.firstPerson:
                camTiltNull.transform.localEulerAngles = new Vector3(0,0,0);
                // Puts the camera at the rig origin, so in first person the parent fpvNull alone
                // sets the view point.
                cam.transform.localPosition = new Vector3(0,0, 0);
                cam.transform.localEulerAngles = new Vector3(12,0,0);
                break;
        }
            
	}

    /// <summary>
    /// Applies currentFov to the camera, first replacing a value of 10 or less with 90.
    /// </summary>
    public void UpdateFov()
    {
        if(currentFov <= 10)
        {
            currentFov = 90;
        }
        cam.GetComponent<Camera>().fieldOfView = currentFov;

    }
    /// <summary>
    /// Steps the camera's field of view up by 10 and returns it. The current value is truncated to
    /// int first, so 125.7 becomes 125, then 135, which is above 130 and wraps to 60. From 60 the
    /// values run 70, 80 … 130, then 60 again.
    /// </summary>
    public int NextFov()
    {
        currentFov = (int)cam.GetComponent<Camera>().fieldOfView;
        currentFov = currentFov+ 10;

        if(currentFov > 130)
        {
            currentFov = 60;
        }
        cam.GetComponent<Camera>().fieldOfView = currentFov;
        Debug.Log("SETTING FOV TO " + currentFov);
        return currentFov;
    }

    /// <summary>
    /// The 6 matches the number of cameraViews members, so the views cycle follow, far, reallyFar,
    /// topDown, farTopDown, firstPerson and back to follow; adding a member needs this count
    /// changed.
    /// </summary>
    public void NextCameraAngle()
    {
        thisCameraView = (cameraViews)(((int)thisCameraView + 1) % 6);
    }
		
    void Update () 
	{


        // The first click anywhere forces one more full HUD layout by making lastLandscape
        // disagree.
        if(!firstClickHappened && Input.GetMouseButtonDown(0))
        {
            firstClickHappened = true;
            lastLandscape = !landscapeMode;
        }

        if(Application.platform != RuntimePlatform.IPhonePlayer)
        {
            // Orientation is re-read off iPhone only when the resolution changes, not on every
            // frame.
            if (res != new Vector2(Screen.width, Screen.height) )
            {
                landscapeMode = (Screen.width - Screen.height > 0 );        // needs to stay 0 
                res = new Vector2(Screen.width, Screen.height);
            }
        }

        if(Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // FaceUp keeps the previous orientation; every other reading that is not a landscape
            // one, such as portrait or face down, switches to portrait.
            if(Input.deviceOrientation != DeviceOrientation.FaceUp)
            {
                landscapeMode = Input.deviceOrientation == DeviceOrientation.LandscapeLeft ||Input.deviceOrientation == DeviceOrientation.LandscapeRight;
            }
        }

        if(landscapeMode  && Input.GetMouseButtonDown(0))
        {
            // A tap in the left half of the screen puts the GUI on the left; on a 2000 pixel wide
            // screen, a tap at x 800 gives 0.4, so left.
            guiLeftSide = Input.mousePosition.x / Screen.width < .5f;
        }
        
        // The rebuild runs only on a change, so the many transform writes below are not repeated
        // each frame.
        if(landscapeMode != lastLandscape || guiLeftSide != lastGuiSide)
        {

            // Stored before the rebuild, so the comparison next frame is against the values this
            // pass applied.
            lastLandscape = landscapeMode;
            lastGuiSide = guiLeftSide;

            if (landscapeMode)
            {
                bgGraphic.transform.localScale = new Vector3(1.10695f,1.96791f,0.12299f);

                menuGroup.transform.localPosition = new Vector3(0,-0.275f,0.363f);
                menuGroup.transform.localScale = Vector3.one * 1.58f;
                sliderParent.transform.localScale = new Vector3(0.335f,0.284f,0.347f);

                guiGroup.transform.localScale = Vector3.one ;
                sliderGroup.transform.localScale = new Vector3(1,1,1.2f) ;

                settingsCustomGroup.transform.localPosition = new Vector3(-.5103f,.0899f,-.0229f);
                settingsValueGroup.transform.localPosition = new Vector3(0,0.006f,-.023f);
                settingsValueBG.transform.localScale = new Vector3(0.2f,0.246f,0.387f);
                settingsCustomGroup.transform.localScale = new Vector3(4.81241f,4.12341f,2.9506f);
                settingsValueGroup.transform.localScale = new Vector3(4.346294f,4.346294f,2.665041f);

                // The shape flags from Start pick per-aspect scales, with the default shape left
                // at unit scale.
                if(iphoneXratio)
                {
                    sliderScaleNull.transform.localScale = Vector3.one * 1.220237f;
                    instructionsScale.transform.localScale = new Vector3(1.22f,1,1);
                }
                else if (ipadRatio)
                {
                    sliderScaleNull.transform.localScale = Vector3.one * 0.75951f;
                    // Tablets shrink the instructions by the reciprocal of 1.30896, the inverse of
                    // a widening.
                    instructionsScale.transform.localScale = new Vector3(1/1.30896f,1,1);
                }
                else
                {
                    instructionsScale.transform.localScale = Vector3.one;
                    sliderScaleNull.transform.localScale = Vector3.one;
                }

                continueButton.transform.localPosition = new Vector3(0,.296f,.023f);
                continueButton.transform.localScale = new Vector3(5.64343f,3.74847f,5.64343f);

                // Exactly one side background is shown, the one matching the GUI side.
                leftBG.SetActive(guiLeftSide);
                rightBG.SetActive(!guiLeftSide);

                if(guiLeftSide)
                {
                    instructionsLandscapeLeft.SetActive(true);
                    instructionsLandscapeRight.SetActive(false);
                    instructionsPortrait.SetActive(false);

                    if(ipadRatio)
                    {
                        // Tablets bring the arrow nearer the centre, 0.206 instead of 0.298; the
                        // right-side branch mirrors this with negative x.
                        pointerArrow.transform.localPosition= new Vector3( 0.206f,0,0.317f);
                    }
                    else
                    {
                        pointerArrow.transform.localPosition= new Vector3(.298f,0,.317f);
                    }
                    pointerArrow.transform.localScale =Vector3.one *1.6f;
                   
                    powerBars.transform.localPosition = new Vector3(0.16f,0,0);
                    bigMap.transform.localPosition = new Vector3(0.112f,0,0.0175f);
                    littleMap.transform.localPosition = new Vector3(0.042f,0,0.001f);
                    textPos.transform.localPosition = new Vector3(-.1635f,0.0004f,.0474f);
                    guiGroup.transform.localPosition = new Vector3(.174f,0,.0081f);
                    sliderGroup.transform.localPosition = new Vector3(-.172f,0,.004f);
                }
                else
                {
                    instructionsLandscapeLeft.SetActive(false);
                    instructionsLandscapeRight.SetActive(true);
                    instructionsPortrait.SetActive(false);

                    if(ipadRatio)
                    {
                        pointerArrow.transform.localPosition= new Vector3(-0.206f,0,0.317f);
                    }
                    else
                    {
                        pointerArrow.transform.localPosition= new Vector3(-.298f,0,.317f);
                    }
                    pointerArrow.transform.localScale =Vector3.one *1.6f;

                    // The right-side layout mirrors the left one by flipping x, for example
                    // guiGroup at 0.174 on the left and -0.174 on the right.
                    powerBars.transform.localPosition = new Vector3(-.1637f,0,0);
                    bigMap.transform.localPosition = new Vector3(-.1121f,0,0.0175f);
                    littleMap.transform.localPosition = new Vector3(-.042f,0,0.001f);
                    textPos.transform.localPosition = new Vector3(-.0090f,0.0004f,.0484f);
                    guiGroup.transform.localPosition = new Vector3(-.174f,0,.0081f);
                    sliderGroup.transform.localPosition = new Vector3(.172f,0,.004f);
                }

            }
            else 
            {
                bgGraphic.transform.localScale = new Vector3(.35f,.6234f,0.03896f);

                if(iphoneXratio)
                {
                    instructionsScale.transform.localScale = new Vector3(0.81675f,1,1);
                    sliderScaleNull.transform.localScale = Vector3.one * .83f;
                }
                else if (ipadRatio)
                {
                    instructionsScale.transform.localScale = new Vector3(1.3256f,1,1);
                    sliderScaleNull.transform.localScale = Vector3.one * 1.3283f;
                }
                else
                {
                    instructionsScale.transform.localScale = Vector3.one;
                    sliderScaleNull.transform.localScale = Vector3.one;
                }

                instructionsLandscapeLeft.SetActive(false);
                instructionsLandscapeRight.SetActive(false);
                instructionsPortrait.SetActive(true);

                settingsCustomGroup.transform.localPosition = new Vector3(0,.272f,0);
                settingsValueGroup.transform.localPosition = new Vector3(0,-.063f,0);
                settingsCustomGroup.transform.localScale = new Vector3(2.64515f,2.64515f,1.62182f);
                settingsValueGroup.transform.localScale = new Vector3(3.45f,3.5f,2.12f);
                settingsValueBG.transform.localScale = new Vector3(0.35f,0.25f,0.387f);
                continueButton.transform.localPosition = new Vector3(0,-.126f,0);
                continueButton.transform.localScale = new Vector3(2.64515f,1.82656f,2.44041f);

                // Portrait reuses the left-side landscape positions for the power bars, maps and
                // text.
                powerBars.transform.localPosition = new Vector3(0.16f,0,0);
                bigMap.transform.localPosition = new Vector3(0.112f,0,0.0175f);
                littleMap.transform.localPosition = new Vector3(0.042f,0,0.001f);
                textPos.transform.localPosition = new Vector3(-.1635f,0.0004f,.0474f);

                pointerArrow.transform.localPosition= new Vector3(0,0,.56f);
                pointerArrow.transform.localScale = Vector3.one ;

                // Portrait always puts the GUI on the left; lastGuiSide was stored before this, so
                // going from false to true here makes the next frame run the portrait layout once
                // more.
                guiLeftSide = true ;
                leftBG.SetActive(true);
                rightBG.SetActive(false);

                menuGroup.transform.localPosition = new Vector3(0,-0.2863f,0.363f);
                menuGroup.transform.localScale = Vector3.one;
                guiGroup.transform.localPosition = new Vector3(0,0,0.0595f) ;
                guiGroup.transform.localScale = Vector3.one;
                sliderGroup.transform.localPosition = Vector3.zero;
                sliderGroup.transform.localScale = Vector3.one;

                sliderParent.transform.localScale = new Vector3(0.335f,0.347f,0.347f);


            }
        }


		if(followTarget)
		{
            if(firstPerson)
            {

                // During ragdoll the rig copies the ragdoll head's world pose each frame without
                // being parented to it.
                if(_player.ragdollMode)
                {
                    transform.position = _player._ragdollController.headPos.transform.position;
                    transform.eulerAngles = _player._ragdollController.headPos.transform.eulerAngles;
                    
                    
                }
                else
                {
                    // Parents to fpvNull and zeroes the local pose only when the parent differs,
                    // so the rig then moves with fpvNull without per-frame copying.
                    if(transform.parent != fpvNull.transform)
                    {
                        transform.parent = fpvNull.transform;
                        transform.localPosition = Vector3.zero;
                        transform.localEulerAngles = Vector3.zero;
                    }
                    camTiltNull.transform.localEulerAngles = Vector3.zero;
                    cam.transform.localPosition = Vector3.zero;

                }
            }
            else
            {
                
                // Third-person views need the rig free in world space, so any first-person parent
                // is dropped.
                if(transform.parent != null)
                {
                    transform.parent = null;
                }

                // Position tracking pauses while the ragdoll is active, leaving the rig where it
                // last was.
                if(matchPosition && !_player._ragdollController.ragdollActive)
                {
                    if(posLerp )
                    {
                        // iTween eases the rig toward the target over a 2 second time each frame
                        // rather than snapping.
                        iTween.MoveUpdate(gameObject,  followTarget.transform.position,  2.0f);
                    }
                    else
                    {
                        transform.position = followTarget.transform.position;
                    }
                }

            
                if(matchYRotation && !_player._ragdollController.ragdollActive)
                {
                    if(rotLerp)
                    {
                        // Only the target's yaw is used; pitch and roll of the target never reach
                        // the rig.
                        float newRotation = followTarget.transform.eulerAngles.y;
                        if (newRotation < 0)
                        {
                            newRotation += 360;
                        }

                        // if it's been idle for a while
                        if (_player.idle && (Time.time - _player.idleSince) > 5f)
                        {
                            // After 5 seconds idle the yaw offset grows with time: idle for 15
                            // seconds at speed 1 adds 10 degrees, and 355 plus 10 wraps to 5
                            // below.
                            newRotation += (Time.time - _player.idleSince - 5f) * idleRotSpeed;
                        }

                        newRotation %= 360;

                        // Here thisCameraView can already be firstPerson while the firstPerson
                        // field lags by a frame, so the rig eases back to zero rotation.
                        if (thisCameraView == cameraViews.firstPerson)
                        {
                            iTween.RotateUpdate(gameObject, new Vector3(0, 0, 0), 0.5f);
                        }
                        else
                        {
                            iTween.RotateUpdate(gameObject, new Vector3(0, newRotation, 0), 2.0f);
                        }
                    }
                    else
                    {
                        // Without easing, the rig snaps to the target's yaw and keeps zero pitch
                        // and roll.
                        transform.eulerAngles = new Vector3(0, followTarget.transform.eulerAngles.y, 0);
                    }
                }
            }

			// Runs after the follow step, so its tilt and camera offsets overwrite those set in
			// the first-person branch above.
			GetCameraDistance();
		}


    }

    /// <summary>
    /// Member order sets the NextCameraAngle cycle, and its count must match the modulus there.
    /// </summary>
    public enum cameraViews
    {
        follow,
        far,
        reallyFar,
        topDown,
        farTopDown,
        firstPerson,
    }
}
