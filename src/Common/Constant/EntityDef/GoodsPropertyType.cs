/*
 * Goods property keys numbered upward from 201, each unnumbered member taking the previous value
 * plus one. The three aliases at the end reuse existing numbers, so they name keys that already
 * exist rather than adding new ones.
 */
namespace Hotfix.Common.Constant
{
    public static partial class EntityDef
    {
    public enum GoodsPropertyType
    {
        /// <summary>
        /// Counting from here, Class is 202, WorkTime 215 and HasReward 259; inserting or removing
        /// a member shifts the value of every later one.
        /// </summary>
        GoodsId = 201,
        Class,
        Prefab,
        PrefabType,
        GoodsName,
        NextId,
        Resource,
        GoodType,
        IsCompose,
        Size,
        Exp,
        Gold,
        Ground,
        Decoration,
        WorkTime,
        StartWorkerTime,
        WorkCompleted,
        CanMove,
        CanRemove,
        UnlockGold,
        FellingTimes,
        FelledId,
        RemainingFellingTimes,
        MatureResource,
        HarvestableResource,
        HarvestableDrop,

        // 成熟时间
        MaturityTime,

        // 成熟计数
        MaturityTimes,
        HarvestExp,

        // 成熟计数起始
        MaturityStartTimes,
        HarvestTimes,
        GrowingResource,
        RemoveWitheredPower,
        WitheredDropPreview,
        WitheredDrop,
        RemoveWitheredTime,
        TreasureDrop,
        IsTipsNextGoods,
        QuickManWorkTime,
        QuickManIsWorking,
        Quantity,
        ClickTips,
        Activity,
        MineralResourcesLevel,
        MineralResourcesStage,
        CastleFoundationPlaceNumber,
        CastleRecvTime,
        CastleLevel,
        CastleExp,
        CastleRecvIntervalTime,
        OderId,
        OrderRecvTime,
        ExhibitionLevel,
        ExhibitionLastRecvTime,
        ExhibitionRecvInterval,

        LastMaintainTime,

        AutoDropped,

        WorkerFree,
        
        HasReward,
        // Other names of the keys above.
        PiD = GoodsId,
        ExhibitionCreateTime = ExhibitionLastRecvTime,
        ExhibitFinishTime = ExhibitionRecvInterval,
    }
    }
}
