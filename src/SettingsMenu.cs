/*
 * Drives one settings-menu button per component. thisButton picks which setting the button
 * handles, and a click advances that setting in the shared SaveData and applies it to the player,
 * camera rig, sun light or music. The label then shows the result. OnEnable and the updateState
 * flag only reapply the stored value without changing it, so labels and engine settings match the
 * saved data when the menu opens. Appearance buttons forward clicks to PlayerController, and any
 * button type without its own case closes the menu and saves.
 */
using UnityEngine;


public class SettingsMenu : MonoBehaviour {

	public enum buttonType
	{
		fps,
        quality, 		
        shadows, 
		music,
		sfx,
		frame,
		colour,
		handlebar,
		wheelFront,
		wheelBack,
		closeMenu,
		randomize,
		setDefaults,
		fov,
		showInstructions		
	}

    /// <summary>
    /// Selects the branch in UpdateValues; closeMenu has no case there and so runs the default
    /// close-and-save path.
    /// </summary>
    public buttonType thisButton;
	public PlayerController _player;
    public CityMaker _cityMaker;
    public TextMesh buttonValueText;
	/// <summary>
	/// Time of the last run, used for the 0.3 s click debounce.
	/// </summary>
	float lastPress = 0;
	public GameObject fillGraphic;
	public GameObject menu;
	/// <summary>
	/// Set from outside to refresh the label and applied value on the next frame without advancing
	/// the setting.
	/// </summary>
	public bool updateState = false;
	public SaveData _saveData;

	void Update () {
		if (updateState) {
			updateState = false;
			UpdateValues(false);
		}
	}
    	
	void OnEnable () {
		// Only the six value settings refresh on enable. The other button types would close the
		// menu, change the bike or swap panels if run, so they are skipped.
		if (thisButton == buttonType.fps || thisButton == buttonType.shadows || thisButton == buttonType.fov || thisButton == buttonType.quality || thisButton == buttonType.sfx || thisButton == buttonType.music) {
            UpdateValues(false);
		}
	}

	void OnMouseDown () {
		UpdateValues(true);
	}

