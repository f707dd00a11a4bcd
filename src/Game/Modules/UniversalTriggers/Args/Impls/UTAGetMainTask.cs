/*
 * Trigger argument holding a main task id that defaults to 0. ToString prints it in braces.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAGetMainTask : UniversalTriggerArgs
    {
        public int TaskId;

        public UTAGetMainTask(int taskId = 0) {
            TaskId = taskId;
        }

        public override string ToString() {
            return $"{{ TaskId: {TaskId} }}";
        }
    }
}
