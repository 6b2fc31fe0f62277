// Stand-in for the AppLovin SDK (an ad service, not rebuilt): one test ad per zone (null is the default
// zone). It prints a line for each call that shows or hides an ad, and reports each event to the object
// named by SetUnityAdListener with SendMessage on the next frame, as the SDK calls back later.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class AppLovin
{
    private static string _sdkKey;
    private static string _listenerName;
    private static bool _initialized;
    private static MonoBehaviour _sender;
    private static readonly HashSet<string> Interstitials = new HashSet<string>();
    private static readonly HashSet<string> Rewarded = new HashSet<string>();

    public static void SetSdkKey(string key) => _sdkKey = key;

    public static void SetUnityAdListener(string gameObjectName) => _listenerName = gameObjectName;

    /// <summary>Without a key the SDK does not start, and loads nothing.</summary>
    public static void InitializeSdk() => _initialized = !string.IsNullOrEmpty(_sdkKey);

    public static void ShowAd(float x, float y) => Console.WriteLine($"AppLovin: banner shown at ({x}, {y})");

    public static void HideAd() => Console.WriteLine("AppLovin: banner hidden");

    public static bool HasPreloadedInterstitial(string zone) => Interstitials.Contains(zone ?? "");

    public static void PreloadInterstitial(string zone) => Load(Interstitials, zone, "LOADEDINTER", "LOADINTERFAILED");

    public static void LoadRewardedInterstitial(string zone) => Load(Rewarded, zone, "LOADEDREWARDED", "LOADREWARDEDFAILED");

    public static void ShowInterstitial() => ShowInterstitialForZoneId(null);

    public static void ShowInterstitialForZoneId(string zone) => Show(Interstitials, zone, "interstitial", "DISPLAYEDINTER", "HIDDENINTER");

    public static void ShowRewardedInterstitial() => ShowRewardedInterstitialForZoneId(null);

    public static void ShowRewardedInterstitialForZoneId(string zone) => Show(Rewarded, zone, "rewarded ad", "REWARDAPPROVEDINFO", "HIDDENREWARDED");

    private static void Load(HashSet<string> loaded, string zone, string loadedEvent, string failedEvent)
    {
        if (!_initialized)
        {
            return;
        }
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Report(failedEvent);
            return;
        }
        loaded.Add(zone ?? "");
        Report(loadedEvent);
    }

    private static void Show(HashSet<string> loaded, string zone, string kind, params string[] events)
    {
        bool shown = loaded.Remove(zone ?? "");
        Console.WriteLine($"AppLovin: {kind} of zone {zone ?? "(default)"} " + (shown ? "shown" : "not loaded"));
        if (shown)
        {
            Array.ForEach(events, Report);
        }
    }

    private static void Report(string ev)
    {
        if (_sender == null)
        {
            _sender = new GameObject("[AppLovin]").AddComponent<MonoBehaviour>();
        }
        _sender.StartCoroutine(SendNextFrame(ev));
    }

    private static IEnumerator SendNextFrame(string ev)
    {
        yield return null;
        GameObject.Find(_listenerName)?.SendMessage("onAppLovinEventReceived", ev);
    }
}
