/*
 * Trigger result carrying the id of a used worker.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRUseWorker : UniversalTriggerResult
    {
        public int WorkerId;

        public override string ToString() {
            return $"WorkerId: {WorkerId}";
        }
    }
}
