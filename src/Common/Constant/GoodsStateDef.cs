namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Goods states: an idle goods is one in play.
    /// </summary>
    public static class GoodsStateDef
    {
        public const GoodsState Idle = GoodsState.Normal;
    }
}
