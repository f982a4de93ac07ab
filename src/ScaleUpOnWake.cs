/*
 * Pops an object in from zero scale with an iTween each time it is enabled. A coroutine can
 * deactivate the object once the tween has had time to finish, unless the object is enabled again
 * meanwhile; wokeUpEarly is the flag shared between the two paths.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScaleUpOnWake : MonoBehaviour {
	
	bool wokeUpEarly = false;
	Vector3 startingScale = Vector3.one;
	public float tweenTime = 0.5f;
	public float delayTime = 0.1f;

	void OnEnable () {

		// already scaling
		if (GetComponent<iTween>()) {
			// DestroyImmediate removes a running tween at once, so the tween started in ScaleUp is
			// the only one on the object.
			DestroyImmediate(GetComponent<iTween>());
		}
		
		wokeUpEarly = true;

		// already scaling
		if (GetComponent<iTween>()) {
			return;
		}

		ScaleUp();

	}
	
	void ScaleUp () {

		if (GetComponent<iTween>()) {
			Destroy(GetComponent<iTween>());
		}
		
		gameObject.transform.localScale = Vector3.zero;
		iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one, "time", tweenTime, "delay", delayTime));
	}
	
	IEnumerator DelayDeactivate () {

        // Cleared here and set again by OnEnable, so a re-enable during the wait cancels the
        // deactivation below.
        wokeUpEarly = false;

		// Waits tweenTime plus 0.1 s, which is 0.6 s with the default 0.5, and then one physics
		// step.
		yield return new WaitForSeconds(tweenTime + 0.1f); // wait for tween
		yield return new WaitForFixedUpdate();
		if (!wokeUpEarly) {
			if (GetComponent<iTween>()) {
				Destroy(GetComponent<iTween>());
			}
			if (GetComponent<iTween>()) {
				Destroy(GetComponent<iTween>());
			}
			gameObject.SetActive(false);
		}

	}


}
