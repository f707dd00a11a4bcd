namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Function config id of the seconds between two chops of a resource tree.
    /// </summary>
    public static class WorldTimeDef
    {
        public const int ChopInterval = 3007;
    }
}
