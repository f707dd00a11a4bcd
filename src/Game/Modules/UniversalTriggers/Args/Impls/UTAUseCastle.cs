/*
 * Trigger argument holding a goods id for a castle, defaulting to 0 when omitted.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAUseCastle : UniversalTriggerArgs
    {
        public int GoodsId;

        public UTAUseCastle(int goodsId = 0) {
            GoodsId = goodsId;
        }

        public override string ToString() {
            return $"{{ GoodsId: {GoodsId} }}";
        }
    }
}
