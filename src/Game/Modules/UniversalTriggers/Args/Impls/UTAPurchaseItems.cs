/*
 * Trigger argument holding a gift id that defaults to 0 when omitted. ToString prints it in
 * braces.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAPurchaseItems : UniversalTriggerArgs
    {
        public int GiftId;

        public UTAPurchaseItems(int giftId = 0) {
            GiftId = giftId;
        }

        public override string ToString() {
            return $"{{ GiftId: {GiftId} }}";
        }
    }
}
