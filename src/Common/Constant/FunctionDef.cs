namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Function config ids (FunctionUtils) as the speed-up dialog and material module name them: the
    /// ids of FunctionIdDef where it has them.
    /// </summary>
    public static class FunctionDef
    {
        public const int HurryFreeTime = FunctionIdDef.BuildFreelyTime;
        public const int MaterialUnitPrice = FunctionIdDef.SingleMaterialPrice;
        public const int RewardedAdsPopupStart = FunctionIdDef.BuildShowAdMinSecond;
        public const int RewardedAdsPopupEnd = FunctionIdDef.BuildHideAdSecond;
        public const int RewardedAdsPopupSpeedUp = FunctionIdDef.BuildAdSpeedUp;
        // 1 opens the recharge shop when diamonds are short.
        public const int NewRechargeEnable = FunctionIdDef.CoinShopBuyEnable;
    }
}
