/*
 * One ordered List<Type> names the game's module classes. It starts with event logging, the
 * universal triggers and the player, then runs through scene, goods, account, shop, mail, pay,
 * activity, task, guide, island, artwork and notification modules, and ends with action reporting,
 * data upload and player sync. The list holds types, not instances, and the order of entries is
 * the only sequencing information given here.
 */
using System;
using System.Collections.Generic;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Ad;
using Hotfix.Game.Modules.Artwork;
using Hotfix.Game.Modules.Badge;
using Hotfix.Game.Modules.BalloonPackage;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Buddy;
using Hotfix.Game.Modules.Castle;
using Hotfix.Game.Modules.EventLog;
using Hotfix.Game.Modules.GM;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Key;
using Hotfix.Game.Modules.Login;
using Hotfix.Game.Modules.Mail;
using Hotfix.Game.Modules.ManualShop;
using Hotfix.Game.Modules.Material;
using Hotfix.Game.Modules.Maintain;
using Hotfix.Game.Modules.Notification;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Order;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Pay;
using Hotfix.Game.Modules.Plot;
using Hotfix.Game.Modules.Praise;
using Hotfix.Game.Modules.RechargeShop;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Setting;
using Hotfix.Game.Modules.Shop;
using Hotfix.Game.Modules.Spirit;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.Modules.TimeLimitGift;
using Hotfix.Game.Modules.Travel;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.ViceIsland;

namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Static, so it cannot be instantiated; the module list is reached only through
    /// ModuleDef.AllModules.
    /// </summary>
    public static class ModuleDef
    {
        /// <summary>
        /// Entries are Type objects, so listing a module creates nothing by itself. Each module
        /// type appears once. List&lt;T&gt; would accept a repeat without complaint, so adding a
        /// type twice gives two entries. Because List&lt;T&gt; keeps insertion order, the position
        /// of a new entry decides where it comes in any pass over the list: EventLogModule is
        /// first, the three scene-system modules come before GoodsModule, and PlayerSyncModule is
        /// last. The field is readonly, but Add and Remove still work on the list itself.
        /// </summary>
        public static readonly List<Type> AllModules = new List<Type>
        {
            typeof(EventLogModule),

            typeof(UniversalTriggerModule),

            typeof(PlayerModule),
            
            // 场景系统
            typeof(AreaModule),
            typeof(BlockModule),
            typeof(SceneModule),
            
            // 货物相关
            typeof(GoodsModule),
            typeof(MergeTipsModule),
            
            // 账号系统
            typeof(LoginModule),
            
            // GM
            typeof(GMModule),
            
            // 设置
            typeof(SettingModule),
            
            // 材料
            typeof(MaterialModule),
            
            // 图鉴
            typeof(PhotoAlbumModule),
            
            // 商店
            typeof(ShopModule),
            
            // 邮件
            typeof(MailModule),
            
            // 充值商店
            typeof(RechargeShopModule),
            // 手动商店
            typeof(ManualShopModule),
            
            // 订单
            typeof(OrderModule),
            
            // 红点
            typeof(BadgeModule),
            
            // 支付
            typeof(PayModule),
            typeof(PayRecordModule),

            typeof(BalloonPackageModule),
            // 热气球
            typeof(TravelModule),
            // 活动
            typeof(ActivityModule),
            typeof(DailyAdModule),
            typeof(AdBottleModule),
            typeof(AdGoodsModule),

            // 每日任务系统
            typeof(DailyTaskModule),
            
            // 限购礼包
            typeof(DailyGiftModule),
            typeof(GiftTriggersModule),
            typeof(TimeLimitGiftModule),
            
            // 气泡
            typeof(BubbleModule),
            
            // 堡垒建造
            typeof(CastleOperationModule),
            // 神像npc
            typeof(NpcModule),
            typeof(HeroModule),
            // 经验书
            typeof(ExpBookModule),
            
            // Buddy
            typeof(BuddyModule),

            // 主线任务
            typeof(MainTaskModule),
            
            // UI block
            typeof(UiBlockingModule),
            
            // 剧情
            typeof(PlotModule),
            
            // 引导
            typeof(GuideModule),
            
            // 地块解锁
            typeof(BuyLandModule),
            
            // 引导动画等
            typeof(GuideActionModule),
            typeof(GuideTipsActionModule),
            
            // 主题任务
            typeof(ThemeTaskModule),
            
            // 点赞
            typeof(PraiseModule),

            // 精灵商店系统
            typeof(NewSpiritModule),
            
            // 副岛主题
            typeof(ThemeModule),
            
            // 副岛称号
            typeof(TitleModule),
            
            // 引导地块箭头
            typeof(GuideTipsArrowModule),
            
            // 维护
            typeof(MaintainModule),
            // 钥匙
            typeof(KeyModule),
            
            // 涂色
            typeof(ArtworkModule),
            
            typeof(SceneSwitchModule),
            typeof(SceneFinallyModule),

            // 系统推送
            typeof(NotificationModule),
            
            // 游戏任务处理
            typeof(GameTaskModule),
            
            // 玩家行为上报
            typeof(PlayerActionReportModule),
            
            // 玩家业务数据上报
            typeof(PlayerDataUploadModule),
            
            // 玩家数据同步
            typeof(PlayerSyncModule),
        };
    }
}
