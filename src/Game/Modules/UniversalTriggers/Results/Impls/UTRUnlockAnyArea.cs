/*
 * Trigger result carrying the id of an unlocked area.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRUnlockAnyArea : UniversalTriggerResult
    {
        public int AreaId;

        public override string ToString() {
            return $"AreaId: {AreaId}";
        }
    }
}
