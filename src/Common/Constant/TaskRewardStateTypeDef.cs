namespace Hotfix.Common.Constant
{
    /// <summary>
    /// State of a theme task reward, cast to int: not yet earned, earned and not yet received, and
    /// received.
    /// </summary>
    public enum TaskRewardStateTypeDef
    {
        Unclaimed = 0,
        UnReceived = 1,
        Received = 2,
    }
}
