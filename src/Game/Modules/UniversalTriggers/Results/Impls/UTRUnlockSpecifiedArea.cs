/*
 * Trigger result carrying the id of a specified unlocked area.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRUnlockSpecifiedArea : UniversalTriggerResult
    {
        public int AreaId;

        public override string ToString() {
            return $"AreaId: {AreaId}";
        }
    }
}
