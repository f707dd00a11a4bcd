/*
 * View levels: Undefine 0, TopView 1, SubView 2.
 */
namespace Hotfix.Common.Constant
{
    public static partial class ViewDef
    {
    public enum ViewLevel
    {
        Undefine,
        TopView,    // 顶层界面
        SubView,    // 子界面，附在顶层界面上
    }
    }
}
