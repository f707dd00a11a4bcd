/*
 * Trigger result carrying the id of an area that was moved to and activated.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRMoveAndActiveArea : UniversalTriggerResult
    {
        public int AreaId;

        public override string ToString() {
            return $"AreaId: {AreaId}";
        }
    }
}
