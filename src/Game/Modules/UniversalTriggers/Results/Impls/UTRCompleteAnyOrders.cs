/*
 * Trigger result carrying the id of a completed order.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRCompleteAnyOrders : UniversalTriggerResult
    {
        public int OrderId;

        public override string ToString() {
            return $"OrderId: {OrderId}";
        }
    }
}
