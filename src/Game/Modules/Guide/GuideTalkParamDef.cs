/*
 * Guide talk parameter kinds; Goods, value 1, is the only one.
 */
namespace Hotfix.Game.Modules.Guide
{
    public enum GuideTalkParamDef
    {
        Goods = 1
    }
}
