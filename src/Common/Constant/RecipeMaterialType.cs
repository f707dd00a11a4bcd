/*
 * Recipe material states: Locked is 0, Normal is 1.
 */
namespace Hotfix.Common.Constant
{
    public enum RecipeMaterialType
    {
        Locked = 0,
        Normal = 1
    }
}
