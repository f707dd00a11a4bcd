/*
 * Drop probability modes: Absolute is 1, Relative is 2.
 */
namespace Hotfix.Common.Constant
{
    public static partial class ViewDef
    {
    public enum DropProbabilityType
    {
        // 绝对
        Absolute = 1,
        Relative = 2,
    }
    }
}
