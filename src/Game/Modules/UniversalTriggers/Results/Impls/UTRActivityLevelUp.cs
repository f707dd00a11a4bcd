/*
 * Trigger result carrying an activity id and its new level, both shown by ToString.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRActivityLevelUp : UniversalTriggerResult
    {
        public int ActId;
        public int Level;

        public override string ToString() {
            return $"ActID: {ActId} Level: {Level}";
        }
    }
}
