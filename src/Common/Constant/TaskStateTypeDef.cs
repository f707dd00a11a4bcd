namespace Hotfix.Common.Constant
{
    /// <summary>
    /// State of a theme task, cast to int: unfinished, completed (its reward to claim) and finished
    /// (claimed).
    /// </summary>
    public enum TaskStateTypeDef
    {
        Unfinished = 0,
        Completed = 1,
        Finished = 2,
    }
}
