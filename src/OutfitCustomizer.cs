using UnityEngine;

/// <summary>
/// Picks hair, eyewear, facial hair, hat and colours, shows the matching child objects and tints
/// the body and bike materials.
/// </summary>
public class OutfitCustomizer : MonoBehaviour {


	public SkinnedMeshRenderer _playerBody;
	//hides bike materials in preview mode
	public MeshRenderer bikemeshObject;
	public MeshRenderer forkMeshObject;

	public GameObject[]  hairStyleObjects;

	public GameObject[] glassesObjects;
	public GameObject[] facialHairObjects;

	public GameObject[] hatObjects;


	public ColourSet _colourSet;
	//colours
	//skin

	public Color skinColor;
	/// <summary>
	/// Last applied values; Update compares against these to spot changes made in the inspector or
	/// by other scripts.
	/// </summary>
	Color lastSkinColor;

	//hair
	public Color hairColor;
	Color lastHairColor;
	//shirt
	public Color shirtColor;
	Color lastShirtColor;
	//pants
	public Color pantsColor;
	Color lastPantsColor;
	//shoes
	public Color shoesColor;
	Color lastShoesColor;
	//bike
	public Color bikeColor;
	Color lastBikeColor;


	//objects
		
	public HairStyles currentHair;
	/// <summary>
	/// Stored as int so the check in Update compares the enum values directly.
	/// </summary>
	int lastHairStyle;

	public FacialHairStyles currentFacialhair;
	int lastFacialhair;

	public GlassesStyles currentGlasses;
	int lastGlasses;
	//helmet
	public HatStyles currentHat;
	int lastHat;
	public bool randomizeAppearance;
	public bool canWearHelmets;

	public bool alwaysRandomizeOnEnable =true;
	public enum GlassesStyles{none, glassesReading, glassesRetro, glassesRetroSun, glassesRound, glassesSmallRound, glassesSmallRoundSun, glassesSquare, sunglasses, glassesThick};

	public enum HairStyles{shortHair, mediumHair, longHair, shortPonytail, mediumPonytail, longPonytail, baldHair, helmetHair};
	public enum HatStyles{none, bikeHelmet, bucketHelmet};
	public enum FacialHairStyles{none, shortBeard, mediumBeard, longBeard, smallGoatee, largeGoatee, soulPatch, handleBarMoust, soulpatchMoust, wideMoust, sideBurns};

	/// <summary>
	/// Runs each time the object is enabled, so pooled riders get a new look on reuse.
	/// </summary>
	void OnEnable(){
		if(alwaysRandomizeOnEnable)
			Randomize();
		}
	void Update(){
		// Inspector toggle that runs once and then resets itself.
		if(randomizeAppearance){
			randomizeAppearance = false;
			Randomize();
		}

		//update if the chosen colours are different to the last ones
		if(lastHairStyle!=(int)currentHair||
			lastFacialhair!=(int)currentFacialhair||
		lastGlasses!=(int)currentGlasses||
		 lastHat!=(int)currentHat||
		 lastSkinColor!=skinColor||
		 lastShirtColor!=shirtColor||
		 lastHairColor!=hairColor||
		 lastPantsColor!=pantsColor||
		 lastShoesColor!=shoesColor||
		 lastBikeColor!=bikeColor){
			UpdateAppearance();
		}
	}

