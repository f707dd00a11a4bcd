/*
 * Trigger argument holding an activity id, printed by ToString as "ActId is n".
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAActivityOver : UniversalTriggerArgs
    {
        public int ActId;

        public UTAActivityOver(int actId) {
            ActId = actId;
        }

        public override string ToString() {
            return $"ActId is {ActId}";
        }
    }
}
