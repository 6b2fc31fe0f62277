/*
 * Tests that drive the AppLovin ad channel only through ADUtil's static calls and read the results
 * back from three places: ad events collected as "code event" strings, availability flags of the
 * rewarded video, and the lines the SDK prints to the console. ADUtil, Console output and
 * Application.internetReachability are process-wide, so parallel runs are turned off and the
 * constructor rewires all of them for each test. Time.RunFrame advances one frame, and the tests
 * place it to pin which events arrive at once and which arrive a frame later. Dispose runs one
 * last frame before destroying rootObj.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ad;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The AppLovin channel through ADUtil, with the SDK stand-in answering on the next frame.</summary>
public class AdTests : IDisposable
{
    /// <summary>
    /// Each entry joins the unit code and the event with a space, e.g. "inter loaded" or "video
    /// error:netstate:NotReachable:LOADREWARDEDFAILED".
    /// </summary>
    private readonly List<string> _events = new List<string>();
    private readonly List<bool> _videoStates = new List<bool>();
    /// <summary>
    /// Console.SetOut sends the SDK's printed lines here, so the tests can assert on the zone and
    /// the banner offsets that were used.
    /// </summary>
    private readonly StringWriter _sdkOutput = new StringWriter();

    public AdTests()
    {
        // xUnit makes a new instance per test, so pointing the static callbacks at this instance's
        // lists keeps a finished test's events out of the next one.
        ADUtil.calleeAdEvent = (code, ev) => _events.Add(code + " " + ev);
        ADUtil.calleeVideoStateChange = available => _videoStates.Add(available);
        Console.SetOut(_sdkOutput);
        // This is reset on every run because the offline test sets NotReachable, and that static
        // value would otherwise carry over.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public void Dispose()
    {
        // Late SDK events go to this test's root before it goes.
        Time.RunFrame();
        UnityEngine.Object.Destroy(ADUtil.rootObj);
    }

    /// <summary>
    /// Every unit built here uses the APPLOVIN channel, and its key is the zone that the SDK prints
    /// when the ad is shown.
    /// </summary>
    private static AdUnitRawData Unit(string code, AD_TYPE adType, string key)
    {
        return new AdUnitRawData { code = code, adType = adType, adChannel = AD_CHANNEL.APPLOVIN, key = key };
    }

    private static void Init(string applovinApp, params AdUnitRawData[] units)
    {
        ADUtil.Init(new AdCfg { applovinApp = applovinApp, units = units.ToList() });
    }

    [Fact]
    public void InitMobPutsTheListenerOnRootObjAndStartsTheSdk()
    {
        Init("sdk-key", Unit("setup", AD_TYPE.INTERSTITIAL, "setup-zone"));
        Assert.NotNull(ADUtil.rootObj.GetComponent<ApplovinListenter>());
        Time.RunFrame();
        // No Load was called: Init alone preloads the interstitial, and its "loaded" arrives only
        // after a frame.
        Assert.Equal(new[] { "setup loaded" }, _events);
    }

    [Theory]
    [InlineData("", true)]
    [InlineData("0", true)]
    [InlineData("sdk-key", false)]
    public void InitMobSetsNothingUpWithoutKeyOrUnit(string applovinApp, bool withUnit)
    {
        // Three cases set nothing up: an empty or "0" app key with a unit, and a real key with no
        // units at all.
        Init(applovinApp, withUnit ? new[] { Unit("unset", AD_TYPE.INTERSTITIAL, "unset-zone") } : new AdUnitRawData[0]);
        Time.RunFrame();
        Assert.Null(ADUtil.rootObj.GetComponent<ApplovinListenter>());
        Assert.Empty(_events);
    }

    [Fact]
    public void GenUnitMakesBannerInterstitialAndVideoUnitsButNoNativeOnes()
    {
        Init("sdk-key", Unit("b", AD_TYPE.BANNER, ""), Unit("i", AD_TYPE.INTERSTITIAL, "types-zone"), Unit("v", AD_TYPE.VIDEO, "types-zone"),
            Unit("n", AD_TYPE.NATIVE, ""), Unit("ni", AD_TYPE.NATIVE_INTERSTITIAL, ""));
        foreach (string code in new[] { "b", "i", "v", "n", "ni" })
        {
            ADUtil.Load(code);
        }
        Time.RunFrame();
        // Distinct keeps the order of first appearance; the two native units never report
        // anything.
        Assert.Equal(new[] { "b", "i", "v" }, _events.Select(e => e.Split(' ')[0]).Distinct());
    }

    [Fact]
    public void BannerReportsLoadedAndImpressionShowsAtItsOffsetsAndHidesOnDispose()
    {
        Init("sdk-key", Unit("banner", AD_TYPE.BANNER, ""));
        ADUtil.Load("banner");
        ADUtil.Dispose("banner");
        Assert.Equal(new[] { "banner loaded", "banner impression" }, _events);
        // With no frame run, the banner reports loaded and impression at once, and Dispose hides
        // it.
        Assert.Equal("AppLovin: banner shown at (-10000, -50000)\nAppLovin: banner hidden\n", _sdkOutput.ToString());
    }

    [Fact]
    public void InterstitialIsPreloadedShowsInItsZoneAndLoadsAgainAfterClose()
    {
        Init("sdk-key", Unit("inter", AD_TYPE.INTERSTITIAL, "inter-zone"));
        Time.RunFrame();
        ADUtil.Load("inter");
        ADUtil.Show("inter");
        Time.RunFrame();
        // The first "loaded" comes from the preload at Init; the Load and Show that follow are
        // answered together on the next frame.
        Assert.Equal(new[] { "inter loaded", "inter loaded", "inter impression", "inter close" }, _events);
        Assert.Contains("interstitial of zone inter-zone shown", _sdkOutput.ToString());

        ADUtil.Load("inter");
        // After the close, the reload waits a frame: the count stays at four until the fifth
        // event, another "loaded", arrives.
        Assert.Equal(4, _events.Count);
        Time.RunFrame();
        Assert.Equal("inter loaded", _events[4]);
    }

    [Fact]
    public void RewardedVideoReportsItsAvailabilityRewardAndClose()
    {
        Init("sdk-key", Unit("video", AD_TYPE.VIDEO, "video-zone"));
        ADUtil.Load("video");
        Time.RunFrame();
        ADUtil.Show("video");
        Time.RunFrame();
        Assert.Equal(new[] { "video loaded", "video impression", "video reward", "video close" }, _events);
        // The availability callback is pinned in order and count: false, true once the video has
        // loaded, then false twice around the show and close.
        Assert.Equal(new[] { false, true, false, false }, _videoStates);
    }

    [Fact]
    public void LoadsWithoutNetworkReportErrorsWithTheNetState()
    {
        // This is set before Init, so the interstitial's preload fails as well, even though only
        // the video is loaded explicitly.
        Application.internetReachability = NetworkReachability.NotReachable;
        Init("sdk-key", Unit("inter", AD_TYPE.INTERSTITIAL, "offline-zone"), Unit("video", AD_TYPE.VIDEO, "offline-zone"));
        ADUtil.Load("video");
        Time.RunFrame();
        // Each error is "netstate:", the reachability name, then the SDK failure marker.
        Assert.Equal(new[] { "inter error:netstate:NotReachable:LOADINTERFAILED", "video error:netstate:NotReachable:LOADREWARDEDFAILED" }, _events);
        Assert.Equal(new[] { false, false }, _videoStates);
    }

    [Theory]
    [InlineData("0", "zone 0")]
    [InlineData("nullzone", "zone (default)")]
    [InlineData("", "zone (default)")]
    public void ShortAndNullKeysPickTheirZone(string key, string zone)
    {
        Init("sdk-key", Unit("zoned-inter", AD_TYPE.INTERSTITIAL, key), Unit("zoned-video", AD_TYPE.VIDEO, key));
        ADUtil.Load("zoned-video");
        Time.RunFrame();
        ADUtil.Show("zoned-inter");
        ADUtil.Show("zoned-video");
        Assert.Contains("interstitial of " + zone + " shown", _sdkOutput.ToString());
        Assert.Contains("rewarded ad of " + zone + " shown", _sdkOutput.ToString());
    }

    [Fact]
    public void EveryEventReachesEveryUnitAndEachActsOnItsOwnMarkers()
    {
        Init("sdk-key", Unit("inter", AD_TYPE.INTERSTITIAL, "listener-zone"), Unit("video", AD_TYPE.VIDEO, "listener-zone"));
        Time.RunFrame();
        // The preload events from Init are dropped so that only the responses to the raw markers
        // are counted.
        _events.Clear();
        // SendMessage hands a raw SDK marker to the listener on rootObj, which passes it to every
        // unit; HIDDENINTER closes only the interstitial and REWARDAPPROVEDINFO rewards only the
        // video.
        ADUtil.rootObj.SendMessage("onAppLovinEventReceived", "HIDDENINTER");
        ADUtil.rootObj.SendMessage("onAppLovinEventReceived", "REWARDAPPROVEDINFO");
        ADUtil.Dispose("inter");
        ADUtil.rootObj.SendMessage("onAppLovinEventReceived", "HIDDENINTER");
        // Once the interstitial has been disposed, the second HIDDENINTER produces no close.
        Assert.Equal(new[] { "inter close", "video reward" }, _events);
    }
}
