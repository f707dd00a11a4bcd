namespace Hotfix.Game.Modules.TimeLimitGift;

/// <summary>
/// Values start at 1, so a default-initialised field holds 0, which names no class.
/// </summary>
public enum TimeLimitGiftClass
{
    //限时礼包
    TimeLimit = 1,

    //单次礼包
    OnceGift = 2,

    //活动礼包
    ActGift = 3,
}

public enum TimeLimitGiftType
{
    /// <summary>
    /// NoviceGift is 0, so a default-initialised field of this type reads as NoviceGift.
    /// </summary>
    NoviceGift = 0,//新手礼包

    ArtisanGift = 1,//工匠礼包

    IslandGift = 2,//岛屿礼包
}

/// <summary>
/// Each trigger reads key_1, and MergeTrigger also reads key_2, with the meaning given per member.
/// </summary>
public enum TimeLimitGiftTrigger
{
    LevelTrigger = 1,//人物等级达到指定级别时,触发.key_1

    MergeTrigger = 2,//合成指定物品达到指定数量时,触发.key_1 物品ID, key_2 物品数量

    PowerConsumeTrigger = 3,//体力消耗.key_1 触发级数

    AreaTrigger = 4,//解锁指定区域时,触发.key_1 场景ID

    DiamondConsumeTrigger = 5,//钻石消耗达到指定数量时,触发.key_1 消耗数量

    FirstAdSpirit = 6,//首次观看精灵广告.key_1 无

    BuildTrigger = 7,//建造指定的建筑物.key_1 建筑物ID

    OpenActType = 8,//开启活动时.key_1 活动类型

    FinishMainTask = 9,//完成主线任务时.key_1 完成的主线任务ID

    MoneyConsume = 10,//消耗金币时.key_1 数量

    CompleteOrder = 11,//完成订单时.key_1 完成的订单数量

    PowerConsume = 12,//消耗体力时.key_1 数量
}

/// <summary>
/// NotRepeatable excludes page configs that have already triggered when conditions are checked.
/// </summary>
public enum TriggerType
{
    Repeatable = 1,//业务判断是否可以重复触发

    NotRepeatable = 2,//判断触发条件时排除已触发的页面配置。
}

public enum TimeLimitInterface
{
    InterfaceA = 1,//直接弹出

    InterfaceB = 2,//红点

    InterfaceC = 3,//气泡
}

public enum TimeLimitGiftRewardType
{
    Diamond = 1,//钻石

    Gold = 2,//金币

    Goods = 3,//物品

    Power = 4,//体力

    ActivityPower = 5,//活动体力
}

/// <summary>
/// Open is 0, so an unset GiftState reads as Open.
/// </summary>
public enum GiftState
{
    Open = 0,        // 开启

    Waiting = 1,     // 等待时间
    
    Over = 2,        // 结束
}