	public void Randomize(){
		// Length-1 with the exclusive upper bound of Random.Range means the last hair object,
		// helmetHair, is never picked directly.
		currentHair = (HairStyles) Random.Range(0,hairStyleObjects.Length-1);
		 // Glasses, hats and facial hair use the full length, so index 0 (none) can be chosen.
		 currentGlasses = (GlassesStyles) Random.Range(0,glassesObjects.Length);
		// Without helmets allowed the hat stays none, so helmet hair is never forced.
		currentHat = HatStyles.none;
		if(canWearHelmets)
			currentHat = (HatStyles) Random.Range(0,hatObjects.Length);

		currentFacialhair = (FacialHairStyles) Random.Range(0,facialHairObjects.Length);

		// The exclusive upper bound of Range covers every colour in each set.
		skinColor = _colourSet.skinColours[Random.Range(0,_colourSet.skinColours.Length)];
		  hairColor = _colourSet.hairColours[Random.Range(0,_colourSet.hairColours.Length)];
		 shirtColor = _colourSet.shirtColours[Random.Range(0,_colourSet.shirtColours.Length)];
		 pantsColor = _colourSet.pantsColours[Random.Range(0,_colourSet.pantsColours.Length)];

		 shoesColor = _colourSet.shoesColours[Random.Range(0,_colourSet.shoesColours.Length)];
		bikeColor = _colourSet.bikeColours[Random.Range(0,_colourSet.bikeColours.Length)];

		UpdateAppearance();
	}

	void UpdateAppearance(){

		//this finction is called to change style, we need to store these so we can test them in update
		//to decide if the style or colour has changed and thus weather the appearance needs to
		//be updated

		//helmet hair is active when helmets are on
		if(currentHat!=HatStyles.none){
			// Set before the last values are stored, so Update does not see this override as a new
			// change.
			currentHair = HairStyles.helmetHair;
		}
		lastHairStyle = (int)currentHair;
		lastFacialhair = (int)currentFacialhair;
		lastGlasses = (int)currentGlasses;
		lastHat = (int)currentHat;

		lastSkinColor = skinColor;
		lastShirtColor = shirtColor;
		lastPantsColor = pantsColor;
		lastShoesColor = shoesColor;
		lastBikeColor = bikeColor;
		lastHairColor = hairColor;


		//style apearance have been set, now adjust colours

		//body
		_playerBody.materials[0].SetColor("_Color", skinColor);
		_playerBody.materials[1].SetColor("_Color", shirtColor);
		_playerBody.materials[2].SetColor("_Color", pantsColor);
		_playerBody.materials[3].SetColor("_Color", shoesColor);

		//bike
		if(bikemeshObject!=null){
			// Bike colour goes in material slot 4 of the bike mesh and slot 3 of the fork mesh.
			bikemeshObject.materials[4].SetColor("_Color", bikeColor);
		}
		//in-hand forkshoe mesh
		if(forkMeshObject!=null){
			forkMeshObject.materials[3].SetColor("_Color", bikeColor);
		}


		//hair
		for(int i=0; i<hairStyleObjects.Length; i++){
			// Only the object at the chosen enum index is shown, so the child arrays must follow
			// the enum order.
			if(i==(int)currentHair){
				hairStyleObjects[i].SetActive(true);
				// Using .material creates an instance per renderer, so each rider's hair can have
				// its own colour.
				hairStyleObjects[i].GetComponent<Renderer>().material.SetColor("_Color", hairColor);
			}else{
				hairStyleObjects[i].SetActive(false);
			}
		}


		//eyewear
		for(int i=0; i<glassesObjects.Length; i++){
			if(i==(int)currentGlasses){
				glassesObjects[i].SetActive(true);
			}else{
				glassesObjects[i].SetActive(false);
			}
		}

		//facial hair
		for(int i=0; i<facialHairObjects.Length; i++){
			if(i==(int)currentFacialhair){
				facialHairObjects[i].SetActive(true);
				// Some facial hair objects have no renderer, so they are shown without a tint.
				if(facialHairObjects[i].GetComponent<Renderer>()){
					facialHairObjects[i].GetComponent<Renderer>().material.SetColor("_Color", hairColor);
				}
			}else{
				facialHairObjects[i].SetActive(false);
			}
		}

		//hats
		for(int i=0; i<hatObjects.Length; i++){
			if(i==(int)currentHat){
				hatObjects[i].SetActive(true);
			}else{
				hatObjects[i].SetActive(false);
			}
		}
	}
}
