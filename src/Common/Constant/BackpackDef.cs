namespace Hotfix.Common.Constant
{
    /// <summary>
    /// 登录方式
    /// </summary>
    public enum CLoginWay
    {
        /// <summary>
        /// GUEST is 0. Each later entry takes the previous value plus one, so inserting an entry in
        /// the middle renumbers everything after it.
        /// </summary>
        GUEST = 0,
        FACEBOOK,
        APPLE,
        TAPTAP,
        HUAWEI,
        OPPO,
        VIVO,
        APPLECN,
        XIAOMI,
        MEIZU,
        YYB,
        UWP,
        MG,
        QUICK,
        QUICKHW_OPPO,
        QUICKHW_VIVO,
        QUICKHW_XIAOMI,
        QUICKHW_ONESTORE,
        // No login way chosen yet.
        UNDEFINED = -1,
    }

    /// <summary>
    /// Starts at 1, so 0 is not a defined gift type.
    /// </summary>
    public enum CommGiftType
    {
        GrowFund = 1, //基金
    }

    /// <summary>
    /// 模块ID定义
    /// </summary>
    public static class FunctionIdDef
    {
        /// <summary>
        /// 能量恢复时间间隔模块ID
        /// </summary>
        public const int PowerRecoverTime = 1;

        /// <summary>
        /// 活动能量恢复时间间隔模块ID
        /// </summary>
        public const int ActivityPowerRecoverTime = 68;

        /// <summary>
        /// 能量广告恢复倒计时模块ID
        /// </summary>
        public const int PowerAdRecoveryCountdown = 3;
        
        /// <summary>
        /// 活动能量广告恢复倒计时模块ID
        /// </summary>
        public const int ActivityPowerAdRecoveryCountdown = 70;

        /// <summary>
        /// 能量广告恢复数值模块ID
        /// </summary>
        public const int PowerAdRecoveryValue = 7;

        /// <summary>
        /// 自由建造倒计时时间模块ID
        /// </summary>
        public const int BuildFreelyTime = 14;

        /// <summary>
        /// 快速制作工匠单个材料价格模块ID
        /// </summary>
        public const int SingleMaterialPrice = 16;

        /// <summary>
        /// 快速制作工匠工作时间模块ID
        /// </summary>
        public const int QuickCraftsMenWorkTime = 26;

        /// <summary>
        /// 钻石兑换时间模块ID
        /// </summary>
        public const int DiamondExchangeTime = 15;

        /// <summary>
        /// 订单数量上限模块ID
        /// </summary>
        public const int OrderMaxNumber = 22;

        /// <summary>
        /// 快速刷新商城消耗钻石模块ID
        /// </summary>
        public const int ShopRefreshDiamondCost = 24;

        /// <summary>
        /// 钻石兑换金币模块ID
        /// </summary>
        public const int DiamondExchangeCoin = 27;

        /// <summary>
        /// 客人订单冷却倒计时模块ID
        /// </summary>
        public const int CharacterOrderCoolDownTime = 20;

        /// <summary>
        /// 订单冷却倒计时模块ID
        /// </summary>
        public const int OrderCoolDownTime = 21;

        /// <summary>
        /// 精灵出现时间间隔模块ID
        /// </summary>
        public const int SpiritAppearInterval = 38;

        /// <summary>
        /// 精灵蝙蝠总次数模块ID
        /// </summary>
        public const int SpiritBatTotalTimes = 37;

        /// <summary>
        /// 精灵每次出现数量模块ID
        /// </summary>
        public const int SpiritAppearCount = 39;

        /// <summary>
        /// 下一批精灵模块ID
        /// </summary>
        public const int NextBatSpiritInterval = 40;
        
        /// <summary>
        /// 活动消耗模块ID
        /// </summary>
        public const int ActivityCost = 33;

        /// <summary>
        /// 商城刷新时间模块ID
        /// </summary>
        public const int ShopRefreshTime = 23;

        /// <summary>
        /// 每日任务时间模块ID
        /// </summary>
        public const int DailyTaskTime = 44;

        /// <summary>
        /// 钻石购买界面刷新时间模块ID
        /// </summary>
        public const int ManualShopRefreshTime = 31;

        /// <summary>
        /// 刮刮乐消失的时间模块ID
        /// </summary>
        public const int ScratcherDisappearTime = 30;

        /// <summary>
        /// 刮刮乐刷新时间模块ID
        /// </summary>
        public const int ScratcherRefreshTime = 29;

        /// <summary>
        /// 刮刮乐体力恢复上限值模块ID
        /// </summary>
        public const int MaxScratcherPower = 28;

        /// <summary>
        /// 刮刮乐次数购买上限（月）模块ID
        /// </summary>
        public const int MaxPurchaseTimes = 45;

        /// <summary>
        /// 金币体力兑换比例模块ID
        /// </summary>
        public const int GoldToPower = 32;

        /// <summary>
        /// 建筑配方普通权重模块ID。
        /// <para>settings.module_id = 48。放置道具后，与 settings.module_id = 49 的道具共存（新增或取消放置该道具）时，会覆盖该权重值，并按换算公式重新计算进阶比例。</para>
        /// </summary>
        public const int NormalRecipeDefaultWeight = 48;

        /// <summary>
        /// 建筑配方高级权重模块ID。
        /// <para>settings.module_id = 49。放置道具后，与 settings.module_id = 48 的道具共存（新增或取消放置该道具）时，会覆盖该权重值，并按换算公式重新计算进阶比例。</para>
        /// </summary>
        public const int AdvanceRecipeDefaultWeight = 49;

        /// <summary>
        /// 每日任务开启等级模块ID
        /// </summary>
        public const int DailyTaskAppearLevel = 51;

        /// <summary>
        /// 解锁工人等级模块ID
        /// </summary>
        public const int WorkerUnlockLevel = 52;

        /// <summary>
        /// 建造建筑广告加速模块ID
        /// </summary>
        public const int BuildAdSpeedUp = 53;

        /// <summary>
        /// 建造广达完成建筑(ID:54)设置显示广告的结构建造剩余秒数模块ID
        /// </summary>
        public const int BuildShowAdMinSecond = 54;

        /// <summary>
        /// 建造广达完成建筑(ID:54)设置设置该秒数后,保证此秒数时不显示广告结构模块ID
        /// </summary>
        public const int BuildHideAdSecond = 55;

        /// <summary>
        /// 建造广达完成建筑(ID:54)设置每天最大观看次数模块ID
        /// </summary>
        public const int BuildTodayAdCount = 56;

        /// <summary>
        /// 建造广达完成建筑(ID:54)设置广告使用后下一次恢复的间隔时间模块ID
        /// </summary>
        public const int BuildAdRecoveryCountdown = 57;

        /// <summary>
        /// 体力增加广告点击开放等级模块ID
        /// </summary>
        public const int PowerAdLevelLimit = 58;

        /// <summary>
        /// 体力广告每日次数模块ID
        /// </summary>
        public const int PowerTodayAdCount = 59;

        /// <summary>
        /// 活动体力广告每日次数模块ID
        /// </summary>
        public const int ActivityPowerTodayAdCount = 69;

        /// <summary>
        /// 精灵开放等级模块ID
        /// </summary>
        public const int SpiritOccLevel = 41;

        /// <summary>
        /// 主线任务顶部栏读取的任务ID模块ID
        /// </summary>
        public const int TaskTopId = 64;

        /// <summary>
        /// 主城解锁小岛对应的解锁区域ID模块ID
        /// </summary>
        public const int MainSceneViceIslandSpiritUnlockArea = 65;

        /// <summary>
        /// 【工匠活动】工匠效率改变值模块ID
        /// </summary>
        public const int CraftsmanActivityReduce = 66;

        /// <summary>
        /// 【种子活动】种子活动奖励模块ID
        /// -viceisland1_5_activity
        /// -五一活动
        /// </summary>
        public const int CropActivityReward = 67;

        /// <summary>
        /// 每日特惠上次完成使用钻石购买间及间隔时间（秒）
        /// </summary>
        public const int DailyGiftInterval = 71;

        /// <summary>
        /// 每日特惠全部购买完毕后, 间隔多少秒再重新刷新
        /// </summary>
        public const int DailyGiftPurchaseInterval = 72;

        /// <summary>
        /// 第二次出现倒计时商城的间隔时间（秒）
        /// </summary>
        public const int TimeLimitGiftTriggerCD = 75;

        /// <summary>
        /// 每日错误合成次数上限
        /// </summary>
        public const int MaxBadMergeCount = 76;

        /// <summary>
        /// 漂流瓶广告间隔
        /// </summary>
        public const int AdBottleCountdown = 77;

        /// <summary>
        /// 漂流瓶广告奖励
        /// </summary>
        public const int AdBottleReward = 78;

        /// <summary>
        /// 摆放物品广告cd
        /// </summary>
        public const int AdGoodsCountdown = 79;

        /// <summary>
        /// 摆放物品广告领取数
        /// </summary>
        public const int AdAddMatrial = 80;

        /// <summary>
        /// 每日广告cd
        /// </summary>
        public const int DailyAdInterval = 82;

        /// <summary>
        /// 一天可以点击广告的最大次数
        /// </summary>
        public const int BottleAdOneDay = 83;

        /// <summary>
        /// 刮刮乐首次奖励体力(无法被商城修改)
        /// </summary>
        public const int FirstScratcherPower = 84;

        /// <summary>
        /// 养护活动最大分数模块ID
        /// </summary>
        public const int MaintainScoreMax = 1001;

        /// <summary>
        /// 养护活动奖励模块ID
        /// </summary>
        public const int MaintainScoreReward = 1002;

        /// <summary>
        /// 养护活动开启间隔模块ID
        /// </summary>
        public const int MaintainArtInterval = 1003;

        /// <summary>
        /// 养护活动对应的道具Id模块ID
        /// </summary>
        public const int MaintainMaterialId = 1004;

        /// <summary>
        /// 养护活动道具可以增加的分数模块ID
        /// </summary>
        public const int MaintainAddScore = 1005;

        /// <summary>
        /// 养护活动每日最大开启次数模块ID
        /// </summary>
        public const int MaintainMaxNumber = 1006;

        
        /// <summary>
        /// 神秘小岛精灵开放等级模块ID
        /// </summary>
        public const int MysterySpiritOccLevel = 1007;

        /// <summary>
        /// 神秘小岛精灵掉落宝箱Id模块ID
        /// </summary>
        public const int MysterySpiritDropBoxId = 1008;
        
        /// <summary>
        /// 神秘小岛精灵掉落宝箱对应等级模块ID
        /// </summary>
        public const int MysterySpiritDropBoxLevel = 1009;

        /// <summary>
        /// 神秘小岛精灵掉落宝箱范围模块ID
        /// </summary>
        public const int MysterySpiritDropBoxRange = 1010;
        
        /// <summary>
        /// 神秘小岛精灵批次限制模块ID
        /// </summary>
        public const int MysterySpiritBatchLimit = 1011;
       
        /// <summary>
        /// 货币符号
        /// </summary>
        public const int CurrencySymbol = 2000;

        /// <summary>
        /// 使用价格@1.99@打开岛屿购买界面
        /// </summary>
        public const int IslandBuyUseMoney = 2001;

        /// <summary>
        /// 工人购买功能开关
        /// </summary>
        public const int WorkerBuyEnable = 2002;

        /// <summary>
        /// 金币商城购买功能开关
        /// </summary>
        public const int CoinShopBuyEnable = 2003;

        /// <summary>
        /// 礼物商品购买功能开关
        /// </summary>
        public const int PackGiftBuyEnable = 2004;

        /// <summary>
        /// 每日广告功能开关
        /// </summary>
        public const int DailyAdEnable = 2005;

        /// <summary>
        /// 每日漂流瓶功能开关
        /// </summary>
        public const int DailyPiaoliuEnable = 2006;

        /// <summary>
        /// 广告获取物品开关
        /// </summary>
        public const int AdGetGoodsOpen = 2007;

        /// <summary>
        /// 建造广达完成建筑
        /// </summary>
        public const int BuildAdOpen = 2008;

        /// <summary>
        /// 资源点
        /// </summary>
        public const int GoodBtnOpen = 2009;

        /// <summary>
        /// 每天最大可观看次数
        /// </summary>
        public const int CastleAdOneDay = 2010;

        /// <summary>
        /// 广告倒计时
        /// </summary>
        public const int CastleAdCountdown = 2011;

        /// <summary>
        /// 每天最大可观看次数
        /// </summary>
        public const int ExhibitAdOneDay = 2012;

        /// <summary>
        /// 广告倒计时
        /// </summary>
        public const int ExhibitAdCountdown = 2013;

        /// <summary>
        /// 每天最大可观看次数
        /// </summary>
        public const int MaterialAdOneDay = 2014;

        /// <summary>
        /// 广告倒计时
        /// </summary>
        public const int MaterialAdCountdown = 2015;

        /// <summary>
        /// 每天最大可观看次数
        /// </summary>
        public const int ShopAdOneDay = 2016;

        /// <summary>
        /// 广告倒计时
        /// </summary>
        public const int ShopAdCountdown = 2017;

        /// <summary>
        /// 购买成长基金是否需要元宝
        /// </summary>
        public const int IsGrowFundBuyUseMoney = 2018;

        /// <summary>
        /// 每日任务是否开启广告
        /// </summary>
        public const int DailyTaskAdOpen = 2019;

        /// <summary>
        /// 是否开启无广告活动页面
        /// </summary>
        public const int ISNoAdsPanelOpen = 2020;

        /// <summary>
        /// 主场景到达指定场景开启大地图
        /// </summary>
        public const int ShowCameraSceneLevel = 2021;

        /// <summary>
        /// 小岛长期任务是否开启
        /// </summary>
        public const int IsGameTaskOpen = 2022;

        /// <summary>
        /// 小岛长期任务触发等级
        /// </summary>
        public const int IsGameTaskTriggerLevel = 2023;
        
        /// <summary>
        /// 小岛长期任务入口图标
        /// </summary>
        public const int GameTaskIcon = 2024;
        
        /// <summary>
        /// 完成指定等级的订单可以锁注
        /// </summary>
        public const int DoubleOrderLevel = 2025;
        
        /// <summary>
        /// 刮刮乐广告开关
        /// </summary>
        public const int ScratcherAdOpen = 2026;

        /// <summary>
        /// 邮件任务双倍奖励
        /// </summary>
        public const int DoubleTaskRewardLevel = 2027;
        
        /// <summary>
        /// 邮件升级双倍奖励
        /// </summary>
        public const int DoubleLevelUpRewardLevel = 2028;

        /// <summary>
        /// Praise (store review) prompt switch: 1 lets the praise module ask for a review.
        /// </summary>
        public const int Comment = 3004;
        
    }

    /// <summary>
    /// 物体在背包的显示内容类型
    /// </summary>
    public enum GoodsContentType
    {
        /// <summary>
        /// Implicit numbering: Spine = 1, Empty = 2.
        /// </summary>
        Image = 0, //图片
        Spine, //动画
        Empty, // 置空
    }

    public enum GoodsMaterialType
    {
        Normal = 0,
        Locked,
        Unactivated,
        NotBuilt,
        // A gray (not yet built) building.
        Gray = NotBuilt,
    }

    public enum GoodsState
    {
        Normal = 0,
        Locked,
        Unactivated,
        // Other names of a goods in play.
        Default = Normal,
        Activated = Normal,
        Using = Normal,
        Unlocked = Normal,
    }

    /// <summary>
    /// Values are explicit and have gaps: 22 and 23 are unused, and Empty is 99. New types need a
    /// value that is not already taken.
    /// </summary>
    public enum GoodsTypeDef
    {
        CharacterComposite = 1, //人物合成
        Build = 2, //建造
        Castle = 3, //城堡
        FruitTrees = 4, // 果实树
        Material = 5, //合成材料
        ResourcesTree = 6, //资源树
        Potted = 7, //盆栽
        TreasureBox = 8, //宝箱
        MagicWand = 9, //魔杖
        GoldCoin = 10, //金币
        Diamond = 11, //钻石
        UniversalCrystal = 12, //万能水晶
        Craftsman = 13, //工匠
        Ore = 14, //矿物
        CookBook = 15, //食谱
        SeedsPackage = 16, //种子包
        GrayBuilding = 17, //灰色建筑
        MineralResBuilding = 18, //矿物资源建筑
        Foundation = 19, // 基底
        Character = 20, //馆内关闭状态的角色
        ExpBook = 21, // 大吉祥物经验书
        Exhibition = 24, //展馆
        ExhibitionActiveGoods = 25, //展览活动道具
        MaintainItem = 26, //养护活动道具
        UnlimitedPower = 27, // 无限体力
        UniversalCrystalParts = 28, //万能水晶碎片
        Power = 29, // 体力
        Advertise = 30, //广告
        CastleExp = 31, // 城堡经验代币
        HeroExp = 32, //大吉祥物经验
        Empty = 99,
        Building = Build,
        Mineral = Ore,
        UnlimitedTime = UnlimitedPower,
        Church = 33,
        Warehouse = 34,
        DiamondChest = 35,
        GoldCoinChest = 36,
        Fork = 37,
        Stairs = 38,
        Star = 39,
        ThemeTree = 40,
        Ticket = 41,
    }

    public enum LoadingType
    {
        /// <summary>
        /// Explicit values rise from 0 to Finish = 100. Order comparisons rely on this ascending
        /// order.
        /// </summary>
        None = 0,
        Prefab = 25,
        Effects = 50,
        Goods = 80,
        Fog = 90,
        Finish = 100,
    }

    public enum MusicIdDef
    {
        None = 0,
        Login = 1,
        Home = 2,
        Mystery = 3,
        Pirate = 4,
    }

    /// <summary>
    /// Build through Friend share names with NpcPropertyType, but the values differ (1 to 8 here,
    /// 101 to 106 there). Casting between the two enums does not carry meaning.
    /// </summary>
    public enum NpcAttributeType
    {
        Build = 1, // 施工
        Felling = 2, //伐木
        Plant = 3, //种植
        Cooking = 4, //普通料理
        PremiumCooking = 5, //	高级料理
        CookingCount = 6, //制作	总体料理速度
        Combat = 7, //战斗
        Friend = 8, // 亲和
    }

    public static class NpcId
    {
        public const int YiShiTaEr = 10002;
    }

    public enum NpcPropertyType
    {
        /// <summary>
        /// Id, Exp and Level (98 to 100) sit just below the skill properties, which start at 101.
        /// </summary>
        Id = 98, //ID
        Exp = 99, //经验
        Level = 100, // 等级
        Build = 101, // 施工
        Cooking = 102, // 料理
        Felling = 103, // 伐木
        Plant = 104, // 种植
        Combat = 105, // 战斗
        Friend = 106, // 亲和
    }

    public static class NpcType
    {
        public const int PropertyNpc = 1; //属性Npc
        public const int NormalNpc = 2; //非属性Npc
    }

    /// <summary>
    /// 1000-range codes are payment-flow errors; 2000-range codes come from the in-app purchase
    /// layer. None = 0 means success.
    /// </summary>
    public enum PayErrorDef
    {
        None = 0,
        Unknown = 1000, // 发生未知错误
        CreateOrderFailed = 1001, // 创建订单失败
        PayPlatformSettingError = 1002, // 充值平台配置错误
        PurchaseProcessing = 1003, // 充值中
        PayConfigNotFound = 1004, // 充值配置未找到
        UploadOrderPaidFailed = 1005, // 上报已支付订单失败
        ServerDataError = 1006, // 服务端数据错误
        ShipFailed = 1007, // 支付完成但充值奖励发放失败
        UploadOrderShippedFailed = 1008, // 上报已发货订单失败
        IAP_Error = 2000, // IAP通用错误
        IAP_NotInitialized = 2001, // IAP未初始化
        IAP_NoProduct = 2002, // IAP商品不存在
        IAP_PurchaseProcessing = 2003, // IAP购买进行中
        IAP_ReceiptValidationFailed = 2004, // IAP收据校验失败
        IAP_StorePurchaseError = 2005, // IAP商店购买错误
    }

    /// <summary>
    /// 渠道ID
    /// </summary>
    public static class PlatformIdDef
    {
        /// <summary>
        /// Channel id strings. UWP and Mg currently hold the same value, so comparing against
        /// either one matches both.
        /// </summary>
        public const string Internal = "dorvonia";
        public const string Wechat = "wechat";
        public const string Facebook = "facebook";
        public const string Google = "googleplay";
        public const string AppStore = "appstore";
        public const string UWP = "winstore";
        public const string Mg = "winstore";
        public const string Quick = "quick";
    }

    /// <summary>
    /// 采集与养成系统上报 actionType 定义
    /// <para>每个Excel需求文档均有对应的一个 actionType</para>
    /// </summary>
    public enum PlayerActionType
    {
        /// <summary>
        /// 未知 / 未定义
        /// </summary>
        None = 0,

        /// <summary>
        /// 移动物块
        /// </summary>
        MoveGoods = 1,

        /// <summary>
        /// 合成物块
        /// </summary>
        MergeGoods = 2,

        /// <summary>
        /// 收集物块
        /// </summary>
        CollectGoods = 3,

        /// <summary>
        /// 挖坑
        /// </summary>
        Dig = 4,

        /// <summary>
        /// 建造
        /// </summary>
        Build = 5,

        /// <summary>
        /// 解锁区域
        /// </summary>
        UnlockArea = 6,

        /// <summary>
        /// 激活区域
        /// </summary>
        ActiveArea = 7,

        /// <summary>
        /// 游戏中开启活动
        /// </summary>
        OpenActivity = 8,

        /// <summary>
        /// 获得展览活动代币
        /// </summary>
        PurchaseVocher = 9,

        /// <summary>
        /// 活动等级奖励领取
        /// </summary>
        ActivityAwardReceive = 10,

        /// <summary>
        /// 金币&钻石奖励购买
        /// </summary>
        PayResourcesRewardReceive = 11,

        /// <summary>
        /// 购买礼包后获得奖励领取
        /// </summary>
        PayGiftShopRewardReceive = 12,

        /// <summary>
        /// 工人商城奖励领取
        /// </summary>
        PayWorkerShopRewardReceive = 13,

        /// <summary>
        /// 小岛商城购买
        /// </summary>
        PayIslandShopRewardReceive = 14,

        /// <summary>
        /// 商店购买
        /// </summary>
        ShopPurchase = 15,

        /// <summary>
        /// 商店刷新
        /// </summary>
        ShopRefresh = 16,

        /// <summary>
        /// 限时礼包所有道具全部被购买之后触发刷新
        /// </summary>
        TimeLimitGiftOpen = 17,

        /// <summary>
        /// 角色升级
        /// </summary>
        HeroLevelUp = 19,
        
        /// <summary>
        /// 下订单
        /// </summary>
        MakeOrder = 20,
        
        /// <summary>
        /// 接订单
        /// </summary>
        RecvOrder = 21,
        
        /// <summary>
        /// 派单
        /// </summary>
        DispatchOrder = 22,
        
        /// <summary>
        /// 加速订单
        /// </summary>
        SpeedUpOrder = 23,
        
        /// <summary>
        /// 钻石限购商店购买
        /// </summary>
        ManualShopPurchase = 24,
        
        /// <summary>
        /// 钻石限购商店刷新
        /// </summary>
        ManualShopRefresh = 25,
        
        /// <summary>
        /// 刮刮乐点击
        /// </summary>
        ManualShopScratcher = 26,
        
        /// <summary>
        /// 刮刮乐刷新
        /// </summary>
        ManualShopScratcherRefresh = 27,
        /// <summary>
        /// 功能解锁
        /// </summary>
        UnlockFunc = 28,
        
        /// <summary>
        /// 树木替换
        /// </summary>
        TreeReplace = 29,
        
        /// <summary>
        /// 成长基金领取奖励
        /// </summary>
        PayGrowFundRewardReceive = 30,
        
        /// <summary>
        /// 购买无广告
        /// </summary>
        PayNoAdsBuy = 301,
    }

    /// <summary>
    /// 剧情角色出场入场方式
    /// </summary>
    public enum PlotCharacterEnterStyle
    {
        /// <summary>
        /// 瞬移
        /// </summary>
        Move = 1,

        /// <summary>
        /// 闪现与黑幕切换各占一半
        /// </summary>
        Fade = 2,
    }

    /// <summary>
    /// Packed flags. The side lives in the high 16 bits (SideMask) and the offset in the low 16
    /// bits (OffsetMask). For example, LeftMiddle = 0x10000 | 2 = 65538; masking it with SideMask
    /// gives SideLeft, and with OffsetMask gives OffsetMiddle.
    /// </summary>
    [System.Flags]
    public enum PlotCharacterPosition : uint
    {
        /// <summary>
        /// 左侧
        /// </summary>
        SideLeft = 0x00010000,
        
        /// <summary>
        /// 右侧
        /// </summary>
        SideRight = 0x00020000,

        /// <summary>
        /// 侧边掩码
        /// </summary>
        SideMask = 0xFFFF0000,
        
        /// <summary>
        /// 偏移无
        /// </summary>
        OffsetNone = 0,
        
        /// <summary>
        /// 偏移左边
        /// </summary>
        OffsetLeft = 1,
        
        /// <summary>
        /// 偏移中间
        /// </summary>
        OffsetMiddle = 2,
        
        /// <summary>
        /// 偏移右边
        /// </summary>
        OffsetRight = 3,

        /// <summary>
        /// 偏移掩码
        /// </summary>
        OffsetMask = 0x0000FFFF,



        /// <summary>
        /// 左左
        /// </summary>
        LeftLeft = SideLeft | OffsetLeft, //65537

        /// <summary>
        /// 左中
        /// </summary>
        LeftMiddle = SideLeft | OffsetMiddle, //65538

        /// <summary>
        /// 左右
        /// </summary>
        LeftRight = SideLeft | OffsetRight, //65539

        /// <summary>
        /// 右左
        /// </summary>
        RightLeft = SideRight | OffsetLeft, //131073

        /// <summary>
        /// 右中
        /// </summary>
        RightMiddle = SideRight | OffsetMiddle, //131074

        /// <summary>
        /// 右右
        /// </summary>
        RightRight = SideRight | OffsetRight, //131075
    }

    /// <summary>
    /// 剧情事件节点类型
    /// </summary>
    public enum PlotEventNodeType
    {
        /// <summary>
        /// 对话
        /// </summary>
        Chat = 1,

        /// <summary>
        /// 角色出场
        /// </summary>
        CharacterEnter = 2,

        /// <summary>
        /// 清场
        /// </summary>
        StageClear = 3,
    }

    /// <summary>
    /// 剧情逻辑节点类型
    /// </summary>
    public enum PlotLogicNodeType
    {
        /// <summary>
        /// 顺序执行
        /// </summary>
        Sequence = 0,
        /// <summary>
        /// 并行执行
        /// </summary>
        Parallels = 4,
    }

    /// <summary>
    /// 充值商品奖励类型
    /// </summary>
    public enum RechargeAwardType
    {
        /// <summary>
        /// Starts at 1, so 0 is not a defined award type.
        /// </summary>
        Diamond = 1, //钻石
        Coin = 2, //金币
        Object = 3, //物体
    }

    public enum RechargeShopItemType
    {
        /// <summary>
        /// Starts at 0, unlike RechargeAwardType.
        /// </summary>
        Diamond = 0, //钻石
        TimeLimitGift = 1, //限时礼包
    }
}
