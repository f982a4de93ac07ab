/*
 * Checks ads, the version modal and shopping links, using reply files written to the temp folder.
 * Reply stores the text, keeps the path for deletion and hands back a file URL, which each test
 * sets on the scene through the configure callback that StartGame passes to Scene.Build. The
 * platform and Application.version are set before starting, since the scene reads them while it
 * starts. Several tests call StartGame more than once, each time building a new scene.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;
using Xunit;

public class ServicesTests : GameTest, System.IDisposable
{
    /// <summary>
    /// Paths of every reply file written by this test, deleted when the test is disposed.
    /// </summary>
    readonly System.Collections.Generic.List<string> replies = new System.Collections.Generic.List<string>();

    /// <summary>A reply file of the server stand-in, in the temp folder, as a file:// address.</summary>
    string Reply(string text)
    {
        string path = Path.Combine(Path.GetTempPath(), "citybike-reply-" + System.Guid.NewGuid() + ".txt");
        File.WriteAllText(path, text);
        replies.Add(path);
        return Scene.FileUrl(path);
    }

    /// <summary>
    /// Because the class lists IDisposable again, this explicit implementation is the one called
    /// through the interface, so it must call the base Dispose itself to release input and delete
    /// the prefs file.
    /// </summary>
    void System.IDisposable.Dispose()
    {
        Dispose();
        foreach (string path in replies) File.Delete(path);
    }

    /// <summary>
    /// After 2.1 s of riding, a 0.1 s hold of Space is treated by these tests as the crash that can
    /// lead to an ad.
    /// </summary>
    void Crash()
    {
        Engine.Run(2.1f);
        Hold(KeyCode.Space, 0.1f);
    }

    [Fact]
    public void AnAdPlaysAfterACrashOnAPhoneWithTheMusicMuted()
    {
        // On Android a reply of "x~1" turns ads on and initializes the advertisement system while
        // the game starts.
        Application.platform = RuntimePlatform.Android;
        string url = Reply("x~1");
        StartRiding(configure: s => s.ads.serverAddress = url);
        Assert.True(scene.ads.adsAreActive);
        Assert.True(Advertisement.isInitialized);
        AudioSource music = scene.music.GetComponent<AudioSource>();

        Crash();
        // 3.6 s after the crash an ad is showing and the music's AudioSource is disabled.
        Engine.Run(3.6f);
        Assert.True(Advertisement.isShowing);
        Assert.True(scene.ads.adPlaying);
        Assert.False(music.enabled);

        // Once the ad's full length has run, the music is back, lastSawAd lies within half a
        // second of now, and exactly one ad was shown.
        Engine.Run(Advertisement.adLength);
        Assert.False(Advertisement.isShowing);
        Assert.False(scene.ads.adPlaying);
        Assert.True(music.enabled);
        Assert.InRange(Time.time - player.lastSawAd, 0f, 0.5f);
        Assert.Equal(1, Advertisement.adsShown);
    }

    [Fact]
    public void AdsStayOffForAZeroOrBrokenReplyAndOnTheDesktop()
    {
        // A reply of "x~0" leaves ads off and uninitialized.
        string off = Reply("x~0");
        StartGame(configure: s => s.ads.serverAddress = off);
        Assert.False(scene.ads.adsAreActive);
        Assert.False(Advertisement.isInitialized);

        string broken = Reply("no settings");
        StartGame(configure: s => s.ads.serverAddress = broken);
        Assert.False(scene.ads.adsAreActive);
        // Text without the expected part also leaves ads off; the IndexOutOfRangeException it
        // raises is collected in Engine.exceptions instead of stopping the start.
        Assert.Contains(Engine.exceptions, e => e is System.IndexOutOfRangeException);

        // On the desktop the reply turns ads on, but a crash shows none; SimpleAds shows just one.
        string on = Reply("x~1");
        // SimpleAds is created in configure so it exists when the scene starts; its one ad is
        // already counted after starting, and the count stays at 1 after the crash.
        StartRiding(configure: s => { s.ads.serverAddress = on; new GameObject("SimpleAds").AddComponent<SimpleAds>(); });
        Assert.True(scene.ads.adsAreActive);
        Assert.Equal(1, Advertisement.adsShown);
        Crash();
        Engine.Run(4f + Advertisement.adLength);
        Assert.Equal(1, Advertisement.adsShown);
        Assert.False(scene.ads.adPlaying);
    }

    [Fact]
    public void ANewerServerVersionSlidesTheModalInAndItsButtonsWork()
    {
        // With version 1.0, a reply of 0.9 keeps the modal hidden, while 1.0.1 and 1.3 show it.
        Application.version = "1.0";
        string older = Reply("x~0.9");
        StartGame(configure: s => s.versionModal.serverAddress = older);
        Assert.False(scene.modal.activeSelf);

        string patch = Reply("x~1.0.1");
        StartGame(configure: s => s.versionModal.serverAddress = patch);
        Assert.True(scene.modal.activeSelf);

        string newer = Reply("x~1.3");
        StartGame(configure: s => s.versionModal.serverAddress = newer, seconds: 0.1f);
        Assert.True(scene.modal.activeSelf);
        // Starting with only 0.1 s allows timing the slide: z is unchanged 0.85 s later, partway
        // after 1.35 s and 0.2 lower after 1.95 s.
        float from = scene.modal.transform.position.z;
        Engine.Run(0.85f);
        Assert.Equal(from, scene.modal.transform.position.z, 3);
        Engine.Run(0.5f);
        Assert.InRange(scene.modal.transform.position.z, from - 0.19f, from - 0.01f);
        Engine.Run(0.6f);
        Assert.Equal(from - 0.2f, scene.modal.transform.position.z, 3);
        // It ends in place, in front of the camera that shows it.
        Transform overlay = scene.versionModal.transform.parent;
        // The modal's parent carries a Camera, and the modal must end exactly at local (0, 0, 1)
        // in that camera's space.
        Assert.NotNull(overlay.GetComponent<Camera>());
        Assert.Equal(new Vector3(0, 0, 1), overlay.InverseTransformPoint(scene.modal.transform.position));

        // Application.openedURLs records links in order, so the iOS link must come before the
        // Android one.
        Engine.Click(scene.modalButtons[ModalButton.modalButtonValues.goIos].gameObject);
        Engine.Click(scene.modalButtons[ModalButton.modalButtonValues.goAndroid].gameObject);
        Assert.Equal(new[] { scene.versionModal.appStoreLink, scene.versionModal.playStoreLink }, Application.openedURLs);
        // Without its collider a button takes no click.
        GameObject close = scene.modalButtons[ModalButton.modalButtonValues.close].gameObject;
        // With the collider off the click is ignored and the modal stays open; with it back on,
        // close hides the modal.
        close.GetComponent<Collider>().enabled = false;
        Engine.Click(close);
        Assert.True(scene.modal.activeSelf);
        close.GetComponent<Collider>().enabled = true;
        Engine.Click(close);
        Assert.False(scene.modal.activeSelf);
    }

    [Fact]
    public void ClickingALinkOpensItAndRecordsTheClick()
    {
        StartRiding();
        // The store link is switched on here so it can take a click.
        player.suggestWebStore.SetActive(true);
        ShoppingLink store = player.suggestWebStore.GetComponent<ShoppingLink>();
        ShoppingLink band = scene.bandLink.GetComponent<ShoppingLink>();
        // The recorded clickedLinkTime must equal the level time read just before the click.
        float clickTime = Time.timeSinceLevelLoad;
        Engine.Click(store.gameObject);
        Engine.Click(band.gameObject);
        Assert.Equal(new[] { store.webURL, band.webURL }, Application.openedURLs);
        // Only events whose key starts with "clicked" are kept, in the order they were sent.
        var events = AnalyticsEvent.events.FindAll(e => e.Key.StartsWith("clicked"));
        Assert.Equal(new[] { "clickedStoreLink", "clickedBandLink" }, events.ConvertAll(e => e.Key));
        Assert.Equal(clickTime, (float)events[0].Value["clickedLinkTime"]);
        // After its click the store link hides itself, while the band link stays visible.
        Assert.False(store.gameObject.activeSelf);
        Assert.True(band.gameObject.activeSelf);
    }
}
