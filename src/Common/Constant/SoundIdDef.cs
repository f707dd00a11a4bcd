/*
 * Sound effect ids from 0 for None up to 36, covering UI, goods, currency, order, building and
 * task events. Every member carries an explicit value, so reordering the members changes no id.
 */
namespace Hotfix.Common.Constant
{
    public enum SoundIdDef
    {
        None = 0,
        UIConfirm = 1,
        UICancel = 2,
        GoodsClick = 3,
        GoodsDrag = 4,
        UIClick = 5,
        GoodsMerge = 6,
        GoldGot = 7,
        DiamondGot = 8,
        PowerGot = 9,
        GoldOrDiamondMerge = 10,
        GoldOrDiamondClick = 11,
        OpenBubble = 12,
        ElfDrag = 13,
        ElfLand = 14,
        UIOpen = 15,
        UIClose = 16,
        UIPageChange = 17,
        UIOpen2 = 18,
        PlaceOrder = 19,
        FinishOrder = 20,
        PickOrder = 21,
        ClickCookBook = 22,
        Building = 23,
        Fell = 24,
        Mining = 25,
        GoodsRemoveBegin = 26,
        GoodsRemoveEnd = 27,
        LevelUp = 28,
        GetMainTask = 29,
        FinishMainTask = 30,
        GoodsCanHarvest = 31,
        GoodsHarvest = 32,
        GoodsHarvest_2 = 33,
        /// <summary>
        /// Value 34 is skipped, so no member maps to it; GoodsHarvest_2 is 33.
        /// </summary>
        GoodsSuperMerge = 35,
        CivilizationUnlock = 36
    }
}
