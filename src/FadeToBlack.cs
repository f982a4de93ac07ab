/*
 * On each enable, sets the material to opaque or transparent black, waits delay seconds, then uses
 * iTween to fade alpha to the other end over one second, optionally deactivating afterwards.
 */
using System.Collections;
using UnityEngine;

public class FadeToBlack : MonoBehaviour {

	public enum fadeTypes { fadeIn, fadeOut };

	public fadeTypes fadeType;
	public MeshRenderer _meshRenderer;
	public bool deActivateAfterFade;
	public float delay;

	void OnEnable() {
	  

		StartCoroutine(startFade());
	}

	IEnumerator startFade() {

		// Removes any leftover iTween so a fade from an earlier enable stops before the colour is
		// reset.
		if(GetComponent<iTween>()) { Destroy(GetComponent<iTween>()); }

		if (fadeType == fadeTypes.fadeOut) { 
            _meshRenderer.material.SetColor("_Color", new Color(0.0f, 0.0f, 0.0f, 1.0f)); }
		if (fadeType == fadeTypes.fadeIn) {
            _meshRenderer.material.SetColor("_Color", new Color(0.0f, 0.0f, 0.0f, 0.0f)); 
		}

		yield return new WaitForSeconds(delay);

        //Fade Out
		if (fadeType == fadeTypes.fadeOut)
            iTween.FadeTo(this.gameObject, 0.0f, 1.0f);
		//Fade In
		if (fadeType == fadeTypes.fadeIn)
            iTween.FadeTo(this.gameObject, 1.0f, 1.0f);
        
		// Slightly longer than the one-second tween, so the fade completes before deactivation.
		yield return new WaitForSeconds(1.1f);

		if(deActivateAfterFade) { this.gameObject.SetActive(false); }

	}
}
