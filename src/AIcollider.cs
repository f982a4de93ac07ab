/*
 * Holds a reference from this object to an AutoVehicle component.
 */
using UnityEngine;

public class AiCollider : MonoBehaviour {

    public AutoVehicle _brain;
	
}
