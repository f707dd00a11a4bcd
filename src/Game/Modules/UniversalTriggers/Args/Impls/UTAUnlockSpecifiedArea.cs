/*
 * Trigger argument holding an area id that the constructor requires. ToString prints it in braces.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAUnlockSpecifiedArea : UniversalTriggerArgs
    {
        public int AreaId;

        public UTAUnlockSpecifiedArea(int areaId) {
            AreaId = areaId;
        }

        public override string ToString() {
            return $"{{ AreaId: {AreaId} }}";
        }
    }
}
