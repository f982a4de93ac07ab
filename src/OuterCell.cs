/*
 * Holds a 2D index vector set on the component, with no behaviour of its own.
 */
using UnityEngine;

public class OuterCell : MonoBehaviour {
public Vector2 indexVec;
	
	

}
