namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Goods property keys, cast to int: an activity castle's reward state (ActivityCastleState).
    /// </summary>
    public enum EntityAttributeKey
    {
        EntityState = GoodsProperty.ActivityCastleState,
    }
}
