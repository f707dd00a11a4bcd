/*
 * Trigger argument holding a goods id that defaults to 0 when the constructor gets no value.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAAddGoods : UniversalTriggerArgs
    {
        public int GoodId;

        public UTAAddGoods(int goodId = 0) {
            GoodId = goodId;
        }

        public override string ToString() {
            return $"{{ ResourceType: {GoodId} }}";
        }
    }
}
