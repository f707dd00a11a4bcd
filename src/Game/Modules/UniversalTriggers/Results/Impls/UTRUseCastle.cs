/*
 * Trigger result carrying the goods id of a used castle.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRUseCastle : UniversalTriggerResult
    {
        public int GoodsId;

        public override string ToString() {
            return $"GoodsId: {GoodsId}";
        }
    }
}
