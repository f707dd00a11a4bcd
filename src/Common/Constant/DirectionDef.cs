namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Facing of a castle foundation (goods property GoodsProperty.Direct).
    /// </summary>
    public static class DirectionDef
    {
        public const int Left = 0;
        public const int Right = 1;
        public const int Top = 2;
        public const int Bottom = 3;
    }
}
