// Stand-in for the AppLovin MAX SDK (global namespace): no network. An ad unit loads on the next frame
// (load callback), a shown rewarded ad is displayed, pays, rewards and is hidden on the frame after.
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

public class MaxSdkBase
{
    public class AdInfo
    {
        public string AdUnitIdentifier;
        public string AdFormat;
        public string NetworkName = "StandIn";
        public double Revenue;

        public override string ToString()
        {
            return $"[AdInfo adUnitIdentifier: {AdUnitIdentifier}, adFormat: {AdFormat}, networkName: {NetworkName}, revenue: {Revenue}]";
        }
    }

    public class ErrorInfo
    {
        public string Message;

        public override string ToString()
        {
            return $"[ErrorInfo message: {Message}]";
        }
    }

    public class Reward
    {
        public string Label = "reward";
        public int Amount = 1;
    }

    public class SdkConfiguration
    {
        public bool IsSuccessfullyInitialized = true;
    }
}

public static class MaxSdkCallbacks
{
    public static event Action<MaxSdkBase.SdkConfiguration> OnSdkInitializedEvent;

    internal static void RaiseSdkInitialized()
    {
        OnSdkInitializedEvent?.Invoke(new MaxSdkBase.SdkConfiguration());
    }

    public static class Interstitial
    {
        public static event Action<string, MaxSdkBase.AdInfo> OnAdLoadedEvent;
        public static event Action<string, MaxSdkBase.ErrorInfo> OnAdLoadFailedEvent;
        public static event Action<string, MaxSdkBase.ErrorInfo, MaxSdkBase.AdInfo> OnAdDisplayFailedEvent;
        public static event Action<string, MaxSdkBase.AdInfo> OnAdDisplayedEvent;
        public static event Action<string, MaxSdkBase.AdInfo> OnAdHiddenEvent;
        public static event Action<string, MaxSdkBase.AdInfo> OnAdClickedEvent;

        internal static void RaiseLoaded(string id) => OnAdLoadedEvent?.Invoke(id, MaxSdk.Info(id, "INTER"));
        internal static void RaiseDisplayFailed(string id) =>
            OnAdDisplayFailedEvent?.Invoke(id, new MaxSdkBase.ErrorInfo { Message = "Ad not ready" }, MaxSdk.Info(id, "INTER"));
        internal static void RaiseShown(string id)
        {
            OnAdDisplayedEvent?.Invoke(id, MaxSdk.Info(id, "INTER"));
            OnAdHiddenEvent?.Invoke(id, MaxSdk.Info(id, "INTER"));
        }
    }

    public static class Rewarded
    {
        public static event Action<string, MaxSdkBase.AdInfo> OnAdLoadedEvent;
        public static event Action<string, MaxSdkBase.ErrorInfo> OnAdLoadFailedEvent;
        public static event Action<string, MaxSdkBase.ErrorInfo, MaxSdkBase.AdInfo> OnAdDisplayFailedEvent;
        public static event Action<string, MaxSdkBase.AdInfo> OnAdDisplayedEvent;
        public static event Action<string, MaxSdkBase.AdInfo> OnAdHiddenEvent;
        public static event Action<string, MaxSdkBase.AdInfo> OnAdClickedEvent;
        public static event Action<string, MaxSdkBase.Reward, MaxSdkBase.AdInfo> OnAdReceivedRewardEvent;
        public static event Action<string, MaxSdkBase.AdInfo> OnAdRevenuePaidEvent;

        internal static void RaiseLoaded(string id) => OnAdLoadedEvent?.Invoke(id, MaxSdk.Info(id, "REWARDED"));
        internal static void RaiseDisplayFailed(string id) =>
            OnAdDisplayFailedEvent?.Invoke(id, new MaxSdkBase.ErrorInfo { Message = "Ad not ready" }, MaxSdk.Info(id, "REWARDED"));
        internal static void RaiseDisplayed(string id) => OnAdDisplayedEvent?.Invoke(id, MaxSdk.Info(id, "REWARDED"));
        internal static void RaiseWatched(string id)
        {
            OnAdRevenuePaidEvent?.Invoke(id, MaxSdk.Info(id, "REWARDED"));
            OnAdReceivedRewardEvent?.Invoke(id, new MaxSdkBase.Reward(), MaxSdk.Info(id, "REWARDED"));
            OnAdHiddenEvent?.Invoke(id, MaxSdk.Info(id, "REWARDED"));
        }
    }
}

