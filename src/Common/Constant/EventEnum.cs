namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Event a goods view sends on a long press (context: its entity): the one the home page hears to
    /// show the goods' info, EventIdDef.PressShowHandBookInfo.
    /// </summary>
    public enum EventEnum
    {
        ShowPreview = global::Game.Constant.EventIdDef.PressShowHandBookInfo,
    }
}
