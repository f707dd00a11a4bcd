/*
 * Trigger result carrying the goods id of an opened box.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTROpenBox : UniversalTriggerResult
    {
        public int GoodsId;

        public override string ToString() {
            return $"GoodsId: {GoodsId}";
        }
    }
}
