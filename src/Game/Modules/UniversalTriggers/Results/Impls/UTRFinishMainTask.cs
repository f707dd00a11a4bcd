/*
 * Trigger result carrying the id of a finished main task.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRFinishMainTask : UniversalTriggerResult
    {
        public int TaskId;

        public override string ToString() {
            return $"TaskId {TaskId}";
        }
    }
}
