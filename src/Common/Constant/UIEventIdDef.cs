using Game.Constant;

namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Names under which the order module sends events: the EventIdDef events their listeners take,
    /// with the same context; the two with no listener are numbered apart.
    /// </summary>
    public enum UIEventIdDef
    {
        RefreshOrder = EventIdDef.OrderStateChanged,
        FinishOrder = EventIdDef.PlaceOrderSuccess,
        OnDropGoods = EventIdDef.DropGoodsEffect,
        RefreshRecipeUnLock = EventIdDef.RecipeUnLocked,
        UpdateOrderNumber = 3011,
        ChangeSongerData = 3012,
    }
}
