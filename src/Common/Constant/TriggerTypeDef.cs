namespace Hotfix.Common.Constant
{
    /// <summary>
    /// 触发器类型
    /// </summary>
    public enum TriggerTypeDef
    {
        /// <summary>
        /// 场景升级 level
        /// </summary>
        SceneLevelUp = 0,
        
        /// <summary>
        /// 获得指定物品 goodsId
        /// </summary>
        GetNewGoods = 1,
        
        /// <summary>
        /// 资源增加 resourceType
        /// </summary>
        AddResource = 2,
        
        /// <summary>
        /// 资源消耗 resourceType
        /// </summary>
        ConsumeResource = 3,
        
        /// <summary>
        /// 剩余指定资源小于
        /// </summary>
        ResourceLessThan = 4,
        
        /// <summary>
        /// 解锁指定区域 areaId
        /// </summary>
        UnlockSpecifiedArea = 5,
        
        /// <summary>
        /// 解锁任意区域
        /// </summary>
        UnlockAnyArea = 6,
        
        /// <summary>
        /// 激活指定区域 areaId
        /// </summary>
        ActiveSpecifiedArea = 7,
        
        /// <summary>
        /// 激活任意区域
        /// </summary>
        ActiveAnyArea = 8,
        
        /// <summary>
        /// 激活指定区域 move + areaId
        /// </summary>
        MoveAndActiveArea = 9,
        
        /// <summary>
        /// 物品合成 goodsId
        /// </summary>
        MergeGoods = 10,
        
        /// <summary>
        /// (5个)物品合成 goodsId
        /// </summary>
        Merge5Goods = 11,
        
        /// <summary>
        /// 完成任意订单(需要从任务中获取对应物品) num
        /// </summary>
        CompleteAnyOrders = 12,
        
        /// <summary>
        /// 购买商品 goodsClass
        /// </summary>
        PurchaseItems = 13,
        
        /// <summary>
        /// 打开物品 Box&BoWorkerujiXiao
        /// </summary>
        OpenBox = 14,
        
        /// <summary>
        /// 收获物品
        /// </summary>
        HarvestGoods = 15,
        
        /// <summary>
        /// 使用城堡
        /// </summary>
        UseCastle = 16,
        
        /// <summary>
        /// 使用工作间
        /// </summary>
        UseWorker = 17,
        
        /// <summary>
        /// 砍伐指定物品
        /// </summary>
        FellingResourceTree = 18,
        
        /// <summary>
        /// 完成指定物品采集
        /// </summary>
        FinishResourceTree = 19,
        
        /// <summary>
        /// 活动关卡升级
        /// </summary>
        ActivityLevelUp = 20,
        
        /// <summary>
        /// 料理关卡升级
        /// </summary>
        CookingLevelUp = 21,
        
        /// <summary>
        /// 打开指定活动
        /// </summary>
        OpenActivity = 22,
        
        /// <summary>
        /// 接取新主线任务
        /// </summary>
        GetMainTask = 23,
        
        /// <summary>
        /// 完成主线任务
        /// </summary>
        FinishMainTask = 24,
        
        /// <summary>
        /// 打开写入完整的材料收集表后触发
        /// </summary>
        CollectMaterials = 25,
        
        /// <summary>
        /// 打开写入完整的资源收集表后触发
        /// </summary>
        CollectResources = 26,
        
        /// <summary>
        /// 订单物品建造完成
        /// </summary>
        CompleteBuildGoods = 27,
        
        /// <summary>
        /// 生成物品
        /// </summary>
        AddGoods = 28,
        
        /// <summary>
        /// 挖掘一次
        /// </summary>
        GoodsDigOnce = 29,
        
        /// <summary>
        /// 完成指定步骤
        /// </summary>
        CompleteGuideGroup = 30,
        
        /// <summary>
        /// 引导结束
        /// </summary>
        RunGuideGroup = 31,
        
        /// <summary>
        /// 生成物品播放特效
        /// </summary>
        PlayAddGoodsAnimation = 32,
        
        /// <summary>
        /// 强制弹五星评价
        /// </summary>
        PopUpPraise = 33,
        
        /// <summary>
        /// 进入场景后
        /// </summary>
        AfterEnterScene = 34,
        
        /// <summary>
        /// 活动结束
        /// </summary>
        ActivityOver = 35,
        
        /// <summary>
        /// 商店购买物品
        /// </summary>
        Purchase = 36,
        
        /// <summary>
        /// 点击未解锁区域的解锁按钮时
        /// </summary>
        ClickUnactivatedArea = 37,
        
        /// <summary>
        /// 玩家账号注册
        /// </summary>
        Register = 38
    }
}
