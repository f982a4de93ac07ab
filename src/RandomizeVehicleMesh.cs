/*
 * Picks a random vehicle mesh whenever the object is enabled. When a separate door is used, it
 * assigns the door mesh at the same index and places the door's parent at one of two offsets.
 */
using UnityEngine.Advertisements;
using UnityEngine;

public class RandomizeVehicleMesh : MonoBehaviour {
	public Mesh[] vehicleMeshes;
	public int currentMesh;
	public MeshFilter vehicleMesh;
	public bool hasSeperateDoor;
	public MeshFilter doorMesh;
	public Mesh[] vehicleDoors;
	private bool isVan;

	void OnEnable(){
		RandomizeMesh();
	}

	public void RandomizeMesh(){
		// The exclusive upper bound of Range lets any mesh be chosen.
		currentMesh = UnityEngine.Random.Range (0, vehicleMeshes.Length);
		// Indices 7 and above count as vans and get the van door offset.
		if (currentMesh > 6) //vans
		{
			isVan = true;
		}
		else
		{
			isVan = false;
		}
		if (hasSeperateDoor == true)
		{
			if (isVan == true)
			{
				doorMesh.transform.parent.transform.localPosition = new Vector3(0.0638f, -0.0647f, -0.1069f);
			}
			else
			{
				doorMesh.transform.parent.transform.localPosition = new Vector3(0.0659f, -0.0652f, -0.0724f);
			}
		}
		vehicleMesh.mesh = vehicleMeshes[currentMesh];
		if (hasSeperateDoor == true)
		{
			doorMesh.mesh = vehicleDoors[currentMesh];
		}
	}
}
