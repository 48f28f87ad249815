// Plays the Unity host for AdController: one scene with the AdController object, frames of game
// time, then what a game's rewarded-video and More Apps buttons would call.
// Usage: dotnet run --project example -- [Android|IPhonePlayer|OSXEditor|WindowsEditor|LinuxEditor] [seconds]
using System;
using UnityEngine;
using UnityEngine.UI;

Application.platform = args.Length > 0 ? Enum.Parse<RuntimePlatform>(args[0]) : RuntimePlatform.Android;
float seconds = args.Length > 1 ? float.Parse(args[1]) : 101f;

AdController controller = new GameObject("AdController").AddComponent<AdController>();
controller.logText = new Text();
for (int frame = 0; frame < Math.Round(seconds * 10); frame++)
{
    Engine.Frame(0.1f);
}

AdController.onRewardedVideoAd += (status, message) => Console.WriteLine("onRewardedVideoAd: " + status + ", " + message);
controller.CacheRewardedVideos();
Console.WriteLine("ShowBestRewardedVideo: " + controller.ShowBestRewardedVideo());
controller.ShowChartboostMoreApps();

GameObject.Destroy(controller.gameObject);
Engine.Frame(0f);
