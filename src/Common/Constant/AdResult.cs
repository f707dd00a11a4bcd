namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Result codes of IAdManager.ShowRewardedAd: Success (0) when the reward was earned or ads
    /// are skipped, NoAd (1) when no reward came, e.g. no ad was ready.
    /// </summary>
    public static class AdResult
    {
        public const int Success = 0;
        public const int NoAd = 1;
    }
}
