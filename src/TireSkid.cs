/*
 * Grows a trail's lifetime from zero after a quarter-second pause on each enable, at 1.05 s per
 * second, up to a cap of 5 seconds.
 */
using UnityEngine;

public class TireSkid : MonoBehaviour {

	public TrailRenderer trail;
	float wakeTime;

	void OnEnable () {		
		trail.time = 0;
		wakeTime = Time.time;
	}

	void Update () {
		if (Time.time - wakeTime > 0.25f && trail.time < 5) {
			trail.time += Time.deltaTime * 1.05f;
trail.time = Mathf.Clamp(trail.time, 0, 5);
		}
	}

}
