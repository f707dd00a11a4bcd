/*
 * Recharge shop kinds; Diamond, value 1, is the only one.
 */
namespace Hotfix.Common.Constant
{
    public enum RechargeShopType
    {
        Diamond = 1
    }
}
