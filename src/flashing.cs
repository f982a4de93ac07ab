/*
 * Shows the renderer during every other interval of 1/flashSpeed seconds.
 */
using UnityEngine;

public class flashing : MonoBehaviour {

	public MeshRenderer _meshRend;
	public float flashSpeed = 1.0f;

	void FixedUpdate() {
		_meshRend.enabled = ((int)(Time.time * flashSpeed) % 2) == 1;
	}

}
