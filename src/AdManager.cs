/*
 * Decides at startup whether ads run, either straight away or after reading a flag from a server,
 * and then initializes Unity Ads with the platform's game ID. Other code asks for an ad by setting
 * showAdNow, and Update turns that into one ShowAd call once ads are active. While an ad plays,
 * the player's music AudioSource is disabled. The result callback enables it again and stamps the
 * player's lastSawAd time.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System.Collections;
using UnityEngine.SceneManagement;

public class AdManager : MonoBehaviour {

    [Multiline]
    public string serverResult;
    public bool adsAreActive;

    /// <summary>
    /// Replaced in Awake on iOS and Android; other platforms keep the serialized value.
    /// </summary>
    [SerializeField]
    private string gameID = "YOUR_IOS_GAME_ID";
    public PlayerController _player;
    public bool adPlaying;
    public bool showAdNow;
    public bool checkServerForAds = true;
    public string serverAddress = "https://ad-settings.example/set";

    private void Awake()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            gameID = "YOUR_IOS_GAME_ID";
        }
        if (Application.platform == RuntimePlatform.Android)
        {
            gameID = "YOUR_ANDROID_GAME_ID";
        }
        if (checkServerForAds)
        {
            CheckServer();
        }
        else
        {
            adsAreActive = true;
            Advertisement.Initialize(gameID, true);
        }
    }

    void CheckServer()
    {
        StartCoroutine(CallServer());
    }


    IEnumerator CallServer()
    {
        // Ads stay off until the server reply has been read, so a showAdNow request made meanwhile
        // waits in Update.
        adsAreActive = false;
        using (WWW www = new WWW(serverAddress))
        {
            yield return www;
            // Takes the first character after the first '~' in the reply. For a reply of the form
            // 'a~1b' the result is '1', which turns ads on; any other character leaves them off.
            string[] _split = www.text.Split('~');
            serverResult = _split[1][0].ToString();
            if (serverResult == "1")
            {
                adsAreActive = true;
            }
        }
        
        if (adsAreActive)
            Advertisement.Initialize(gameID, true);
    }


    void Update()
    {
        if (showAdNow && adsAreActive)
        {
            // Cleared before showing so one request produces one ShowAd call.
            showAdNow = false;
            ShowAd();
        }
    }

    public void ShowAd()
    {
        string zone = string.Empty;
        if (string.Equals(zone, string.Empty))
        {
            zone = null;
        }

        ShowOptions options = new ShowOptions();
        options.resultCallback = AdCallbackhandler;
        if (Advertisement.IsReady(zone))
        {
            Advertisement.Show(zone, options);
            adPlaying = true;
            _player.music.GetComponent<AudioSource>().enabled = false;
        }
    }

    void AdCallbackhandler(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("Ad Finished");
                break;
            case ShowResult.Skipped:
                Debug.Log("Ad skipped");
                break;
            case ShowResult.Failed:
                Debug.Log("Ad Failed");
                break;
        }
        adPlaying = false;
        _player.lastSawAd = Time.time;
        _player.music.GetComponent<AudioSource>().enabled = true;
    }

    IEnumerator WaitForAd()
    {
        float currentTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        yield return null;

        while (Advertisement.isShowing)
            yield return null;

        Time.timeScale = currentTimeScale;
    }
}
