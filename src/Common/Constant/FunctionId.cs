namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Function config ids: the ad switch and the exhibition's speed-up options.
    /// </summary>
    public static class FunctionId
    {
        public const int BasicAd = FunctionIdDef.DailyTaskAdOpen;
        public const int ExhibitionAdvEndless = 3009;
        // 1 lets an exhibition be sped up with diamonds.
        public const int ExhibitionByDaimond = 3006;
    }
}
