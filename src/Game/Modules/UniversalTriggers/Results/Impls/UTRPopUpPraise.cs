/*
 * Trigger result carrying the id of a praise pop-up.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRPopUpPraise : UniversalTriggerResult
    {
        public int PraiseId;

        public override string ToString() {
            return $"PraiseId: {PraiseId}";
        }
    }
}
