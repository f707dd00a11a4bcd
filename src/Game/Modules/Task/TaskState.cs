namespace Hotfix.Game.Modules.Task
{
    /// <summary>
    /// Received is 0, so a default task reads as received.
    /// </summary>
    public enum TaskState
    {
        Received = 0,
        Available = 1,
        UnClaimable = 2,
        // Names the daily task items use: a finished task has its reward to get; a received one
        // has been got.
        TaskFinish = Available,
        TaskReceived = Received,
    }
}
