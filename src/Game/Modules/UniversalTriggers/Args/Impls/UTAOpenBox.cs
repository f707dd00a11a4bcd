/*
 * Trigger argument holding the goods id of an opened box, defaulting to 0 when omitted.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAOpenBox : UniversalTriggerArgs
    {
        public int GoodsId;

        public UTAOpenBox(int goodsId = 0) {
            GoodsId = goodsId;
        }

        public override string ToString() {
            return $"{{ GoodsId: {GoodsId} }}";
        }
    }
}
