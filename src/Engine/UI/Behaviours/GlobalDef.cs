namespace Hotfix.Engine.UI.Behaviours
{
    /// <summary>
    /// Function config ids the castle dialog reads with FunctionUtils, and the value that means
    /// "open": SavetimeMin is the least remaining seconds for which the ad button shows;
    /// ShopswitchAdvance says whether a diamond shortage opens the recharge shop.
    /// </summary>
    public enum GlobalDef
    {
        ShopswitchAdvanceOpen = 1,
        SavetimeMin = 3002,
        ShopswitchAdvance = 3003,
    }
}
