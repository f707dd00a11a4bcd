namespace Hotfix.Common.Constant
{
    /// <summary>
    /// State of a theme task reward, cast to int: not yet earned, earned and not yet received, and
    /// received.
    /// </summary>
    public enum TaskRewardStateTypeDef
    {
        // The values ThemeTaskRewardInfo.State takes: 0 claimed, 1 claimable, 2 not yet earned.
        Received = 0,
        UnReceived = 1,
        Unclaimed = 2,
    }
}
