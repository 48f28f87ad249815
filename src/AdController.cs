/*
 * Runs full-screen, rewarded and banner ads across Chartboost, AppLovin and AdMob from one
 * persistent MonoBehaviour. Start sets up AppLovin, schedules caching, and may show an ad once the
 * launch count passes a threshold. After that, Update's timer and the public Show methods pick a
 * network by trying each one in turn. Each Show method returns true only when that network already
 * had an ad ready; otherwise it starts a load and returns false, so the caller moves on to the
 * next network. SDK callbacks are logged, and reward completions are passed on through the static
 * onRewardedVideoAd event.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using ChartboostSDK;
using GoogleMobileAds.Api;

/// <summary>
/// Expects exactly one live instance, enforced in Awake; other scripts reach it through
/// SharedInstance().
/// </summary>
public class AdController : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and never cleared, so SharedInstance() returns null only before that
    /// Awake has run.
    /// </summary>
    private static AdController sharedInstance = null;

    //Cross Promotion SDKs
    private const string Admob_iOS_Banner_ID = "YOUR_ADMOB_IOS_BANNER_ID";
    private const string Admob_iOS_Interestitial_ID = "YOUR_ADMOB_IOS_INTERSTITIAL_ID";
    private const string Admob_Android_Banner_ID = "YOUR_ADMOB_ANDROID_BANNER_ID";
    private const string Admob_Android_Interestitial_ID = "YOUR_ADMOB_ANDROID_INTERSTITIAL_ID";
    private string AppLovin_SDK_KEY = "YOUR_APPLOVIN_SDK_KEY";

    /// <summary>
    /// The same position is used every time RequestBanner creates the banner view.
    /// </summary>
    private const AdPosition bannerPosition = AdPosition.Bottom;

    // PREF KEYS
    private const string App_Launches = "PREFS_App_Launches";

    /// <summary>
    /// Records whether the banner should currently be visible, so a banner that finishes loading
    /// after HideAdmobBanner stays hidden.
    /// </summary>
    private bool canShowBanner = false;
    private InterstitialAd admobInterstitialAd;
    private BannerView admobBannerView;

    /// <summary>
    /// Seconds accumulated by Update toward the showAdAt threshold below; it is reset to zero each
    /// time the timer shows an ad.
    /// </summary>
    private float time = 0f;

    public bool InternalLoggingEnabled = true;
    public bool ExternalLoggingEnabled = true;
    /// <summary>
    /// Checked only by ShowBestFullscreenAd and ShowMoreAppsCloseAd; banners and rewarded videos
    /// ignore it.
    /// </summary>
    public bool isAdsEnabled = true;

    //Ad Rate Limit in seconds
    private float showAdAt = 100f;

    /// <summary>
    /// Optional on-screen log target; when it is unassigned, AddLog writes only to the console.
    /// </summary>
    public Text logText;

    /// <summary>
    /// Raised only with AdStatus.Completed, by the Chartboost completion callback, AppLovin reward
    /// approval, or the editor path of ShowBestRewardedVideo. Because the event is static,
    /// subscribers stay referenced until they remove their handler.
    /// </summary>
    public static event Action<AdStatus, string> onRewardedVideoAd;

    private void Awake()
    {
        // The first instance to run Awake becomes the shared one. DontDestroyOnLoad keeps it
        // through scene loads, so its listeners and native ad objects persist. Copies made when
        // the scene is loaded again are destroyed.
        if (sharedInstance != null)
        {
            Destroy(gameObject);
            return;
        }
        sharedInstance = this;
        DontDestroyOnLoad(gameObject);
    }

    // Use this for initialization
    void Start()
    {
        // In the editor no SDK is initialised.
        if (!isEditor())
        {
            // The SDK key must be set before InitializeSdk is called.
            AppLovin.SetSdkKey(AppLovin_SDK_KEY);
            AppLovin.InitializeSdk();

            // AppLovin is given this GameObject's name, and its event strings arrive at
            // onAppLovinEventReceived.
            AppLovin.SetUnityAdListener(gameObject.name);
            // Invoke looks the method up by its string name, so renaming CacheInterstitials or
            // ShowBestFullscreenAd silently stops these delayed calls. Caching starts at 2 s,
            // before the 4 s ad attempt below.
            Invoke("CacheInterstitials", 2);

            // Launch counter trace: the stored value goes 0→1, 1→2 and 2→3 on the first three
            // launches. From the fourth launch on it reads 3, which is > 2, so an ad is scheduled
            // and the counter stops growing.
            int appLaunches = PlayerPrefs.GetInt(App_Launches, 0);
            if (appLaunches > 2)
            {
                Invoke("ShowBestFullscreenAd", 4f);
            }
            else
            {
                appLaunches++;
                PlayerPrefs.SetInt(App_Launches, appLaunches);
            }
        }

        // Unlike the block above, this runs in the editor too.
        Chartboost.setShouldDisplayLoadingViewForMoreApps(true);
    }

    /// <summary>
    /// Every += here has a matching -= in OnDisable. The Chartboost events are static, so a missing
    /// unsubscribe would keep this object as a listener and duplicate its handlers after a
    /// re-enable.
    /// </summary>
    void OnEnable()
    {
        //Listeners for Chartboost SDK
        Chartboost.didFailToLoadInterstitial += didFailToLoadInterstitial;
        Chartboost.didCacheInterstitial += didCacheInterstitial;
        Chartboost.didDisplayInterstitial += didDisplayInterstitial;
        Chartboost.didFailToLoadMoreApps += didFailToLoadMoreApps;
        Chartboost.didCacheMoreApps += didCacheMoreApps;
        Chartboost.didCloseMoreApps += didCloseMoreApps;
        Chartboost.didFailToLoadRewardedVideo += didFailToLoadRewardedVideo;
        Chartboost.didCacheRewardedVideo += didCacheRewardedVideo;
        Chartboost.didCompleteRewardedVideo += didCompleteRewardedVideo;

        // Sets canShowBanner and creates the banner on the first enable; later enables re-show the
        // existing view.
        ShowAdmobBanner();
    }

    void OnDisable()
    {
        //Listeners for Chartboost SDK
        Chartboost.didFailToLoadInterstitial -= didFailToLoadInterstitial;
        Chartboost.didCacheInterstitial -= didCacheInterstitial;
        Chartboost.didDisplayInterstitial -= didDisplayInterstitial;
        Chartboost.didFailToLoadMoreApps -= didFailToLoadMoreApps;
        Chartboost.didCacheMoreApps -= didCacheMoreApps;
        Chartboost.didCloseMoreApps -= didCloseMoreApps;
        Chartboost.didFailToLoadRewardedVideo -= didFailToLoadRewardedVideo;
        Chartboost.didCacheRewardedVideo -= didCacheRewardedVideo;
        Chartboost.didCompleteRewardedVideo -= didCompleteRewardedVideo;

        // Clears canShowBanner so that a load still in flight hides the banner when it completes.
        HideAdmobBanner();
    }

    /// <summary>
    /// Releases the native AdMob objects, which are not freed when the GameObject is destroyed.
    /// </summary>
    void OnDestroy()
    {
        if (admobInterstitialAd != null)
        {
            admobInterstitialAd.Destroy();
        }

        if (admobBannerView != null)
        {
            admobBannerView.Destroy();
        }
    }

    /// <summary>
    /// Runs even when isAdsEnabled is false; in that case the timer keeps resetting, but
    /// ShowBestFullscreenAd returns without showing anything.
    /// </summary>
    void Update()
    {
        // With showAdAt at 100 and about 60 frames per second, the threshold is passed after
        // roughly 6000 frames. The frame that passes it shows an ad instead of adding deltaTime.
        if (time > showAdAt)
        {
            time = 0.0f;
            ShowBestFullscreenAd();
            AddLog("Timer has shown ads");
        }
        else
        {
            time += Time.deltaTime;
        }
    }

    public static AdController SharedInstance()
    {
        return sharedInstance;
    }

    /// <summary>
    /// True in the macOS, Windows and Linux editors; device and standalone players count as
    /// non-editor.
    /// </summary>
    public static bool isEditor()
    {
        return Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor
            || Application.platform == RuntimePlatform.LinuxEditor;
    }

    #region ================ Chartboost Delegates ================

    void didDisplayInterstitial(CBLocation location)
    {
        AddLog("CB didDisplayInterstitial: " + location);
    }

    void didFailToLoadInterstitial(CBLocation location, CBImpressionError error)
    {
        AddLog("CB didFailToLoadInterstitial: " + error + " at location " + location);
    }

    void didCacheInterstitial(CBLocation location)
    {
        AddLog("CB didCacheInterstitial: " + location);
    }

    void didFailToLoadMoreApps(CBLocation location, CBImpressionError error)
    {
        AddLog("CB didFailToLoadMoreApps: " + error + " at location: " + location);
    }

    void didCloseMoreApps(CBLocation location)
    {
        AddLog("CB didCloseMoreApps at location: " + location);
        // Closing the Chartboost more-apps screen starts ShowMoreAppsCloseAd's own network order.
        ShowMoreAppsCloseAd();
    }

    void didCacheMoreApps(CBLocation location)
    {
        AddLog("CB didCacheMoreApps at location: " + location);
    }

    void didFailToLoadRewardedVideo(CBLocation location, CBImpressionError error)
    {
        AddLog("CB didFailToLoadRewardedVideo: " + error + " at location " + location);
    }

    void didCacheRewardedVideo(CBLocation location)
    {
        AddLog("CB didCacheRewardedVideo: " + location);
    }

    /// <summary>
    /// The reward amount is only logged; subscribers get a status and a message, not the number.
    /// </summary>
    void didCompleteRewardedVideo(CBLocation location, int reward)
    {
        AddLog("CB didCompleteRewardedVideo: reward " + reward + " at location " + location);
        if (onRewardedVideoAd != null)
        {
            onRewardedVideoAd(AdStatus.Completed, "CB Rewarded Video Ad was successfully Completed.");
        }
    }
    #endregion

    #region ================ AppLovin Events ================
    /// <summary>
    /// Handles AppLovin event strings with two independent if/else chains, interstitial events
    /// first and rewarded events second. One string can therefore trigger one branch in each chain.
    /// Matching is by substring except for the interstitial load-failure case, which needs an exact
    /// match.
    /// </summary>
    private void onAppLovinEventReceived(string ev)
    {
        if (ev.Contains("DISPLAYEDINTER"))
        {
            AddLog("AppLovin Shown");
        }
        else if (ev.Contains("HIDDENINTER"))
        {
            // Once an interstitial is dismissed, the next one is preloaded so that
            // ShowAppLovinFullScreenAd can succeed next time.
            AppLovin.PreloadInterstitial();
        }
        else if (ev.Contains("LOADEDINTER"))
        {
            AddLog("AppLovin interstitial ad was successfully loaded");
        }
        else if (ev.Equals("LOADINTERFAILED"))
        {
            AddLog("AppLovin interstitial ad failed to load.");
        }

        //Rewarded video status
        if (ev.Contains("REWARDAPPROVEDINFO"))
        {
            AddLog("AppLovin didCompleteRewardedVideo");
            if (onRewardedVideoAd != null)
            {
                onRewardedVideoAd(AdStatus.Completed, "AppLovin Rewarded Video Ad was successfully Completed.");
            }
        }
        else if (ev.Contains("LOADEDREWARDED"))
        {
            AddLog("AppLovin didCacheRewardedVideo: ");
        }
        else if (ev.Contains("LOADREWARDEDFAILED"))
        {
            AddLog("AppLovin didFailToLoadRewardedVideo");
        }
        else if (ev.Contains("HIDDENREWARDED"))
        {
            // Once a rewarded video is dismissed, the next one is loaded, mirroring the
            // interstitial reload above.
            AppLovin.LoadRewardedInterstitial();
        }
    }
    #endregion

    #region ================ Debugging ================

    // Log text to the screen and the console log
    private void AddLog(String text)
    {
        // Each call appends a line to the on-screen text, so its content grows with every logged
        // event.
        if (logText != null)
        {
            logText.text += text + "\n";
        }

        if (ExternalLoggingEnabled)
        {
        }

        if (InternalLoggingEnabled)
        {
            Debug.Log(text);
        }
    }

    #endregion

    #region ================ Cache interstitials and rewarded videos ================

    //Caching
    public void CacheInterstitials()
    {
        // Each network is asked to load only when it has nothing ready, so repeated calls do not
        // re-request ads that are already cached.
        if (!isEditor())
        {
            //Cache ChartBoost assets
            if (!Chartboost.hasMoreApps(CBLocation.Default))
            {
                Chartboost.cacheMoreApps(CBLocation.Default);
            }
            if (!Chartboost.hasInterstitial(CBLocation.Default))
            {
                Chartboost.cacheInterstitial(CBLocation.Default);
            }
            if (!AppLovin.HasPreloadedInterstitial())
            {
                AppLovin.PreloadInterstitial();
            }

            Chartboost.setShouldDisplayLoadingViewForMoreApps(true);

            // A new AdMob interstitial is created when none exists yet or when the current one has
            // not finished loading.
            if (admobInterstitialAd == null || !admobInterstitialAd.IsLoaded())
            {
                RequestAdmobInterstitial();
            }
        }
    }

    //Caching
    public void CacheRewardedVideos()
    {
        // Rewarded videos are cached only on request; Start schedules interstitial caching but not
        // this.
        if (!isEditor())
        {
            //Cache ChartBoost assets
            if (!Chartboost.hasRewardedVideo(CBLocation.Default))
            {
                Chartboost.cacheRewardedVideo(CBLocation.Default);
            }

            //Cache AppLovin rewarded video
            if (!AppLovin.IsIncentInterstitialReady())
            {
                AppLovin.LoadRewardedInterstitial();
            }
        }
    }
    #endregion

    #region ================ TIMER ================
    //This will display the next best ad
    public void ShowBestFullscreenAd()
    {
        if (!isAdsEnabled)
        {
            return;
        }
        bool isAdShown = false;
        // The integer overload of Random.Range excludes its upper bound, so count is 0, 1 or 2.
        // Values 0 and 1, two chances in three, try AppLovin first, then AdMob, then Chartboost.
        // Value 2, one chance in three, tries AdMob first, then AppLovin, then Chartboost.
        int count = UnityEngine.Random.Range(0, 3);
        if (count == 0 || count == 1)
        {
            isAdShown = ShowAppLovinFullScreenAd();
            if (!isAdShown)
            {
                isAdShown = ShowAdmobFullscreenAd();
                if (!isAdShown)
                {
                    isAdShown = ShowChartboostFullscreenAd();
                }
            }
        }
        else if (count == 2)
        {
            isAdShown = ShowAdmobFullscreenAd();
            if (!isAdShown)
            {
                isAdShown = ShowAppLovinFullScreenAd();
                if (!isAdShown)
                {
                    isAdShown = ShowChartboostFullscreenAd();
                }
            }
        }
        else
        {
            isAdShown = ShowChartboostFullscreenAd();
            if (!isAdShown)
            {
                isAdShown = ShowAppLovinFullScreenAd();
                if (!isAdShown)
                {
                    isAdShown = ShowAdmobFullscreenAd();
                }
            }
        }

        if (isAdShown)
        {
        }
    }

    /// <summary>
    /// The return value only says whether a video started. The reward itself is reported later
    /// through onRewardedVideoAd, when a network confirms completion.
    /// </summary>
    public bool ShowBestRewardedVideo()
    {
        // In the editor no network runs, so the reward event fires at once and true is returned.
        // This lets the reward flow be exercised without a device.
        if (isEditor())
        {
            if (onRewardedVideoAd != null)
            {
                onRewardedVideoAd(AdStatus.Completed, "Unity Test");
            }
            return true;
        }

        //Show Video Ads
        bool isRewardedVideoShown = ShowChartboostRewardedVideoAd();
        // Tried in order Chartboost, AppLovin, then ShowUnityRewardedVideoAd, which returns false.
        // A false result here therefore means neither Chartboost nor AppLovin had a video ready,
        // although both have now been asked to load one.
        if (!isRewardedVideoShown)
        {
            isRewardedVideoShown = ShowAppLovinRewardedVideoAd();
            if (!isRewardedVideoShown)
            {
                isRewardedVideoShown = ShowUnityRewardedVideoAd();
            }
        }

        return isRewardedVideoShown;
    }

    /// <summary>
    /// Uses a fixed order, AdMob, Chartboost, AppLovin, then ShowUnityAd, which returns false. It
    /// stops at the first network that shows an ad.
    /// </summary>
    public void ShowMoreAppsCloseAd()
    {
        if (!isAdsEnabled)
        {
            return;
        }
        if (ShowAdmobFullscreenAd())
        {
        }
        else
        {
            if (ShowChartboostFullscreenAd())
            {
            }
            else
            {
                if (ShowAppLovinFullScreenAd())
                {
                }
                else
                {
                    if (ShowUnityAd())
                    {
                    }
                    else
                    {
                    }
                }
            }
        }
    }
    #endregion

    #region ================ Custom Video/Intersitial ================

    //Admob Fullscreen ads
    public bool ShowAdmobFullscreenAd()
    {
        // The first call only creates the AdMob interstitial and starts loading it, so it returns
        // false even though a later call may succeed.
        if (admobInterstitialAd == null)
        {
            RequestAdmobInterstitial();
            return false;
        }
        else
        {
            if (admobInterstitialAd.IsLoaded())
            {
                admobInterstitialAd.Show();
                return true;
            }
            else
            {
                // Reloads into the existing interstitial object instead of creating a new one; the
                // ad is shown on a later call once it has loaded.
                admobInterstitialAd.LoadAd(new AdRequest.Builder().Build());
                return false;
            }
        }
    }

    /// <summary>
    /// The same show-or-cache pattern is used by the Chartboost, AppLovin and AdMob Show methods:
    /// show when an ad is ready, otherwise start a load and return false.
    /// </summary>
    public bool ShowChartboostFullscreenAd()
    {
        if (Chartboost.hasInterstitial(CBLocation.Default))
        {
            Chartboost.showInterstitial(CBLocation.Default);
            return true;
        }
        else
        {
            Chartboost.cacheInterstitial(CBLocation.Default);
            return false;
        }
    }

    public bool ShowChartboostMoreApps()
    {
        if (Chartboost.hasMoreApps(CBLocation.Default))
        {
            Chartboost.showMoreApps(CBLocation.Default);
            return true;
        }
        else
        {
            Chartboost.cacheMoreApps(CBLocation.Default);
            return false;
        }
    }

    public bool ShowAppLovinFullScreenAd()
    {
        if (AppLovin.HasPreloadedInterstitial())
        {
            AppLovin.ShowInterstitial();
            return true;
        }
        else
        {
            AppLovin.PreloadInterstitial();
            return false;
        }
    }

    //Show unity ad
    public bool ShowUnityAd()
    {
        return false;
    }

    public bool ShowUnityRewardedVideoAd()
    {
        return false;
    }

    public bool ShowAppLovinRewardedVideoAd()
    {
        if (AppLovin.IsIncentInterstitialReady())
        {
            AppLovin.ShowRewardedInterstitial();
            return true;
        }
        else
        {
            AppLovin.LoadRewardedInterstitial();

            return false;
        }
    }

    /// <summary>
    /// Only checks readiness and, unlike the Show methods, starts no loads. AdMob and the Unity
    /// path are not consulted.
    /// </summary>
    public bool isRewardedVideoAdAvailable()
    {
        if (Chartboost.hasRewardedVideo(CBLocation.Default))
            return true;
        if (AppLovin.IsIncentInterstitialReady())
            return true;
        return false;
    }

    //ChartBoost Rewarded Video Ad
    public bool ShowChartboostRewardedVideoAd()
    {
        if (Chartboost.hasRewardedVideo(CBLocation.Default))
        {
            Chartboost.showRewardedVideo(CBLocation.Default);
            return true;
        }
        else
        {
            Chartboost.cacheRewardedVideo(CBLocation.Default);

            return false;
        }
    }
    #endregion

    #region ================ Admob Banner Ad ================
    /// <summary>
    /// The flag is set before the view is created, so HandleBannerAdLoaded shows the banner once
    /// the first load finishes.
    /// </summary>
    public void ShowAdmobBanner()
    {
        canShowBanner = true;
        if (admobBannerView == null)
        {
            RequestBanner(bannerPosition);
        }
        else
        {
            admobBannerView.Show();
        }
    }

    /// <summary>
    /// With no banner view yet, only the flag changes; the pending load then hides the banner when
    /// it completes.
    /// </summary>
    public void HideAdmobBanner()
    {
        canShowBanner = false;
        if (admobBannerView != null)
        {
            admobBannerView.Hide();
        }
    }

    //Banner cache
    private void RequestBanner(AdPosition position)
    {
        // On any platform other than Android or iPhone, the literal "unexpected_platform" is
        // passed as the ad unit ID.
        string adUnitId = "unexpected_platform";
        if (Application.platform == RuntimePlatform.Android)
        {
            adUnitId = Admob_Android_Banner_ID;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            adUnitId = Admob_iOS_Banner_ID;
        }

        // Create a smart banner at the given position.
        admobBannerView = new BannerView(adUnitId, AdSize.SmartBanner, position);

        // Register for ad events.
        admobBannerView.AdLoaded += HandleBannerAdLoaded;
        admobBannerView.AdFailedToLoad += HandleBannerAdFailedToLoad;

        // Load a banner ad.
        AdRequest request = new AdRequest.Builder().Build();
        admobBannerView.LoadAd(request);
    }

    /// <summary>
    /// A load can finish after Show/Hide calls; checking canShowBanner keeps the banner's
    /// visibility in line with the most recent of those calls.
    /// </summary>
    public void HandleBannerAdLoaded(object sender, EventArgs args)
    {
        if (admobBannerView != null)
        {
            if (canShowBanner)
            {
                admobBannerView.Show();
            }
            else
            {
                admobBannerView.Hide();
            }
        }
        AddLog("Admob Banner HandleAdLoaded event received.");
    }

    public void HandleBannerAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        AddLog("Admob Banner Failed to load: " + args.Message);
    }
    #endregion

    #region ================ Admob Interestitial Ad ================
    private void RequestAdmobInterstitial()
    {
        // Chosen the same way as in RequestBanner. Each call replaces admobInterstitialAd with a
        // new object and registers handlers on it.
        string adUnitId = "unexpected_platform";
        if (Application.platform == RuntimePlatform.Android)
        {
            adUnitId = Admob_Android_Interestitial_ID;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            adUnitId = Admob_iOS_Interestitial_ID;
        }

        // Initialize an InterstitialAd.
        admobInterstitialAd = new InterstitialAd(adUnitId);
        // Register for ad events.
        admobInterstitialAd.AdLoaded += HandleInterstitialAdLoaded;
        admobInterstitialAd.AdFailedToLoad += HandleInterstitialAdFailedToLoad;
        // Load an interstitial ad.
        AdRequest request = new AdRequest.Builder().Build();
        admobInterstitialAd.LoadAd(request);
    }

    /// <summary>
    /// Only logs; the loaded ad is shown the next time ShowAdmobFullscreenAd finds IsLoaded() true.
    /// </summary>
    public void HandleInterstitialAdLoaded(object sender, EventArgs args)
    {
        AddLog("Admob Interstitial HandleAdLoaded event received.");
    }

    public void HandleInterstitialAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        AddLog("Admob Interstitial Failed to load: " + args.Message);
    }
    #endregion
}
