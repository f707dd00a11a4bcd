/*
 * Shop item states 0 to 4, from AreaLocked to None.
 */
namespace Hotfix.Common.Constant
{
    public enum ShopItemStateType
    {
        AreaLocked = 0,
        NumLocked = 1,
        Normal = 2,
        Hide = 3,
        None = 4,
    }
}