	/// <summary>
	/// clickNext true advances the setting first, unless this button ran under 0.3 s ago. False
	/// only applies and shows the stored value.
	/// </summary>
	void UpdateValues (bool clickNext) {
		
		// A refresh always passes, but a click within 0.3 s of the last run is ignored. Refreshes
		// also stamp lastPress, so a click right after enabling can be dropped.
		if (!clickNext || Time.time - lastPress > 0.3f) {
			lastPress = Time.time;

			switch (thisButton) {
				
				// Closes the settings panel and this menu, unfreezes controls and writes the save
				// data.
				default:
					_player.settingsMenu.SetActive(false);
					_player.freezeControls = false;
					_player._saveData.SaveNow();
					menu.SetActive(false);
				break;

                case buttonType.fps:
                    
                    if (clickNext) {
                        // Toggles between 0 (60 fps) and 1 (30 fps): 1 + 1 = 2, and 2 % 2 = 0.
                        _saveData.whichFPS = (_saveData.whichFPS + 1) % 2;
                    }

                    switch(_saveData.whichFPS)
                        {
                            case 0:
                                buttonValueText.text = "60";
                                Application.targetFrameRate = 60;                                
                                break;
                            case 1:
                                buttonValueText.text = "30";
								Application.targetFrameRate = 30;
                                break;                            
                        } 
				break;
				
                case buttonType.quality:

                    if (clickNext) {
                        // This button toggles the on-screen FPS readout held in showFPS, which is
                        // shown by the camera rig's textPos object.
                        _saveData.showFPS = !_saveData.showFPS;
                    }
					
                    if (_saveData.showFPS) {                        
                        buttonValueText.text = "ON";
                    } else {                        
                        buttonValueText.text = "OFF";
                    }
                    
                    _player.camRig.textPos.SetActive(_saveData.showFPS);
				break;

                case buttonType.shadows:

                    if (clickNext) {   
                        // Cycles 0 to 3 and wraps: 3 becomes 4, which resets to 0.
                        _saveData.whichShadow++;
                        if (_saveData.whichShadow > 3) {                            
                            _saveData.whichShadow = 0;
                        }
                    }

                    print ("SETTING SHADOW TO " + _saveData.whichShadow);

                    // 0 turns sun shadows off; 1 to 3 use hard shadows at low, medium and very
                    // high resolution.
                    switch(_saveData.whichShadow)
                    {
                        case 0:
							_cityMaker.roadMaker._timeOfDay.sunLight.shadows = LightShadows.None;
                            _cityMaker.roadMaker._timeOfDay.sunLight.shadowResolution = UnityEngine.Rendering.LightShadowResolution.Low;
                            buttonValueText.text = "NONE";							
							break;
                        case 1:
                            _cityMaker.roadMaker._timeOfDay.sunLight.shadows = LightShadows.Hard;
                            _cityMaker.roadMaker._timeOfDay.sunLight.shadowResolution = UnityEngine.Rendering.LightShadowResolution.Low;
                            buttonValueText.text = "LOW";							
							break;
                        case 2:
                            _cityMaker.roadMaker._timeOfDay.sunLight.shadows = LightShadows.Hard;
                            _cityMaker.roadMaker._timeOfDay.sunLight.shadowResolution = UnityEngine.Rendering.LightShadowResolution.Medium;
                            buttonValueText.text = "MEDIUM";							
							break;
                        case 3:
                            _cityMaker.roadMaker._timeOfDay.sunLight.shadows = LightShadows.Hard;
                            _cityMaker.roadMaker._timeOfDay.sunLight.shadowResolution = UnityEngine.Rendering.LightShadowResolution.VeryHigh;
                            buttonValueText.text = "HIGH";                            
							break;
                    }
                    print("SET SHADOWS");
				break;
				
				case buttonType.music:
                    if (clickNext) {
                        _saveData.useMusic = !_saveData.useMusic;
                    }
                    
					// The music object is switched on or off directly, so the saved flag also
					// takes effect on a refresh.
					_player.music.SetActive(_saveData.useMusic);

                    if (_saveData.useMusic) {                      
                        buttonValueText.text = "ON";
                    } else {                        
                        buttonValueText.text = "OFF";
                    }
				break;
	
				case buttonType.sfx:
                    
					if (clickNext) {                        
                        _saveData.useSFX = !_saveData.useSFX;
                    }
                    
                    // SFXsounds reads the inverse flag, disableSFX, so a saved true means sounds
                    // play.
                    _player.gameObject.GetComponent<SFXsounds>().disableSFX = !_saveData.useSFX;

                    if (_saveData.useSFX) {                        
                        buttonValueText.text = "ON";
                    } else {                        
                        buttonValueText.text = "OFF";
                    }

                    print ("TOGGLE SOUND EFFECTS");
				break;

				case buttonType.setDefaults:
                    print("SAVE BIKE STATE");
					fillGraphic.SetActive(true);
				break;

				// Appearance buttons act only on a real click, since OnEnable skips them; each one
				// hands the change to PlayerController.
				case buttonType.randomize:
					_player.RandomizeBicycleAppearance();
				break;

				case buttonType.frame:
					_player.NextFrame();
				break;

				case buttonType.colour:
					_player.NextPaint();
				break;

				case buttonType.handlebar:
					_player.NextHandlebar();
				break;

				case buttonType.wheelFront:
					_player.NextFrontWheel();
				break;

				case buttonType.wheelBack:
					_player.NextBackWheel();
				break;

				case buttonType.fov:

                    if (clickNext) {
                        // NextFov advances the camera rig's field of view and returns the new
                        // value for the label; a refresh only reads currentFov.
                        buttonValueText.text = _cityMaker.roadMaker.player.camRig.NextFov().ToString();
                    } else {
                        buttonValueText.text = _cityMaker.roadMaker.player.camRig.currentFov.ToString();
                    }
				break;

				case buttonType.showInstructions:
                    // Swaps the settings panel, which is this button's parent, for the
                    // instructions object.
                    menu.SetActive(true);
					transform.parent.gameObject.SetActive(false);
				break;

			}
		
		}
	}
}
