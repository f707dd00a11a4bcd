/*
 * Dynamic drop kinds: the hundreds digit picks tree, box or package, and the units digit runs 1 to
 * 3.
 */
namespace Hotfix.Common.Utils
{
    public enum DynamicDropType
    {
        Tree1 = 101,
        Tree2 = 102,
        Tree3 = 103,
        Box1 = 201,
        Box2 = 202,
        Box3 = 203,
        Package1 = 301,
        Package2 = 302,
        Package3 = 303
    }
}
