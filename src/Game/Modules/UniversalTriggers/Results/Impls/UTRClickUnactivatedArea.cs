/*
 * Trigger result carrying the id of an unactivated area that was clicked.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRClickUnactivatedArea : UniversalTriggerResult
    {
        public int AreaId;

        public override string ToString() {
            return $"AreaId: {AreaId}";
        }
    }
}
