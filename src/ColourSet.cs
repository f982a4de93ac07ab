/*
 * Holds inspector-set colour palettes for skin, hair, clothing, shoes and bikes.
 */
using UnityEngine;

public class ColourSet : MonoBehaviour {

	public Color[] skinColours;
	public Color[] hairColours;
	public Color[] shirtColours;
	public Color[] pantsColours;
	public Color[] shoesColours;
	public Color[] bikeColours;

}
