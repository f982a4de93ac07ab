/*
 * Opens a web link when the object is clicked. Outside the macOS editor it then sends a custom
 * analytics event named for the band link or the store link, carrying the time since the level
 * loaded. A store link hides itself after one click; a band link stays.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShoppingLink : MonoBehaviour {

	public bool isBandLink;
    public string webURL = "https://studio.example/store";

	void OnMouseDown () {
		Application.OpenURL(webURL);

        // In the macOS editor the link still opens, but nothing is reported or hidden.
        if (Application.platform == RuntimePlatform.OSXEditor) {
            return;
        }

        string _eventName = string.Empty;
        if (isBandLink) {
            _eventName = "clickedBandLink";
        } else {
            _eventName = "clickedStoreLink";
        }

        UnityEngine.Analytics.AnalyticsEvent.Custom(_eventName, new Dictionary<string, object>
        {
                {"clickedLinkTime", Time.timeSinceLevelLoad }
        });

        if (!isBandLink) {
            gameObject.SetActive(false);
        }
    }
		
}
