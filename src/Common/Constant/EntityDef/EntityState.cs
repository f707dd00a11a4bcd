namespace Hotfix.Common.Constant
{
    public static partial class EntityDef
    {
        /// <summary>
        /// Entity states as the views compare them with a goods entity's state: Stable is a goods
        /// that rests on the board (neither locked nor unactivated).
        /// </summary>
        public static class EntityState
        {
            public const GoodsState Stable = GoodsState.Normal;
        }
    }
}
