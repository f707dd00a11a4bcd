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
        // Names the daily tasks use: a task runs, finishes with its reward to get, and is got.
        Running = UnClaimable,
        FinishAndCanGet = Available,
        TaskFinish = Available,
        Get = Received,
        TaskReceived = Received,
    }
}
