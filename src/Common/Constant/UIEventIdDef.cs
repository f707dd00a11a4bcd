using Game.Constant;

namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Names under which the order module sends events: the EventIdDef events their listeners take,
    /// with the same context; ChangeSongerData (a character delivered its order) is numbered apart.
    /// </summary>
    public enum UIEventIdDef
    {
        RefreshOrder = EventIdDef.OrderStateChanged,
        FinishOrder = EventIdDef.RecvOrder,
        OnDropGoods = EventIdDef.DropGoodsEffect,
        RefreshRecipeUnLock = EventIdDef.RecipeUnLocked,
        UpdateOrderNumber = EventIdDef.OrderLoadSuccess,
        ChangeSongerData = 3012,
    }
}
