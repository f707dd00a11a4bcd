/*
 * View component kinds: Undefined 0, then SubView, GameObject and Component.
 */
namespace Hotfix.Common.Constant
{
    public static partial class ViewDef
    {
    public enum ComponentType
    {
        Undefined = 0,

        SubView = 1,
        GameObject = 2,
        Component = 3,
    }
    }
}
