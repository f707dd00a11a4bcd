/*
 * Guide finish triggers for goods merge, collect and click, numbered 1 to 3.
 */
namespace Hotfix.Game.Modules.Guide
{
    public enum GuideFinishTriggerDef
    {
        GoodsMergeSuccess = 1,
        GoodsCollectSuccess = 2,
        GoodsClickSuccess = 3
    }
}
