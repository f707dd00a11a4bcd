/*
 * Guide step kinds numbered 1 to 8, from dragging goods to merge through clicking goods.
 */
namespace Hotfix.Game.Modules.Guide
{
    public enum GuideTypeDef
    {
        DragGoodsToMerge = 1,
        DialogueGuide = 2,
        EnterPlot = 3,
        ButtonClick = 4,
        LockGrid = 5,
        CollectGoods = 6,
        ClickAny = 7,
        ClickGoods = 8
    }
}
