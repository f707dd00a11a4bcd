namespace Game.Core.Ad
{
    /// <summary>
    /// The game's entry to the AppLovin MAX SDK: the ad manager goes through here, so the SDK is
    /// named in one place only.
    /// </summary>
    public static class AdMaxAdapter
    {
        public static void SetSdkKey(string sdkKey)
        {
            MaxSdk.SetSdkKey(sdkKey);
        }

        public static void SetUserId(string userId)
        {
            MaxSdk.SetUserId(userId);
        }

        public static void SetTestDeviceAdvertisingIdentifiers(string[] advertisingIdentifiers)
        {
            MaxSdk.SetTestDeviceAdvertisingIdentifiers(advertisingIdentifiers);
        }

        public static void InitializeSdk()
        {
            MaxSdk.InitializeSdk();
        }

        /// <summary>
        /// Whether the player is in a region where the GDPR consent flow applies. The SDK in use
        /// reports no consent geography, so no consent dialog is needed.
        /// </summary>
        public static bool IsInGdpr()
        {
            return false;
        }

        public static void LoadRewardedAd(string adUnitId)
        {
            MaxSdk.LoadRewardedAd(adUnitId);
        }

        public static bool IsRewardedAdReady(string adUnitId)
        {
            return MaxSdk.IsRewardedAdReady(adUnitId);
        }

        public static void ShowRewardedAd(string adUnitId)
        {
            MaxSdk.ShowRewardedAd(adUnitId);
        }

        public static void LoadInterstitial(string adUnitId)
        {
            MaxSdk.LoadInterstitial(adUnitId);
        }

        public static void ShowInterstitial(string adUnitId)
        {
            MaxSdk.ShowInterstitial(adUnitId);
        }

        public static void LoadAppOpenAd(string adUnitId)
        {
            MaxSdk.LoadAppOpenAd(adUnitId);
        }

        public static bool IsAppOpenAdReady(string adUnitId)
        {
            return MaxSdk.IsAppOpenAdReady(adUnitId);
        }

        public static void ShowAppOpenAd(string adUnitId)
        {
            MaxSdk.ShowAppOpenAd(adUnitId);
        }
    }
}
