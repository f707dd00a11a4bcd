namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Function config ids of power recovery: the main scene's and the other scenes' interval.
    /// </summary>
    public static class FunctionField
    {
        public const int MainPowerRecoverInterval = FunctionIdDef.PowerRecoverTime;
        public const int CommonSceneRecoverInterval = FunctionIdDef.ActivityPowerRecoverTime;
    }
}
