
namespace Hotfix.Game.Modules.Task;

/// <summary>
/// Explicit int values suggest these kinds are matched by number against configuration or stored
/// data, so renumbering would change which trigger a value means.
/// </summary>
public enum TaskTriggerType : int
{
    NewGoods = 1,
    FinishTask = 2,
    GuideEnd = 3,
    NewArea = 4,
    Level = 5,
    Merge = 6,
}

/// <summary>
/// Each kind reads its own arguments, listed in the trailing notes; FinishAllTasks takes none
/// there, and Register completes with no arguments.
/// </summary>
public enum TaskType : int
{
    MergeGoods = 1, //合并提交 T1（需要传入 合成商品Id） --合成任意1个指定编号的商品(物品之间合成(工具之间合成))
    Merge5Goods = 2, //合并提交 T2（需要传入 合成商品Id,数量） --合并N次指定编号的商品
    FinishOrder = 3, //完成订单 T3（需要传入 订单id,数量） --完成N个订单
    ShopType = 4, //打开商店 T4（需要传入 商店类型,数量） --打开N次指定商店
    UseCoin = 5, //购买 架子相关和金币 T5（需要传入 数量） --开启N个架子
    /// <summary>
    /// This is the only kind with no argument note.
    /// </summary>
    FinishAllTasks = 6,
    ClearMist = 7, //清迷雾 T7（需要传入 迷雾障碍物类型,id） --清除任意迷雾物品
    Felling = 8, //砍树 T8（需要传入 伐木场id,数量） --在蒲公英伐木场砍树N次
    OpenBox = 9, //开宝箱 T9（需要传入 宝箱物品Id,数量） --开启N个礼物箱
    CollectGoods = 10, //领取 T10（需要传入 挖掘产出单位的物品Id,数量）--收取N个decomposerId产出的单位物品

    GoblinType = 11, //送走小妖精 T11（需要传入 数量） --送走N个小妖精
    UnLockGoods = 12, //传知之石 T12（需要传入 数量） --解锁N个传知之石

    UseCastle = 13, //造城堡 T13（需要传入 城堡编号 数量） --建造N次城堡

    FellingTree = 14, //制作快捷铲子 T14（需要传入 快捷铲子编号） --制作指定快捷铲子编号N次

    UseDiamond = 15, //造建筑（钻石） T15（需要传入 城建设施编号 数量） --建造N次钻石消耗的城堡

    BuildingGoods = 16, //建造 T16（需要传入 城建设施编号 数量）--建造N次城建设施编号

    AddGoods = 17, //放置 T17（需要传入 物品编号 数量）--放置N个物品编号

    GoodsDig = 18, //挖掘(含箱子消除) T18（需要传入 物品编号 数量）--挖掘N次物品编号

    SceneLevel = 19, //实景数 T19（需要传入 场景id 数量） --在场景Id达到N个实景数

    PowerConsume = 20, //消耗体力 T20（需要传入 体力id 数量） --消耗N个体力

    Register = 21, //注册成功 T21（直接完成）
}
