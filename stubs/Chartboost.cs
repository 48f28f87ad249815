// Stand-in for the Chartboost SDK, which no registry serves. It reaches no ad service: a cache loads
// an ad at once while AdsAvailable is on, and a show prints one line, uses the ad up and raises the
// events a finished ad would. Only the members that AdController calls.
using System;
using System.Collections.Generic;

namespace ChartboostSDK
{
    public enum CBLocation
    {
        Default
    }

    public enum CBImpressionError
    {
        NoAdFound
    }

    public static class Chartboost
    {
        // Whether the network has an ad to give; only a test turns it off.
        public static bool AdsAvailable = true;
        public static bool ShouldDisplayLoadingViewForMoreApps { get; private set; }

        private const int Reward = 10;
        private static readonly HashSet<(string kind, CBLocation location)> cached = new HashSet<(string, CBLocation)>();

        public static event Action<CBLocation> didCacheInterstitial, didDisplayInterstitial;
        public static event Action<CBLocation> didCacheMoreApps, didCloseMoreApps, didCacheRewardedVideo;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial, didFailToLoadMoreApps, didFailToLoadRewardedVideo;
        public static event Action<CBLocation, int> didCompleteRewardedVideo;

        public static void setShouldDisplayLoadingViewForMoreApps(bool shouldDisplay)
        {
            ShouldDisplayLoadingViewForMoreApps = shouldDisplay;
        }

        public static bool hasInterstitial(CBLocation location) { return cached.Contains(("interstitial", location)); }
        public static bool hasMoreApps(CBLocation location) { return cached.Contains(("More Apps", location)); }
        public static bool hasRewardedVideo(CBLocation location) { return cached.Contains(("rewarded video", location)); }

        public static void cacheInterstitial(CBLocation location) { Cache("interstitial", location, didCacheInterstitial, didFailToLoadInterstitial); }
        public static void cacheMoreApps(CBLocation location) { Cache("More Apps", location, didCacheMoreApps, didFailToLoadMoreApps); }
        public static void cacheRewardedVideo(CBLocation location) { Cache("rewarded video", location, didCacheRewardedVideo, didFailToLoadRewardedVideo); }

        public static void showInterstitial(CBLocation location)
        {
            if (Show("interstitial", location))
            {
                didDisplayInterstitial?.Invoke(location);
            }
        }

        // The page is displayed and then closed.
        public static void showMoreApps(CBLocation location)
        {
            if (Show("More Apps", location))
            {
                didCloseMoreApps?.Invoke(location);
            }
        }

        // The video is watched to its end.
        public static void showRewardedVideo(CBLocation location)
        {
            if (Show("rewarded video", location))
            {
                didCompleteRewardedVideo?.Invoke(location, Reward);
            }
        }

        private static void Cache(string kind, CBLocation location, Action<CBLocation> didCache, Action<CBLocation, CBImpressionError> didFailToLoad)
        {
            if (AdsAvailable)
            {
                cached.Add((kind, location));
                didCache?.Invoke(location);
            }
            else
            {
                didFailToLoad?.Invoke(location, CBImpressionError.NoAdFound);
            }
        }

        private static bool Show(string kind, CBLocation location)
        {
            if (!cached.Remove((kind, location)))
            {
                return false;
            }
            Console.WriteLine("Chartboost " + kind + " shown at " + location);
            return true;
        }

        // A new device: nothing cached.
        public static void Reset()
        {
            AdsAvailable = true;
            ShouldDisplayLoadingViewForMoreApps = false;
            cached.Clear();
        }
    }
}
