/*
 * Initializes Unity Ads in test mode at start, polls once per frame until an ad is ready, then
 * shows it once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.Advertisements;

public class SimpleAds : MonoBehaviour {

	void Start () {
        Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", true);
		StartCoroutine(ShowAdWhenReady());
    }

	IEnumerator ShowAdWhenReady () {
    while (!Advertisement.IsReady()) {
		yield return null;
    }  
	Advertisement.Show();
  
}

// END CLASS
}
