using Hotfix.Common.Constant;

namespace Hotfix.Game.UI.Guide
{
    /// <summary>
    /// Goods property keys, cast to int by the guide: the same keys as GoodsProperty's.
    /// </summary>
    public enum PropertyId
    {
        Id = GoodsProperty.ID,
    }
}
