/*
 * Trigger argument holding an area id, set by the constructor and printed as { AreaId: n }.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAActiveSpecifiedArea : UniversalTriggerArgs
    {
        public int AreaId;

        public UTAActiveSpecifiedArea(int areaId) {
            AreaId = areaId;
        }

        public override string ToString() {
            return $"{{ AreaId: {AreaId} }}";
        }
    }
}
