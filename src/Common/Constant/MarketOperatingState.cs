namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Value of FunctionOpenDef.ScratcherAddress that opens a scratch card with an ad.
    /// </summary>
    public enum MarketOperatingState
    {
        Closed = 0,
        OpenAD = 1,
    }
}
