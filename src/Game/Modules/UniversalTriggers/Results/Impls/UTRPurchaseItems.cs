/*
 * Trigger result carrying the gift id of purchased items.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRPurchaseItems : UniversalTriggerResult
    {
        public int GiftId;

        public override string ToString() {
            return $"GiftId: {GiftId}";
        }
    }
}
