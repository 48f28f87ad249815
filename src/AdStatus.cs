/// <summary>
/// What onRewardedVideoAd reports about a rewarded video.
/// </summary>
public enum AdStatus
{
    Completed
}
