/*
 * View lifecycle states, implicitly numbered 0 to 3 in declared order.
 */
namespace Hotfix.Common.Constant
{
    public static partial class ViewDef
    {
    public enum ViewState
    {
        Loading,
        Activated,
        Opened,
        Closed,
    }
    }
}
