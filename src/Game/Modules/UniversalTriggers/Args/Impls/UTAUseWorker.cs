/*
 * Trigger argument holding a worker id that defaults to 0. ToString prints it without braces.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAUseWorker : UniversalTriggerArgs
    {
        public int WorkerId;

        public UTAUseWorker(int workerId = 0) {
            WorkerId = workerId;
        }

        public override string ToString() {
            return $"WorkerId: {WorkerId}";
        }
    }
}
