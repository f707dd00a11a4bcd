namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Function config ids of the scratch cards, cast to int: whether the card is opened by an ad
    /// (MarketOperatingState.OpenAD) and the seconds a card lasts.
    /// </summary>
    public enum FunctionOpenDef
    {
        ScratcherAddress = FunctionIdDef.ScratcherAdOpen,
        ManualShopScratcher = FunctionIdDef.ScratcherDisappearTime,
        ScratcherStart = FunctionIdDef.ScratcherRefreshTime,
    }
}
