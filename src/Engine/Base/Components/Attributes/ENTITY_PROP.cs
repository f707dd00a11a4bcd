using Hotfix.Common.Constant;

namespace Hotfix.Engine.Base.Components.Attributes
{
    /// <summary>
    /// Goods property keys as the countdown popups read them, cast to int: the same keys as
    /// GoodsProperty's. The revive stamp is the start of the countdown that PROP_BUILD_TIME long.
    /// </summary>
    public enum ENTITY_PROP
    {
        PROP_BUILD_TIME = GoodsProperty.BuildTime,
        PROP_REVIVE_STAMP = GoodsProperty.StartTimestamp,
        PROP_ACTIVITY_COST = GoodsProperty.ActivityCost,
    }
}
