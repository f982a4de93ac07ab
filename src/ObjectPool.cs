/*
 * Keeps reusable copies of a prefab as children of this object. Start makes poolSize inactive
 * clones and hides the prefab. Spawn activates the first inactive clone, or adds a new one when
 * none is free. DeSpawn either parks a clone back at the origin or destroys it when forceDelete is
 * set. After each change, activeClones is recounted at the end of the frame.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class ObjectPool : MonoBehaviour {

	public GameObject prefab;
	/// <summary>
	/// Expected to match poolObjects.Count, since Spawn and CountNextFrame index the list up to
	/// this value.
	/// </summary>
	public int poolSize = 1;
	public int activeClones;
	public string prefabName = "clone";

	public List<GameObject>poolObjects;
	public bool forceDelete;
	void Start(){
		prefabName = prefab.name;
		poolObjects.Clear();

		for(int i=0; i<poolSize; i++){
			GameObject clone = InstantiateFromPrefab();
			clone.SetActive(false);
		}
		
		if(prefab.activeInHierarchy==true){
			prefab.name = "OriginalObject_" + prefab.name;
			prefab.SetActive(false);
		}
	}


GameObject InstantiateFromPrefab()
{
	// The prefab is activated before copying so the clone starts active; Start and AddClone
	// deactivate the prefab again afterwards.
	prefab.SetActive(true);
	
	GameObject clone = Instantiate (prefab, Vector3.zero, Quaternion.identity, gameObject.transform);
		poolObjects.Add(clone);
		clone.transform.localPosition = Vector3.zero;
		// Uses poolSize before any increment, so clones made in Start share one suffix, and with
		// poolSize 3 AddClone's clone is named _3.
		clone.name = prefabName + "_" + poolSize;
		return clone;
}

int AddClone(bool startActive){
		GameObject clone = InstantiateFromPrefab();
		poolSize++;
		clone.SetActive(startActive);
		prefab.SetActive(false);
		
		// The new clone was appended last, so its index is the old size, which is poolSize-1 after
		// the increment.
		return (poolSize-1);
	}

public void CountActiveClones(){
		//wait for endframe to update this to pevent null refference exceptions from deactivated children
		StartCoroutine(CountNextFrame());
}
	public IEnumerator CountNextFrame(){
		yield return new WaitForEndOfFrame();

		int active = 0;
		for(int i=0; i<poolSize; i++){
			if(poolObjects[i]!=null && poolObjects[i].activeSelf){
				
					active++;
			
			}
		}
		activeClones = active;
	}
public GameObject Spawn()
{
		int indexOfChosenClone = 0;
		bool cloneFound = false;
		int limit = poolSize;
		if (limit != 0) {


			for (int i = 0; i < limit; i++) {
			

				if (poolObjects[i]!=null && !poolObjects[i].activeSelf) {

					if(cloneFound == false){
						indexOfChosenClone = i;
						if(poolObjects[i]!=null){
							poolObjects[i].SetActive(true);
							cloneFound = true;
						}
						}
				}

				// A clone is added only on the last pass when nothing free was found, and that
				// clone becomes the returned object.
				if (i == poolSize - 1 & !cloneFound) {
					indexOfChosenClone = AddClone(true);
				}
			}



		}
		CountActiveClones();
	return poolObjects[indexOfChosenClone];
}

public void DeleteObject(GameObject deleteThis){
		
		//remove deleted object from the list
		poolObjects.Remove(deleteThis);
		Destroy(deleteThis);
		poolSize--;
		// If the last clone was removed, one inactive clone is recreated so the pool is not left
		// empty.
		if(poolSize==0){
			AddClone(false);
		}
		CountActiveClones();
	}

public void DeSpawn(GameObject despawnThis){
		
		if(forceDelete){
			DeleteObject(despawnThis);
		}else{
			// Reparenting under the pool undoes any parent the caller gave the clone while it was
			// in use.
			despawnThis.transform.parent = gameObject.transform;
			despawnThis.transform.localPosition = Vector3.zero;
			despawnThis.SetActive(false);
			CountActiveClones();
		}
	}
}
