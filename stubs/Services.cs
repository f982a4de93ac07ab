// Stand-ins for the outside services the game asks: Unity Ads (plays a pretend ad for a few seconds
// of game time, no real ads), Unity Analytics (records and logs each event), and WWW (fetches its
// URL for real: http through HttpClient, file:// from disk). The two game servers (ad settings,
// version check) are the plain reply files in stubs/servers/, which the scene points the
// scripts' serverAddress settings at. Written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        readonly Task<string> fetch;

        public WWW(string url)
        {
            if (url.StartsWith("file://"))
                fetch = Task.FromResult(File.ReadAllText(new Uri(url).LocalPath));
            else
                fetch = client.GetStringAsync(url);
        }
        public bool isDone { get { return fetch.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string text { get { return isDone && fetch.Status == TaskStatus.RanToCompletion ? fetch.Result : ""; } }
        public string error { get { return isDone && fetch.IsFaulted ? fetch.Exception.InnerException.Message : null; } }
        public void Dispose() { }
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        /// <summary>How long a pretend ad plays, in seconds of game time.</summary>
        public static float adLength = 3f;
        public static bool isInitialized { get; private set; }
        public static bool isShowing { get; private set; }
        public static int adsShown { get; private set; }
        static AdPlayer player;

        internal static void Reset() { isInitialized = isShowing = false; adsShown = 0; player = null; }

        public static void Initialize(string gameId, bool testMode)
        {
            isInitialized = true;
            Debug.Log("Ads initialized for " + gameId + (testMode ? " (test mode)" : ""));
        }
        public static bool IsReady() { return IsReady(null); }
        public static bool IsReady(string placementId) { return isInitialized && !isShowing; }
        public static void Show() { Show(null, null); }
        public static void Show(string placementId, ShowOptions options)
        {
            if (!IsReady(placementId))
            {
                options?.resultCallback?.Invoke(ShowResult.Failed);
                return;
            }
            if (!player) player = new GameObject("Pretend ad").AddComponent<AdPlayer>();
            isShowing = true;
            adsShown++;
            Debug.Log("Showing an ad");
            player.StartCoroutine(Play(options));
        }
        static IEnumerator Play(ShowOptions options)
        {
            yield return new WaitForSeconds(adLength);
            isShowing = false;
            options?.resultCallback?.Invoke(ShowResult.Finished);
        }
    }

    internal class AdPlayer : MonoBehaviour { }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class AnalyticsEvent
    {
        /// <summary>Every event sent, with its data, for the host to read.</summary>
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> events = new List<KeyValuePair<string, IDictionary<string, object>>>();

        public static AnalyticsResult Custom(string customEventName, IDictionary<string, object> eventData = null)
        {
            events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
            var parts = new List<string>();
            if (eventData != null) foreach (var p in eventData) parts.Add(p.Key + "=" + p.Value);
            Debug.Log("Analytics " + customEventName + " {" + string.Join(", ", parts) + "}");
            return AnalyticsResult.Ok;
        }
    }
}
