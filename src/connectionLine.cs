/*
 * Each frame, yaws this object toward connectTarget and sets its local z scale to distance times
 * distanceSale, so 4 units at 0.5 gives 2.
 */
using UnityEngine;

public class connectionLine : MonoBehaviour {

	public GameObject connectTarget;
	public float distanceSale = 1.0f;

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {

		transform.LookAt (connectTarget.transform);

		transform.localEulerAngles = new Vector3 (0.0f, transform.localEulerAngles.y, 0.0f);

		float d = Vector3.Distance (transform.position, connectTarget.transform.position);

		transform.localScale = new Vector3 (transform.localScale.x, transform.localScale.y, d * distanceSale);
	}
}
