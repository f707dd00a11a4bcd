/*
 * Trigger result describing a purchase by pay id, gift id, order numbers and product id. ToString
 * prints every field except GiftId.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRPurchase : UniversalTriggerResult
    {
        public int PayId;
        public int GiftId;
        public string OrderNumber;
        public string SdkOrderNumber;
        public string ProductId;
        
        public override string ToString() {
            return $"PayId:{PayId} OrderNumber:{OrderNumber} SdkOrderNumber:{SdkOrderNumber} ProductId:{ProductId}";
        }
    }
}
