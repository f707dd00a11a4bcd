namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Function config ids of power recovery: the main scene's and the other scenes' interval.
    /// </summary>
    public static class FunctionKeyDef
    {
        public const int LittlePowerTime = FunctionIdDef.PowerRecoverTime;
        public const int LittlePowerTime2 = FunctionIdDef.ActivityPowerRecoverTime;
    }
}