/// <summary>The SDK's static API, for the game's ad adapter.</summary>
public class MaxSdk : MaxSdkBase
{
    private static readonly HashSet<string> ReadyUnits = new HashSet<string>();
    private static bool _initialized;

    public static void SetSdkKey(string sdkKey)
    {
    }

    public static void SetUserId(string userId)
    {
    }

    public static void SetTestDeviceAdvertisingIdentifiers(string[] advertisingIdentifiers)
    {
    }

    public static void InitializeSdk()
    {
        Later(() =>
        {
            _initialized = true;
            MaxSdkCallbacks.RaiseSdkInitialized();
        });
    }

    public static bool IsInitialized()
    {
        return _initialized;
    }

    /// <summary>
    /// A load always succeeds in this stub, so OnAdLoadFailedEvent is never raised; the SDK raises
    /// it when no ad is filled.
    /// </summary>
    public static void LoadRewardedAd(string adUnitIdentifier)
    {
        Later(() =>
        {
            ReadyUnits.Add(adUnitIdentifier);
            MaxSdkCallbacks.Rewarded.RaiseLoaded(adUnitIdentifier);
        });
    }

    public static bool IsRewardedAdReady(string adUnitIdentifier)
    {
        return ReadyUnits.Contains(adUnitIdentifier);
    }

    public static void ShowRewardedAd(string adUnitIdentifier)
    {
        if (!ReadyUnits.Remove(adUnitIdentifier))
        {
            Later(() => MaxSdkCallbacks.Rewarded.RaiseDisplayFailed(adUnitIdentifier));
            return;
        }
        Later(() =>
        {
            MaxSdkCallbacks.Rewarded.RaiseDisplayed(adUnitIdentifier);
            Later(() => MaxSdkCallbacks.Rewarded.RaiseWatched(adUnitIdentifier));
        });
    }

    public static void LoadInterstitial(string adUnitIdentifier)
    {
        Later(() =>
        {
            ReadyUnits.Add(adUnitIdentifier);
            MaxSdkCallbacks.Interstitial.RaiseLoaded(adUnitIdentifier);
        });
    }

    public static bool IsInterstitialReady(string adUnitIdentifier)
    {
        return ReadyUnits.Contains(adUnitIdentifier);
    }

    public static void ShowInterstitial(string adUnitIdentifier)
    {
        var ready = ReadyUnits.Remove(adUnitIdentifier);
        Later(() =>
        {
            if (ready)
            {
                MaxSdkCallbacks.Interstitial.RaiseShown(adUnitIdentifier);
            }
            else
            {
                MaxSdkCallbacks.Interstitial.RaiseDisplayFailed(adUnitIdentifier);
            }
        });
    }

    public static void LoadAppOpenAd(string adUnitIdentifier)
    {
        Later(() => ReadyUnits.Add(adUnitIdentifier));
    }

    public static bool IsAppOpenAdReady(string adUnitIdentifier)
    {
        return ReadyUnits.Contains(adUnitIdentifier);
    }

    /// <summary>
    /// Only marks the unit as no longer ready; unlike the SDK, nothing is shown and no display or
    /// hidden callback is raised.
    /// </summary>
    public static void ShowAppOpenAd(string adUnitIdentifier)
    {
        ReadyUnits.Remove(adUnitIdentifier);
    }

    internal static AdInfo Info(string adUnitIdentifier, string format)
    {
        return new AdInfo { AdUnitIdentifier = adUnitIdentifier, AdFormat = format };
    }

    private static void Later(Action action)
    {
        NextFrame(action).Forget();
    }

    private static async UniTaskVoid NextFrame(Action action)
    {
        await UniTask.NextFrame();
        action();
    }
}
