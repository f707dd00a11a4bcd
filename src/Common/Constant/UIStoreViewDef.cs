namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Store views of the home page that a plot hides and shows again (sent with
    /// EventIdDef.UIStoreViewEnableChanged as (view, enabled)).
    /// </summary>
    public enum UIStoreViewDef
    {
        LandTween = 1,
        GoldTween = 2,
    }
}
