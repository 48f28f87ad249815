// Stand-in for the AppLovin SDK, which no registry serves. It reaches no ad service: a load succeeds
// at once while AdsAvailable is on, a show prints one line and uses the ad up, and each event goes
// as a string to the listener object's onAppLovinEventReceived. Only the members that AdController calls.
using System;
using UnityEngine;

public static class AppLovin
{
    // Whether the network has an ad to give; only a test turns it off.
    public static bool AdsAvailable = true;

    private static string sdkKey;
    private static string listener;
    private static bool interstitialReady;
    private static bool rewardedReady;

    public static void SetSdkKey(string key)
    {
        sdkKey = key;
    }

    public static void InitializeSdk()
    {
        Console.WriteLine("AppLovin initialised with SDK key " + sdkKey);
    }

    public static void SetUnityAdListener(string gameObjectName)
    {
        listener = gameObjectName;
    }

    public static void PreloadInterstitial()
    {
        Load(ref interstitialReady, "LOADEDINTER", "LOADINTERFAILED");
    }

    public static bool HasPreloadedInterstitial()
    {
        return interstitialReady;
    }

    public static void ShowInterstitial()
    {
        Show(ref interstitialReady, "interstitial", "DISPLAYEDINTER", "HIDDENINTER");
    }

    public static void LoadRewardedInterstitial()
    {
        Load(ref rewardedReady, "LOADEDREWARDED", "LOADREWARDEDFAILED");
    }

    public static bool IsIncentInterstitialReady()
    {
        return rewardedReady;
    }

    // The video is watched to its end.
    public static void ShowRewardedInterstitial()
    {
        Show(ref rewardedReady, "rewarded video", "REWARDAPPROVEDINFO", "HIDDENREWARDED");
    }

    private static void Load(ref bool ready, string loadedEvent, string failedEvent)
    {
        ready |= AdsAvailable;
        Report(AdsAvailable ? loadedEvent : failedEvent);
    }

    private static void Show(ref bool ready, string kind, string shownEvent, string closedEvent)
    {
        if (ready)
        {
            ready = false;
            Console.WriteLine("AppLovin " + kind + " shown");
            Report(shownEvent);
            Report(closedEvent);
        }
    }

    private static void Report(string ev)
    {
        if (listener != null)
        {
            GameObject.Find(listener)?.SendMessage("onAppLovinEventReceived", ev);
        }
    }

    // A new device: no key, no listener and nothing loaded.
    public static void Reset()
    {
        AdsAvailable = true;
        sdkKey = listener = null;
        interstitialReady = rewardedReady = false;
    }
}
