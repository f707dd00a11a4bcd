/*
 * Sends analytics events through the GameApp event-log controller and reports role info to the
 * platform SDK. OnActivate caches the login, player and scene modules, and every method that reads
 * player or scene data relies on that having already run. Each logging method checks Enabled
 * first. The methods that send build an event name, often by adding a number to a fixed prefix,
 * and pass a value dictionary to SendEvent. Area and guide ids are mapped to per-region or
 * per-guide event names before sending, and ids with no mapping send nothing.
 */
using System.Collections.Generic;
using Game;
using Game.Constant;
using Game.Core.EventLog;
using Game.Network;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Login;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using Usdk;
using vFrame.Core;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.Modules.EventLog
{
    // 事件日志
    public class EventLogModule : ModuleBase
    {
       // 是否启用
        private static bool Enabled
        {
            // Returns a constant true, so the guard at the top of each log method never returns
            // early.
            get { return true; }
        }

        private readonly string _deviceId = SystemInfo.deviceUniqueIdentifier;

        /// <summary>
        /// Fetched once when the module is constructed; every SendEvent call goes through this
        /// controller.
        /// </summary>
        private readonly IEventLogController _logController =
            vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventLogController();

        /// <summary>
        /// Maps area ids to the number in babylon_ event names, so area 104 sends babylon_4.
        /// </summary>
        private Dictionary<int, int> activeAreas1 = new Dictionary<int, int>
        {
            { 102, 2 },
            { 103, 3 },
            { 104, 4 },
            { 105, 5 },
            { 106, 6 },
            { 107, 7 }
        };

        /// <summary>
        /// Maps area ids to the number in egypt_ event names, so area 1010 sends egypt_3. This map
        /// is checked only after activeAreas1 misses.
        /// </summary>
        private Dictionary<int, int> activeAreas2 = new Dictionary<int, int>
        {
            { 108, 1 },
            { 109, 2 },
            { 1010, 3 },
            { 1011, 4 },
            { 1012, 5 },
            { 1013, 6 },
        };

        private LoginModule _loginModule;
        private PlayerModule _playerModule;
        private SceneModule _sceneModule;
        

        protected override void OnActivate()
        {
            // These fields are read directly by the logging methods and by SubmitUserInfo, so
            // calling those methods before activation finds the fields null.
            _loginModule = GetModule<LoginModule>();
            _playerModule = GetModule<PlayerModule>();
            _sceneModule = GetModule<SceneModule>();

            base.OnActivate();
        }


        /// <summary>
        /// Returns a new dictionary filled with the shared fields.
        /// </summary>
        private Dictionary<string, string> CreateCommonEventValues()
        {
            var values = new Dictionary<string, string>();
            AddCommonEventValues(values);
            return values;
        }

        /// <summary>
        /// Uses Dictionary Add, so the dictionary passed in must not already contain any of these
        /// keys, or the call throws.
        /// </summary>
        private void AddCommonEventValues(IDictionary<string, string> values)
        {
            var network = Singleton<HotfixApp>.Instance().GetNetworkManager();
            var time = network.GetGameServerStamp();
            values.Add("event_time", time.ToString());

            var id = network.GetPlayerUID();
            values.Add("uid", id);

            var name = _playerModule.GetUserName();
            values.Add("role_name", name);

            var channel = _loginModule.GetLoginChannelName();
            values.Add("channel_name", channel);

            var scene = _sceneModule.GetScene(1);
            // af_level holds the SceneId of scene 1 and level2 holds that of scene 2. Each is an
            // empty string when its scene is missing.
            values.Add("af_level", scene != null ? scene.SceneId.ToString() : string.Empty);
            
            var scene2 = _sceneModule.GetScene(2);
            values.Add("level2", scene2 != null ? scene2.SceneId.ToString() : string.Empty);


            values.Add("gold", _playerModule.Gold.ToString());
            values.Add("diamond", _playerModule.Diamond.ToString());
        }

        // 帐户创建 account_create
        public void LogAccountCreate()
        {
            // When Enabled is false, the method logs under the View tag and returns without
            // sending.
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }
        }

        // 开始解锁地图 ad_view_start
        public void LogAdViewStart()
        {
        }

        // 完成解锁地图 ad_view_finish
        public void LogAdViewFinish()
        {
        }

        // 进度数量对应等级 progress_level_x
        public void LogProgressLevel(int level)
        {
        }

        // 开始进行新手引导 tutorial_start
        public void LogTutorialStart()
        {
        }

        // 完成新手引导 tutorial_finish
        public void LogTutorialFinish()
        {
        }

        // 角色创建 role_create
        public void LogRoleCreate()
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }
        }


        // 新手引导 tutorial
        public void LogTutorial(int groupId , int stepId)
        {
        }

        // 新手引导开始 guide_start
        public void LogGuideStart(int groupId, int stepId)
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }
        }

        // 新手指引完成 guide_x
        public void LogGuideComplete(int groupId, int stepId)
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }


            // Guide groups are flattened into one numbered sequence: group 1 step n sends guide_n,
            // and group 2 step n sends guide_(n+3), so group 2 step 1 becomes guide_4.
            var newGroupId = 0;
            if (groupId == 1)
            {
                newGroupId = stepId;
            }else if (groupId == 2)
            {
                newGroupId = stepId + 3;
            }
            else
            {
                // Any other group sends no event.
                return;
            }
            
            
            var eventName = "guide_" + newGroupId ;
            _logController.SendEvent(eventName, new Dictionary<string, string>());
            
        }

        // 新手指引全部完成 guide_finish
        public void LogGuideFinish()
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }

            // Sent with an empty value dictionary, so no common fields are attached.
            _logController.SendEvent("guide_finish", new Dictionary<string, string>());
        }

        // 已激活区域 babylon_x / egypt_x
        public void LogActiveArea(int areaId)
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }

            var eventName = "";
            
            // activeAreas1 takes precedence. An id found in neither map leaves eventName empty.
            if(activeAreas1.TryGetValue(areaId , out var index))
            {
                eventName = "babylon_" + index;
            }
            else if (activeAreas2.TryGetValue(areaId , out var index2))
            {
                eventName = "egypt_" + index2;
            }

            if (string.IsNullOrEmpty(eventName))
            {
                // An unmapped area sends nothing.
                return;
            }
            

            _logController.SendEvent(eventName, new Dictionary<string, string>());
        }
        
        #region 事件跟踪 Added in newer version

        // 第n次广告看完广告 motivational_ad1-99
        // 引导付费DAU对标竞品和3.0
        public void LogAdRewardVideo(int AdCount)
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }

            // AdCount is appended directly, so the third view sends motivational_ad3.
            _logController.SendEvent("motivational_ad" + AdCount , new Dictionary<string, string>());

            
            var currentUtc = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            // A second copy with the fd_ prefix is sent while the server stamp is less than 86400
            // past RegTime, which is within the first day if both are in seconds.
            if (currentUtc - _playerModule.RegTime < 86400)
            {
                _logController.SendEvent("fd_motivational_ad" + AdCount, new Dictionary<string, string>());
            }
        }

        // 获取第n次广告价值 motivational_ad_value1-99
        public void LogAdRewardVideoValue(int adWatchTimes, Dictionary<string, string> values)
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }

            
            // The caller's dictionary is passed unchanged to both sends.
            _logController.SendEvent("motivational_ad_value" + adWatchTimes, values);
            
            var currentUtc = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            if (currentUtc - _playerModule.RegTime < 86400)
            {
                _logController.SendEvent("fd_motivational_ad_value" + adWatchTimes, values);
            }
        }

        // 广告Ltv 0.01-0.05-0.1 (double的事件值) (1:1000) ad_impression
        // 引导付费DAU对标竞品和3.0
        public void LogAdImpression(Dictionary<string, string>values)
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }

            
            // The caller's values are forwarded as they are, with no common fields added.
            _logController.SendEvent("ad_impression", values);
        }

        // 弹出并点击限时礼包, flash_sale_ck
        public void LogClickTimeLimitPack()
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }

            
            _logController.SendEvent("flash_sale_ck", new Dictionary<string, string>());
        }

        
        // 看广告点击无广告按钮, no_ad_ck
        public void LogClickNoAds()
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }

            
            _logController.SendEvent("no_ad_ck", new Dictionary<string, string>());
        }
        
        // 看广告点击金币商店, coin_shop_ck
        public void LogClickCoinShop()
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }

            
            _logController.SendEvent("coin_shop_ck", new Dictionary<string, string>());
        }
        
        // 看广告点击钻石商店, diamond_shop_ck
        public void LogClickDiamondShop()
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }

            
            _logController.SendEvent("diamond_shop_ck", new Dictionary<string, string>());
        }

        // 玩家升级, level_up_x
        public void LogLevelUp(int level)
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }

            // The level is appended to the name, so level 12 sends level_up_12.
            _logController.SendEvent("level_up_" + level, new Dictionary<string, string>());
        }

        #endregion
        
        #region 弃用事件

        // 游戏共观看10次/天广告 ad_view10 
        public void LogAdView10()
        {
        }

        // 游戏共观看20次/天广告 ad_view20 
        public void LogAdView20()
        {
        }

        // 游戏共观看30次/天广告 ad_view30
        public void LogAdView30()
        {
        }

        #endregion


        // 登录 login
        public void LogLogin()
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }
        }

        // 退出 logout
        public void LogLogout()
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }
        }

        // 用户付费 purchase
        public void LogPurchase(int payId, string orderNumber, string sdkOrderNumber, string productId)
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }
        }

        private void LogTask(int taskId, int taskType, string taskName, string state)
        {

        }

        public void LogTaskStart(XlsxConvert.Auto.TaskConf.TaskConf_task_Record record)
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }


        }

        public void LogTaskComplete(XlsxConvert.Auto.TaskConf.TaskConf_task_Record record)
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }


        }

        // 用户购物 shopping
        // shopType 商店类型 1自开商店  1001怪物猎人2商店
        // 购买类型 付费类型 1红蓝钻购买   1001钻石购买  1006枕头购买 1007签到珠宝购买 1008珠宝购买狩猎
        // consumption 消费量 商品砖石价格或红蓝钻价格
        public void LogShopping(int shopId, string shopType, string consumptionType, int consumption)
        {
            if (!Enabled)
            {
                Logger.Info(LogTagDef.View, "Event log not enabled");
                return;
            }
        }

        public void SubmitUserInfo(bool isFirstReg = false)
        {
            // This method does not check Enabled, and it sends through UsdkApi rather than the
            // event-log controller.
            var id = Singleton<HotfixApp>.Instance().GetNetworkManager().GetPlayerUID();
            var name = _playerModule.GetUserName();
            // The level comes from property 102 of scene 1, or 1 when that scene is absent.
            var level = _sceneModule.GetScene(1)?.GetIntProperty(102) ?? 1;
            var roleMoney = _playerModule.Diamond;
            var roleCoin = _playerModule.Gold;
            
            // chapter and roleCreateTime are both sent as 1, whatever the player's state.
            const int chapter = 1;
            
            var createTime = 1;
            
            // reg is 1 only when isFirstReg is true. Every value is a string, numbers included.
            var dict = new Dictionary<string, string> {
                { "roleId", id },
                { "roleName", name },
                { "roleLevel", level.ToString() },
                { "chapter", chapter.ToString() },
                { "roleMoney", roleMoney.ToString() },
                { "roleCoin", roleCoin.ToString() },
                { "reg", (isFirstReg ? 1 : 0).ToString() },
                { "roleCreateTime", createTime.ToString() },
            };
            // Serialized with Newtonsoft into a JSON object string before it is handed to the SDK.
            var val = Newtonsoft.Json.JsonConvert.SerializeObject(dict);
            UsdkApi.SubmitRoleInfo(val);
        }
    }
}
