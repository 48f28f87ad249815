/*
 * Runs AdController inside the simulated Unity engine and checks it by what it and the ad stubs
 * print to standard output and by the rewards it raises. The constructor resets the engine, the
 * PlayerPrefs file and every network before redirecting Console into a StringWriter, and Dispose
 * undoes the redirection and the static event subscription. Output, Lines, Count and Shown search
 * the captured text. Launch adds the component and runs one zero-length frame. Tests then move
 * game time forward with Engine.Frame; because the networks keep static state, each test relies on
 * the constructor's resets rather than on earlier tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ChartboostSDK;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// AdController hosted by the Unity stand-in, as a game's first scene hosts it. What the script and
// the ad stand-ins print is read back from standard output.
public class AdControllerTests : IDisposable
{
    /// <summary>
    /// Kept so Dispose can restore the real writer; otherwise later output would keep going into
    /// this test's StringWriter.
    /// </summary>
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter output = new StringWriter();
    /// <summary>
    /// One entry per onRewardedVideoAd raised during the test, as "status: message", for example
    /// "Completed: Unity Test".
    /// </summary>
    private readonly List<string> rewards = new List<string>();

    public AdControllerTests()
    {
        // Runs before Console.SetOut, so OnDisable and OnDestroy output from controllers left by
        // an earlier test stays out of this test's capture. It also deletes PlayerPrefs.txt, so
        // launch counts start from zero.
        Engine.Reset();
        Chartboost.Reset();
        AppLovin.Reset();
        // AdMob's flag sits on Ad, which has no Reset, so it is set by hand.
        Ad.AdsAvailable = true;
        Console.SetOut(output);
        // The event is static, so Dispose must remove this handler or earlier test instances would
        // keep collecting rewards.
        AdController.onRewardedVideoAd += OnRewardedVideoAd;
    }

    public void Dispose()
    {
        AdController.onRewardedVideoAd -= OnRewardedVideoAd;
        Console.SetOut(console);
    }

    private void OnRewardedVideoAd(AdStatus status, string message)
    {
        rewards.Add(status + ": " + message);
    }

    /// <summary>
    /// AddComponent sends Awake and OnEnable at once. The zero-length frame sends Start, and
    /// because now does not advance, no Invoke with a positive delay is due yet.
    /// </summary>
    private static AdController Launch(RuntimePlatform platform = RuntimePlatform.Android)
    {
        Application.platform = platform;
        AdController controller = new GameObject("AdController").AddComponent<AdController>();
        Engine.Frame(0f);
        return controller;
    }

    private string Output => output.ToString();

    /// <summary>
    /// Trims the '\r' that a Windows line ending leaves before '\n'. With start "" every line
    /// matches.
    /// </summary>
    private string[] Lines(string start) => Output.Split('\n').Select(line => line.TrimEnd()).Where(line => line.StartsWith(start)).ToArray();

    /// <summary>
    /// Counts only lines that begin with the text, so the phrase must open the logged line.
    /// </summary>
    private int Count(string line) => Lines(line).Length;

    // The network of each ad of that kind shown so far.
    private string[] Shown(string kind) => Lines("").Where(line => line.Contains(kind + " shown")).Select(line => line.Split(' ')[0]).ToArray();

    [Fact]
    public void StartOnADeviceSetsUpTheSdksAndCachesAtTwoSeconds()
    {
        AdController controller = Launch();
        Assert.Same(controller, AdController.SharedInstance());
        Assert.Contains("AppLovin initialised with SDK key YOUR_APPLOVIN_SDK_KEY", Output);
        Assert.True(Chartboost.ShouldDisplayLoadingViewForMoreApps);
        // now goes from 0 to 1, and the test expects nothing cached yet. The next frame reaches
        // exactly 2, and dueAt <= now lets a call due at 2 run.
        Engine.Frame(1f);
        Assert.False(Chartboost.hasInterstitial(CBLocation.Default));
        Engine.Frame(1f);
        Assert.Contains("AppLovin interstitial ad was successfully loaded", Output);
        Assert.Contains("CB didCacheMoreApps at location: Default", Output);
        Assert.Contains("Admob Interstitial HandleAdLoaded event received.", Output);
    }

    [Fact]
    public void LoadingTheSceneAgainKeepsOnlyTheFirstController()
    {
        AdController controller = Launch();
        // A second object with the same name is created. The test expects SharedInstance to stay
        // the first one and a single Chartboost completion to add exactly one reward.
        Launch();
        Assert.Same(controller, AdController.SharedInstance());
        Chartboost.cacheRewardedVideo(CBLocation.Default);
        Chartboost.showRewardedVideo(CBLocation.Default);
        Assert.Single(rewards);
    }

    [Fact]
    public void LaunchAdComesFromTheFourthLaunchOn()
    {
        // PlayerPrefs.txt survives between these launches because Engine.Reset runs only in the
        // constructor.
        for (int launch = 1; launch <= 3; launch++)
        {
            AdController controller = Launch();
            // Five seconds let anything scheduled shortly after Start run before the controller is
            // destroyed.
            Engine.Frame(5f);
            Assert.Equal(launch, PlayerPrefs.GetInt("PREFS_App_Launches", 0));
            GameObject.Destroy(controller.gameObject);
            // A zero frame runs the pending destroy, so the next Launch starts with no old
            // controller in the scene.
            Engine.Frame(0f);
        }
        Assert.Empty(Shown("interstitial"));
        Launch();
        Engine.Frame(3f);
        Assert.Empty(Shown("interstitial"));
        Engine.Frame(1f);
        Assert.Single(Shown("interstitial"));
        // The count is expected to reach 3 and stay there on the fourth launch.
        Assert.Equal(3, PlayerPrefs.GetInt("PREFS_App_Launches", 0));
    }

    [Fact]
    public void EditorSetsUpNoSdkCachesNothingAndGrantsTheRewardAtOnce()
    {
        // The editor case expects no SDK output, an immediate "Unity Test" reward and no launch
        // count written.
        AdController controller = Launch(RuntimePlatform.OSXEditor);
        Engine.Frame(5f);
        controller.CacheInterstitials();
        controller.CacheRewardedVideos();
        Assert.True(controller.ShowBestRewardedVideo());
        Assert.Equal(new[] { "Completed: Unity Test" }, rewards);
        Assert.DoesNotContain("AppLovin", Output);
        Assert.DoesNotContain("CB ", Output);
        Assert.Equal(0, PlayerPrefs.GetInt("PREFS_App_Launches", 0));
    }

    [Fact]
    public void BannerFollowsTheEnabledState()
    {
        AdController controller = Launch();
        // The enabled setter sends OnDisable at once, before any frame.
        controller.enabled = false;
        // A load that finishes while the banner is hidden leaves it hidden.
        controller.HandleBannerAdLoaded(null, EventArgs.Empty);
        Assert.StartsWith("AdMob banner hidden", Lines("AdMob banner").Last());
        controller.enabled = true;
        string shown = "AdMob banner shown: YOUR_ADMOB_ANDROID_BANNER_ID, SmartBanner at Bottom";
        // The expected lines are shown at launch, hidden on disable and shown on enable.
        // BannerView prints only when visibility changes, so the direct load call adds no line.
        Assert.Equal(new[] { shown, shown.Replace("shown", "hidden"), shown }, Lines("AdMob banner"));
        // One load for the one BannerView, one from the call above.
        Assert.Equal(2, Count("Admob Banner HandleAdLoaded event received."));
    }

    [Theory]
    [InlineData(RuntimePlatform.Android, "YOUR_ADMOB_ANDROID_BANNER_ID", "YOUR_ADMOB_ANDROID_INTERSTITIAL_ID")]
    [InlineData(RuntimePlatform.IPhonePlayer, "YOUR_ADMOB_IOS_BANNER_ID", "YOUR_ADMOB_IOS_INTERSTITIAL_ID")]
    [InlineData(RuntimePlatform.OSXEditor, "unexpected_platform", "unexpected_platform")]
    public void AdMobAdUnitIdsFollowThePlatform(RuntimePlatform platform, string bannerId, string interstitialId)
    {
        AdController controller = Launch(platform);
        // The first call expects a load because nothing is ready, and the second shows what that
        // load made ready.
        controller.ShowAdmobFullscreenAd();
        controller.ShowAdmobFullscreenAd();
        Assert.Contains("AdMob banner shown: " + bannerId + ",", Output);
        // The trailing "\n" makes the match end at the id, so a longer id with the same start
        // would not pass.
        Assert.Contains("AdMob interstitial shown: " + interstitialId + "\n", Output);
    }

    [Fact]
    public void AdMobFailedLoadsAreLogged()
    {
        // Set before Launch, so the banner load made during launch fails too.
        Ad.AdsAvailable = false;
        AdController controller = Launch();
        Assert.False(controller.ShowAdmobFullscreenAd());
        Assert.Contains("Admob Banner Failed to load: No fill", Output);
        Assert.Contains("Admob Interstitial Failed to load: No fill", Output);
    }

    [Fact]
    public void ChartboostEventsAreHeardOnlyWhileEnabled()
    {
        AdController controller = Launch();
        // Two seconds let the timed caching run, so the More Apps page and a Chartboost
        // interstitial are cached.
        Engine.Frame(2f);
        Assert.True(controller.ShowChartboostMoreApps());
        Assert.Contains("CB didCloseMoreApps at location: Default", Output);
        Assert.Equal(new[] { "AdMob" }, Shown("interstitial"));
        controller.CacheRewardedVideos();
        Assert.Contains("CB didCacheRewardedVideo: Default", Output);
        controller.ShowChartboostRewardedVideoAd();
        Assert.Equal(new[] { "Completed: CB Rewarded Video Ad was successfully Completed." }, rewards);
        // After OnDisable the test expects the controller to stop hearing Chartboost events. The
        // stub still prints its shown line, but no didDisplayInterstitial log follows.
        controller.enabled = false;
        Chartboost.showInterstitial(CBLocation.Default);
        Assert.Equal(new[] { "AdMob", "Chartboost" }, Shown("interstitial"));
        Assert.DoesNotContain("CB didDisplayInterstitial", Output);
    }

    [Fact]
    public void AppLovinEventsArriveByName()
    {
        AdController controller = Launch();
        foreach (string ev in new[] { "LOADINTERFAILED", "HIDDENINTER", "REWARDAPPROVEDINFO", "LOADREWARDEDFAILED", "HIDDENREWARDED" })
        {
            // SendMessage passes a string, so Send finds the controller's method taking one
            // string, as AppLovin.Report would.
            controller.gameObject.SendMessage("onAppLovinEventReceived", ev);
        }
        Assert.Contains("AppLovin interstitial ad failed to load.", Output);
        Assert.True(AppLovin.HasPreloadedInterstitial());
        Assert.Contains("AppLovin interstitial ad was successfully loaded", Output);
        Assert.Equal(new[] { "Completed: AppLovin Rewarded Video Ad was successfully Completed." }, rewards);
        Assert.Contains("AppLovin didFailToLoadRewardedVideo", Output);
        Assert.True(AppLovin.IsIncentInterstitialReady());
    }

    [Fact]
    public void CachingLoadsOnlyWhatIsNotReady()
    {
        AdController controller = Launch();
        // Each load message counted once below means the second round loaded nothing that was
        // already ready.
        for (int call = 0; call < 2; call++)
        {
            controller.CacheInterstitials();
            controller.CacheRewardedVideos();
        }
        Assert.True(Chartboost.hasInterstitial(CBLocation.Default) && Chartboost.hasMoreApps(CBLocation.Default));
        Assert.True(Chartboost.hasRewardedVideo(CBLocation.Default) && AppLovin.HasPreloadedInterstitial() && AppLovin.IsIncentInterstitialReady());
        string[] loads =
        {
            "CB didCacheInterstitial", "CB didCacheMoreApps", "CB didCacheRewardedVideo", "AppLovin interstitial ad was successfully loaded",
            "AppLovin didCacheRewardedVideo", "Admob Interstitial HandleAdLoaded"
        };
        Assert.All(loads, load => Assert.Equal(1, Count(load)));
        controller.ShowAdmobFullscreenAd();
        // The AdMob show above used up the interstitial, so this call is expected to load it
        // again, giving a second load message.
        controller.CacheInterstitials();
        Assert.Equal(2, Count("Admob Interstitial HandleAdLoaded"));
    }

    [Fact]
    public void TimerShowsAnAdAfterMoreThanAHundredSeconds()
    {
        AdController controller = Launch();
        // now reaches 101 and then 102. The test expects no ad at 101 and one ad at 102.
        Engine.Frame(100f);
        Engine.Frame(1f);
        Assert.Empty(Shown("interstitial"));
        Engine.Frame(1f);
        Assert.Single(Shown("interstitial"));
        Assert.Contains("Timer has shown ads", Output);
        Engine.Frame(100f);
        Engine.Frame(1f);
        Assert.Single(Shown("interstitial"));
        // With ads turned off, further time is expected to show nothing more.
        controller.isAdsEnabled = false;
        Engine.Frame(1f);
        Assert.Single(Shown("interstitial"));
    }

    [Fact]
    public void BestFullscreenAdFallsBackAndLeavesChartboostLast()
    {
        AdController controller = Launch();
        void ShowWithChartboostReady()
        {
            Chartboost.cacheInterstitial(CBLocation.Default);
            controller.ShowBestFullscreenAd();
        }
        // AppLovin or AdMob goes first at random, so enough rounds take both orders.
        AppLovin.AdsAvailable = false;
        // In each show only one network besides Chartboost is ready. Availability is switched off
        // before each show, so loads the controller starts fail. Whichever order is tried,
        // Chartboost must show only when nothing else is ready.
        for (int round = 0; round < 20; round++)
        {
            Ad.AdsAvailable = false;
            ShowWithChartboostReady();
            Ad.AdsAvailable = true;
            controller.ShowAdmobFullscreenAd();
            ShowWithChartboostReady();
            Ad.AdsAvailable = false;
            AppLovin.AdsAvailable = true;
            AppLovin.PreloadInterstitial();
            AppLovin.AdsAvailable = false;
            ShowWithChartboostReady();
        }
        Assert.Equal(Enumerable.Repeat(new[] { "Chartboost", "AdMob", "AppLovin" }, 20).SelectMany(round => round), Shown("interstitial"));
    }

    [Fact]
    public void BestRewardedVideoTriesChartboostThenAppLovin()
    {
        AdController controller = Launch();
        // The first call finds nothing ready and returns false, but it is expected to start loads
        // on both networks.
        Assert.False(controller.ShowBestRewardedVideo());
        Assert.True(Chartboost.hasRewardedVideo(CBLocation.Default) && AppLovin.IsIncentInterstitialReady());
        Assert.True(controller.ShowBestRewardedVideo());
        Assert.True(controller.ShowBestRewardedVideo());
        Assert.Equal(new[] { "Chartboost", "AppLovin" }, Shown("rewarded video"));
        Assert.Equal(2, rewards.Count);
    }

    [Fact]
    public void RewardedVideoAvailabilityStartsNoLoad()
    {
        AdController controller = Launch();
        // It should only report readiness. With nothing loaded it returns false and must not start
        // a load.
        Assert.False(controller.isRewardedVideoAdAvailable());
        Assert.False(Chartboost.hasRewardedVideo(CBLocation.Default) || AppLovin.IsIncentInterstitialReady());
        Chartboost.cacheRewardedVideo(CBLocation.Default);
        Assert.True(controller.isRewardedVideoAdAvailable());
        controller.ShowChartboostRewardedVideoAd();
        AppLovin.LoadRewardedInterstitial();
        // Chartboost's video was used up by the show, so AppLovin alone must make this true.
        Assert.True(controller.isRewardedVideoAdAvailable());
    }

    [Fact]
    public void SingleNetworkShowsLoadWhenNotReadyAndShowWhenReady()
    {
        AdController controller = Launch();
        // AdMob appears twice to check that a shown interstitial is not ready again, so the
        // false-then-true cycle repeats.
        Func<bool>[] shows =
        {
            controller.ShowAdmobFullscreenAd, controller.ShowAdmobFullscreenAd, controller.ShowChartboostFullscreenAd,
            controller.ShowAppLovinFullScreenAd, controller.ShowChartboostRewardedVideoAd, controller.ShowAppLovinRewardedVideoAd,
            controller.ShowChartboostMoreApps
        };
        foreach (Func<bool> show in shows)
        {
            // Every stub load finishes at once, so the load started by the false call makes the
            // next call show.
            Assert.False(show());
            Assert.True(show());
        }
    }

    [Fact]
    public void MoreAppsCloseAdStopsAtTheFirstNetworkThatShows()
    {
        AdController controller = Launch();
        Engine.Frame(2f);
        // With ads off, this call is expected to show nothing.
        controller.isAdsEnabled = false;
        controller.ShowMoreAppsCloseAd();
        controller.isAdsEnabled = true;
        controller.ShowMoreAppsCloseAd();
        Ad.AdsAvailable = false;
        controller.ShowMoreAppsCloseAd();
        Chartboost.AdsAvailable = false;
        AppLovin.AdsAvailable = false;
        // With every network's flag off, none that has shown can reload. This call shows
        // AppLovin's interstitial from the two-second preload, and the next call finds nothing to
        // show.
        controller.ShowMoreAppsCloseAd();
        controller.ShowMoreAppsCloseAd();
        Assert.Equal(new[] { "AdMob", "Chartboost", "AppLovin" }, Shown("interstitial"));
    }

    [Fact]
    public void LogGoesToLogTextAndToDebugLogWhenEnabled()
    {
        AdController controller = Launch();
        controller.logText = new Text();
        controller.InternalLoggingEnabled = false;
        controller.gameObject.SendMessage("onAppLovinEventReceived", "DISPLAYEDINTER");
        // With logging off, the message goes only to logText, with a newline after it.
        Assert.Equal("AppLovin Shown\n", controller.logText.text);
        Assert.DoesNotContain("AppLovin Shown", Output);
        controller.InternalLoggingEnabled = true;
        // A null logText must not stop the message from reaching Debug.Log.
        controller.logText = null;
        controller.gameObject.SendMessage("onAppLovinEventReceived", "DISPLAYEDINTER");
        Assert.Contains("AppLovin Shown", Output);
    }

    [Fact]
    public void DestroyReleasesTheAdMobInterstitialAndBanner()
    {
        AdController controller = Launch();
        controller.ShowAdmobFullscreenAd();
        GameObject.Destroy(controller.gameObject);
        // The zero frame runs DestroyPending, which sends OnDisable and OnDestroy to the
        // controller.
        Engine.Frame(0f);
        Assert.Contains("AdMob interstitial destroyed: YOUR_ADMOB_ANDROID_INTERSTITIAL_ID", Output);
        Assert.Contains("AdMob banner destroyed: YOUR_ADMOB_ANDROID_BANNER_ID", Output);
    }
}
