/*
 * Trigger result carrying the goods id before and after a build completes. ToString prints both.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRCompleteBuildGoods : UniversalTriggerResult
    {
        public int FromGoodsId;
        public int ToGoodsId;

        public override string ToString() {
            return $"FromGoodsId: {FromGoodsId}, ToGoodsId: {ToGoodsId}";
        }
    }
}
