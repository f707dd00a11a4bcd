namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Result codes of a rewarded ad, cast to int: the codes of AdResult.
    /// </summary>
    public enum AdvertisingResultCode
    {
        PlaySuccess = AdResult.Success,
        PlayNotReady = AdResult.NoAd,
    }
}
