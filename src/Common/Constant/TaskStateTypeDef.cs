namespace Hotfix.Common.Constant
{
    /// <summary>
    /// State of a theme task, cast to int: unfinished, completed (its reward to claim) and finished
    /// (claimed).
    /// </summary>
    public enum TaskStateTypeDef
    {
        // The values ThemeTaskInfo.State takes: 0 claimed, 1 completed, 2 unfinished.
        Finished = 0,
        Completed = 1,
        Unfinished = 2,
    }
}
