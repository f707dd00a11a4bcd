namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Result codes of a rewarded ad: the codes of AdResult (a replay that failed gave no reward).
    /// </summary>
    public static class AdImplementCode
    {
        public const int Success = AdResult.Success;
        public const int ReplayFail = AdResult.NoAd;
    }
}
