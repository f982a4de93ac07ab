/*
 * Resets the trail lifetime to zero on each enable. After 0.25 s the lifetime lengthens at 0.9 s
 * per second until it reaches finalLength.
 */
using UnityEngine;

public class TrailLength : MonoBehaviour {

	public TrailRenderer trail;
	float wakeTime;
    public int finalLength = 5;

	void OnEnable () {		
		trail.time = 0;
		wakeTime = Time.time;
	}

	void Update () {
		if (Time.time - wakeTime > 0.25f && trail.time < finalLength) {
			trail.time += Time.deltaTime * 0.9f;
            trail.time = Mathf.Clamp(trail.time, 0, finalLength);
        }
	}

}
