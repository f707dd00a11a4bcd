namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Function config ids, cast to int, of the task reward dialog: the ad switch and the level from
    /// which the reward can be doubled; GuideLevel is the scene level up to which the guide runs.
    /// </summary>
    public enum ConstantDef
    {
        Key_OpenAdvert = FunctionIdDef.DailyTaskAdOpen,
        Key_TaskRewardDouble = FunctionIdDef.DoubleTaskRewardLevel,
        GuideLevel = 3,
        ShowRewardedAdSuccess = AdResult.Success,
        ShowRewardedAdNoAd = AdResult.NoAd,
    }
}
