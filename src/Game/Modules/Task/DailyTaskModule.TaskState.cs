namespace Hotfix.Game.Modules.Task
{
    public partial class DailyTaskModule
    {
        /// <summary>
        /// Daily task states as TaskInfo.State stores them (ints, the numbers of the TaskState
        /// enum): a task runs, is finished with its reward to get, and is got.
        /// </summary>
        private static class TaskState
        {
            public const int Running = (int)global::Hotfix.Game.Modules.Task.TaskState.UnClaimable;
            public const int FinishAndCanGet = (int)global::Hotfix.Game.Modules.Task.TaskState.Available;
            public const int Get = (int)global::Hotfix.Game.Modules.Task.TaskState.Received;
        }
    }
}
