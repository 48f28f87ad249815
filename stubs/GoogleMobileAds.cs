// Stand-in for the Google Mobile Ads (AdMob) plug-in, which no registry serves. It reaches no ad
// service: LoadAd loads at once while AdsAvailable is on, and Show, Hide and Destroy print one line.
// Only the members that AdController calls.
using System;

namespace GoogleMobileAds.Api
{
    public enum AdPosition
    {
        Bottom
    }

    public enum AdSize
    {
        SmartBanner
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    // What the interstitial and the banner share.
    public abstract class Ad
    {
        // Whether the network has an ad to give; only a test turns it off.
        public static bool AdsAvailable = true;

        private readonly string kind;
        protected readonly string adUnitId;
        protected bool loaded;

        public event EventHandler<EventArgs> AdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;

        protected Ad(string kind, string adUnitId)
        {
            this.kind = kind;
            this.adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            loaded = AdsAvailable;
            if (loaded)
            {
                AdLoaded?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                AdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
            }
        }

        public void Destroy()
        {
            Console.WriteLine("AdMob " + kind + " destroyed: " + adUnitId);
        }
    }

    public class InterstitialAd : Ad
    {
        public InterstitialAd(string adUnitId) : base("interstitial", adUnitId)
        {
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (loaded)
            {
                loaded = false;
                Console.WriteLine("AdMob interstitial shown: " + adUnitId);
            }
        }
    }

    public class BannerView : Ad
    {
        private readonly AdSize size;
        private readonly AdPosition position;
        private bool visible;

        public BannerView(string adUnitId, AdSize size, AdPosition position) : base("banner", adUnitId)
        {
            this.size = size;
            this.position = position;
        }

        public void Show()
        {
            SetVisible(true);
        }

        public void Hide()
        {
            SetVisible(false);
        }

        private void SetVisible(bool value)
        {
            if (loaded && value != visible)
            {
                visible = value;
                Console.WriteLine("AdMob banner " + (visible ? "shown: " : "hidden: ") + adUnitId + ", " + size + " at " + position);
            }
        }
    }
}
