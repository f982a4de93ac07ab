/*
 * Maps a 0 to 1 day position onto the scene's lighting. It rotates this transform by the time and
 * samples inspector gradients for sun colour and brightness, sky, ambient light, fog, streetlight
 * emission, clouds and palette materials. It also sets lightState, which switches the bike lights
 * and which street light groups poll.
 */
using UnityEngine;

public class TimeOfDay : MonoBehaviour {

	[Range(0,1)]
	public float dayTime = 0;
	float lastDayTime = 0;
	public bool autoAdvanceTime = false;

 	public PlayerController _player;
    public Camera cam;

	public Gradient lightColour;
	public Gradient skyColour;
	public Gradient environmentColour;
	public Gradient fogColor;
    public Gradient lightBrightness;
	public float maxLight = 0.5f;
	public float minLight = 0.2f;

    public Gradient streetlightColour;
	public Gradient bikeLightActive;
    public Gradient cloudCol;

    public Gradient nightTransition;

    public Light sunLight;
	public Material mainMaterial;
	public bool lightState;
	public Material cloudMat;

	public Color nightColorA;	
	public Color nightColorB;	
	public Color nightColorC;	
	public Color nightColorD;	
	public Material rt_mainPallette;
	public Material rt_lightOverlay;

    public Color acidFogCol;
	public float nightValue;

    void Start () {
		rt_mainPallette.SetTextureOffset("_MainTex", new Vector2(0, 0));
	}

	void Update () {
		if (autoAdvanceTime) {
			dayTime+=Time.deltaTime*0.002f;
			// Wraps back to 0 after 1, so at 0.002 per second a full day takes 500 seconds.
			dayTime%=1;
			UpdateTimeOfDay();
		}
		// Runs when dayTime is changed elsewhere, for example in the inspector. After an auto
		// advance, lastDayTime already matches, so the update does not run twice.
		if (lastDayTime != dayTime) {
			UpdateTimeOfDay();
		}		
	}

	void UpdateTimeOfDay () {
		
        float _tilt = 0;
		

		// Past midday the angle gets an extra half turn and shadows weaken. The inequality checks
		// set shadowStrength only when it differs.
		if (dayTime > 0.5f) {
			_tilt = -0.5f;
			if (sunLight.shadowStrength != 0.2f) {
				sunLight.shadowStrength = 0.2f;
			}
		} else if (sunLight.shadowStrength != 0.6f) {
			sunLight.shadowStrength = 0.6f;
		}

		// For example, dayTime 0.25 gives an X angle of 90 degrees, and 0.75 gives (0.75 + 0.5) ×
		// 360 = 450, the same as 90.
		transform.localEulerAngles = new Vector3( (dayTime - _tilt) * 360, -40,0);

		// Only the red channel of these gradients is used, as a single value; above 0.5 the bike
		// lights are on.
		lightState = bikeLightActive.Evaluate(dayTime).r > 0.5f;
		_player._ragdollController.frontBikeLight.SetActive(lightState);
		_player._ragdollController.rearBikeLight.SetActive(lightState);

		lastDayTime = dayTime;
		cam.backgroundColor = skyColour.Evaluate(dayTime);
		sunLight.color = lightColour.Evaluate(dayTime);
		RenderSettings.ambientLight = environmentColour.Evaluate(dayTime);
		// The brightness gradient's red channel, 0 to 1, picks an intensity between minLight and
		// maxLight; 0.5 gives 0.35 with the defaults.
		sunLight.intensity = Mathf.Lerp(minLight,maxLight,lightBrightness.Evaluate(dayTime).r);

        // While the acid mode object is active, the fog keeps a fixed colour instead of following
        // the day.
        if (_player.acidMode.activeSelf) {
            RenderSettings.fogColor = acidFogCol;
        } else {            
            RenderSettings.fogColor = fogColor.Evaluate(dayTime);
        }

		print("maxLight,lightBrightness.Evaluate(dayTime).r " + lightBrightness.Evaluate(dayTime).r);
		
		mainMaterial.SetColor("_EmissionColor", streetlightColour.Evaluate(dayTime));
        cloudMat.SetColor("_TintColor", cloudCol.Evaluate(dayTime));

		// nightValue, 0 to 1 from the red channel, blends the palette emission and the light
		// overlay between their two night colours.
		nightValue = nightTransition.Evaluate(dayTime).r;

        
		rt_mainPallette.SetColor("_EmissionColor", Color.Lerp(nightColorA, nightColorB, nightValue));
		rt_lightOverlay.SetColor("_TintColor", Color.Lerp(nightColorC, nightColorD, nightValue));

	}
}
