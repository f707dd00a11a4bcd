namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Event sent when an unlimited-energy goods is used (context: its entity); numbered apart from
    /// the other event ids.
    /// </summary>
    public enum GameEventType
    {
        GoodsUseUnlimitedEnergy = 3008,
    }
}
