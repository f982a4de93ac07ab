/*
 * Each physics step, copies target's x and z while keeping this object's own height.
 */
using UnityEngine;

public class FollowPosition : MonoBehaviour {

	public GameObject target;

	void FixedUpdate () {

		transform.position = new Vector3 (target.transform.position.x, transform.position.y, target.transform.position.z);
		
	}
}
