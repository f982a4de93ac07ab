/*
 * Checks a server for a newer app version at start and, if one is found, shows a modal that slides
 * into place. The modal shows iOS or Android content depending on the running platform. Start must
 * pick the platform before SetPlatform starts the server request. VisitStore opens the store link
 * for the platform it is given.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VersionModal : MonoBehaviour {

    /// <summary>
    /// Stays true on platforms other than Android, so the editor shows the iOS content.
    /// </summary>
    bool isIos = true;

    public enum SupportedPlatforms {
        ios,
        android
    }

    public SupportedPlatforms currentPlatform;

    public GameObject iosModalContent;
    public GameObject androidModalContent;
    public GameObject modal;
    public bool modalActive;
    string currentAppVersion = "0.0";
    public bool checkServerForUpdates = true;
    public string serverAddress = "https://studio.example/alleycatVersionCheck";    
    public bool updateAvailable;
    public string appStoreLink = "https://studio.example/alleycat";
    public string playStoreLink = "https://studio.example/alleycat";
    [Multiline]
    public string serverResult;

    void Start () {

        modal.SetActive(false);
        // Application.version, which is later compared with the version in the server's reply.
        currentAppVersion = Application.version;
           
        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            currentPlatform = SupportedPlatforms.ios;
            isIos = true;
        }

        if (Application.platform == RuntimePlatform.Android) {
            currentPlatform = SupportedPlatforms.android;
            isIos = false;
        }
           
        SetPlatform();

    }

    /// <summary>
    /// The parameter, not the isIos field, picks the store, so each button can name its own
    /// platform.
    /// </summary>
    public void VisitStore (bool isIos) {
        if (isIos) {
            Application.OpenURL(appStoreLink);
        } else {
            Application.OpenURL(playStoreLink);
        }
    }

    void SetPlatform () {

        iosModalContent.SetActive(isIos);
        androidModalContent.SetActive(!isIos);
        
        if (checkServerForUpdates) {
            CheckServer();
        }
    }

    void CheckServer () {
        StartCoroutine(CallServer());
    }

    IEnumerator CallServer () {

        updateAvailable = false;

        // The using block disposes the request once the reply has been read.
        using (WWW www = new WWW(serverAddress))
        {
            // Yielding the request suspends the coroutine until the download finishes or fails.
            yield return www;
            // The reply carries the version after the first '~', e.g. "x~1.3" gives "1.3". A
            // failed request, or a reply without a '~', shows no update.
            string[] _split = www.text.Split('~');
            if (!string.IsNullOrEmpty(www.error) || _split.Length < 2) yield break;
            serverResult = _split[1];
            // Versions compare part by part, whatever the locale, so "1.10" is above "1.9" and
            // "1.0.1" above "1.0".
            if (new System.Version(serverResult) > new System.Version(currentAppVersion)) {
                updateAvailable = true;
            }
        }

        if (updateAvailable) {
            ShowModal();
        }

    }

    void ShowModal () {
        modal.SetActive(true);
        modalActive = true;
        // MoveFrom places the modal 0.2 units further along z and, after a 1 second delay, moves
        // it back to its current position over 1 second.
        iTween.MoveFrom(modal, iTween.Hash(
                "position", modal.transform.position + new Vector3(0,0,0.2f),
                "time", 1,
                "delay", 1
            )
        );
    }
}
