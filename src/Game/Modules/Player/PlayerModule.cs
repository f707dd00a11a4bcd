/*
 * Keeps the player's basic data. Gold, diamond, uid, registration time, ad totals and no-ads
 * expiry live as properties on a PlayerEntity created in OnActivate, while user name, head id and
 * the ad bookkeeping dictionaries live in module fields. Resource changes go through
 * AddPlayerResources and SubtractionPlayerResources, which update the entity and dispatch
 * ResourceAdded or ResourceConsumed events. OnEnterGame loads state from the enter-game data, and
 * GetAdData packs the ad state back into an AdData message; name, head, account deletion and
 * invite codes go through HTTP requests. Property getters fall back to defaults while PlayerEntity
 * is null, but methods that write to it need OnActivate to have run.
 */
using System;
using System.Collections.Generic;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Common;
using Hotfix.Game.Common.EventContexts;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Entity.Entities;
using Hotfix.Engine.Module;
using Hotfix.Engine.Sdk;
using Hotfix.Game.Modules.EventLog;
using Hotfix.Game.Modules.Scene;
using vFrame.Core.Events;
using vFrame.Core.Singletons;

namespace Hotfix.Game.Modules.Player
{
    /// <summary>
    /// Player 基础数据模型管理器，管理玩家基础数据信息
    /// </summary>
    public class PlayerModule : ModuleBase
    {
        /// <summary>
        /// User name and head id are held only here, not on PlayerEntity; InitByUserLogin sets
        /// both, and SetUserName and SetUserHead change them only after the server answers Ok.
        /// </summary>
        private string _userName;
        private int _userHeadId;
        /// <summary>
        /// Ad views per scene id: OnLoadScene seeds a scene from server data on its first load, and
        /// AddPlayAdSpiritCount adds to it.
        /// </summary>
        private readonly Dictionary<int, int> _adSpiritCountDic = new();
        /// <summary>
        /// Holds DateTime.Day (1 to 31) of the server date when ad counts were last reset by
        /// RecoveryAdCount, or the Day loaded in OnEnterGame; only the day number is compared.
        /// </summary>
        private int _adDay;
        /// <summary>
        /// Per server date string in yyyy-MM-dd form, a map from (int)AdvertisingType to the number
        /// of ads counted that day.
        /// </summary>
        private Dictionary<string, Dictionary<int, int>> _adDailyData = new();
        /// <summary>
        /// Per server date string in the same yyyy-MM-dd form, the summed ad revenue of that day.
        /// </summary>
        private Dictionary<string, double> _adDailyRevenue = new();
        /// <summary>
        /// Remaining ad count per count key; RecoveryAdCount refills it from configuration,
        /// PlayRewardAdFinish lowers it by one per view, and OnEnterGame overwrites keys from
        /// server data.
        /// </summary>
        private Dictionary<string, int> _adCounts = new();
        /// <summary>
        /// Recovery time per key, stored as a string: a server stamp written by PlayRewardAdFinish,
        /// "0" after a daily reset, or the server's value from OnEnterGame.
        /// </summary>
        private Dictionary<string, string> _adRecoveryTimes = new();

        public PlayerEntity PlayerEntity { get; private set; }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Every method that calls PlayerEntity directly, without the null-conditional used by
            // the getters, throws if it runs before this assignment.
            PlayerEntity = HotfixApp.Instance().GetEntityManager().CreateEntity<PlayerEntity>();
        }

        public int Gold
        {
            get
            {
                // Reads 0 until PlayerEntity exists; the other getters below follow the same
                // pattern with 0 or an empty string.
                return PlayerEntity?.GetIntProperty(PlayerE.Gold) ?? 0;
            }
        }

        public int Diamond
        {
            get
            {
                return PlayerEntity?.GetIntProperty(PlayerE.Diamond) ?? 0;
            }
        }

        public string UID
        {
            get
            {
                return PlayerEntity?.GetStringProperty(PlayerE.Uid) ?? string.Empty;
            }
        }

        public int PlayAdCount
        {
            get
            {
                return PlayerEntity?.GetIntProperty(PlayerE.AdWatchTimes) ?? 0;
            }
        }

        public int PlayAdCountV2
        {
            get
            {
                return PlayerEntity?.GetIntProperty(PlayerE.AdWatchTimesV2) ?? 0;
            }
        }

        public double AdRevenue
        {
            get
            {
                return PlayerEntity?.GetDoubleProperty(PlayerE.AdRevenue) ?? 0;
            }
        }

        public long NoAdsExpireTime
        {
            get
            {
                return PlayerEntity?.GetLongProperty(PlayerE.NoAdsExpireTime) ?? 0;
            }
        }

        /// <summary>
        /// 账号创建时间，作为AD用户新老判断依据
        /// </summary>
        public long RegTime
        {
            get
            {
                return PlayerEntity?.GetLongProperty(PlayerE.RegTime) ?? 0;
            }
        }

        public AdvertisingType AdType { get; set; }

        /// <summary>
        /// 增加金币
        /// </summary>
        /// <param name="add"></param>
        /// <returns></returns>
        private (int, int) AddGold(int add)
        {
            // Returns (before, after); ExecuteAddResources uses only the after value for its
            // event.
            int curr = PlayerEntity.GetIntProperty(PlayerE.Gold);
            int result = curr;
            result = result.Plus(add);
            PlayerEntity.SetIntProperty(PlayerE.Gold, result);
            return (curr, result);
        }

        /// <summary>
        /// 扣除金币
        /// </summary>
        /// <returns>是否扣除成功，扣除前的值，扣除后的值</returns>
        private (bool, int, int) ConsumeGold(int gold)
        {
            // Reads through the Gold property; when gold is short nothing is written and the pair
            // carries the unchanged value twice, e.g. 50 held and 80 asked gives (false, 50, 50).
            int result = Gold;
            if (result < gold)
            {
                return (false, result, result);
            }

            int curr = result;
            result = result.Minus(gold);
            PlayerEntity.SetIntProperty(PlayerE.Gold, result);
            return (true, curr, result);
        }

        /// <summary>
        /// 增加钻石
        /// </summary>
        /// <param name="add"></param>
        /// <returns></returns>
        private (int, int) AddDiamond(int add)
        {
            int curr = PlayerEntity.GetIntProperty(PlayerE.Diamond);
            int result = curr;
            result = result.Plus(add);
            PlayerEntity.SetIntProperty(PlayerE.Diamond, result);
            return (curr, result);
        }

        /// <summary>
        /// 扣除钻石
        /// </summary>
        /// <returns>是否扣除成功，扣除前的值，扣除后的值</returns>
        private (bool, int, int) ConsumeDiamond(int diamond)
        {
            // Same rule as ConsumeGold but reads the entity directly: a shortfall returns (false,
            // held, held) and leaves the diamond property unchanged.
            int result = PlayerEntity.GetIntProperty(PlayerE.Diamond);
            if (result < diamond)
            {
                return (false, result, result);
            }

            int curr = result;
            result = result.Minus(diamond);
            PlayerEntity.SetIntProperty(PlayerE.Diamond, result);
            return (true, curr, result);
        }

        /// <summary>
        /// The property update runs before the first await, so the new value is already stored when
        /// a caller's Forget returns; only the event waits delayTime milliseconds, and it is not
        /// dispatched if the module's destroy token cancels the delay.
        /// </summary>
        private async UniTaskVoid ExecuteAddResources(ResourceType resourceType, int resourceCount, int delayTime = 0, bool sendEvent = true)
        {
            int curr = 0;
            switch (resourceType)
            {
                case ResourceType.Diamond:
                    curr = AddDiamond(resourceCount).Item2;
                    break;
                case ResourceType.Gold:
                    curr = AddGold(resourceCount).Item2;
                    break;
                // Resource types other than Diamond and Gold change nothing and raise no event.
                default:
                    return;
            }

            if (!sendEvent)
            {
                return;
            }

            // The event carries the requested count as DeltaValue and the value after the addition
            // as NewValue.
            await UniTask.Delay(delayTime, cancellationToken: GetDestroyToken());
            var eventContext = new ResourceAddedEventContext
            {
                ResourceType = resourceType,
                DeltaValue = resourceCount,
                NewValue = curr
            };
            
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ModuleResourceAdded, eventContext);
        }

        /// <summary>
        /// 添加玩家资源
        /// </summary>
        /// <param name="resourceType"></param>
        /// <param name="resourceCount"></param>
        /// <param name="delayTime">触发事件延时</param>
        /// <param name="sendEvent">是否需要派发事件</param>
        public void AddPlayerResources(ResourceType resourceType, int resourceCount, int delayTime = 0, bool sendEvent = true)
        {
            // Only an exact zero is skipped; a negative count is passed on to ExecuteAddResources
            // unchanged.
            if (resourceCount == 0)
            {
                return;
            }

            ExecuteAddResources(resourceType, resourceCount, delayTime, sendEvent).Forget();
        }
        
        /// <summary>
        /// 添加玩家资源
        /// </summary>
        /// <param name="gold"></param>
        /// <param name="diamond"></param>
        /// <param name="delayTime"></param>
        public void AddPlayerResources(int gold = 0, int diamond = 0, int delayTime = 0)
        {
            // Zero or negative amounts are skipped; gold and diamond each get their own add and
            // their own ResourceAdded event, gold first.
            if (gold > 0)
            {
                ExecuteAddResources(ResourceType.Gold, gold).Forget();
            }

            if (diamond > 0)
            {
                ExecuteAddResources(ResourceType.Diamond, diamond).Forget();
            }
        }

        /// <summary>
        /// 扣除玩家资源
        /// </summary>
        /// <param name="resourceType"></param>
        /// <param name="resourceCount"></param>
        /// <returns>是否扣除成功</returns>
        public bool SubtractionPlayerResources(ResourceType resourceType, int resourceCount)
        {
            bool consumeSuccess = false;
            int newValue = 0;
            // Resource types other than Diamond and Gold leave consumeSuccess false, so the method
            // returns false without an event.
            switch (resourceType)
            {
                case ResourceType.Diamond:
                {
                    (consumeSuccess, _, newValue) = ConsumeDiamond(resourceCount);
                    break;
                }
                case ResourceType.Gold:
                {
                    (consumeSuccess, _, newValue) = ConsumeGold(resourceCount);
                    break;
                }
            }

            if (!consumeSuccess)
            {
                return false;
            }
            
            // Unlike the add path, the consumed event is dispatched synchronously, with the
            // requested amount as DeltaValue and the remaining value as NewValue.
            var eventContext = new ResourceConsumedEventContext
            {
                ResourceType = resourceType,
                NewValue = newValue,
                DeltaValue = resourceCount
            };
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ModuleResourceConsumed, eventContext);
            
            return true;
        }

        /// <summary>
        /// 初始化用户基础信息
        /// </summary>
        /// <param name="name"></param>
        /// <param name="headId"></param>
        /// <param name="uid"></param>
        /// <param name="regTime"></param>
        public void InitByUserLogin(string name, int headId, string uid, long regTime)
        {
            // Uid and RegTime go onto the entity, so this must run after OnActivate has created
            // PlayerEntity.
            _userName = name;
            _userHeadId = headId;
            PlayerEntity.SetStringProperty(PlayerE.Uid, uid);
            PlayerEntity.SetLongProperty(PlayerE.RegTime, regTime);
        }

        /// <summary>
        /// 获取用户名
        /// </summary>
        /// <returns></returns>
        public string GetUserName()
        {
            return _userName;
        }

        /// <summary>
        /// 获取用户头像ID
        /// </summary>
        /// <returns></returns>
        public int GetUserHeadId()
        {
            return _userHeadId;
        }

        /// <summary>
        /// 设置用户名
        /// </summary>
        /// <param name="newName"></param>
        /// <returns></returns>
        public async UniTask<bool> SetUserName(string newName)
        {
            // Null, empty or whitespace-only names return false without any request.
            if (string.IsNullOrWhiteSpace(newName))
            {
                return false;
            }

            //截取最大12位
            if (newName.Length > 12)
            {
                // A 15-character name is cut to its first 12 characters, and that shortened name
                // is both sent and stored.
                newName = newName.Substring(0, 12);
            }

            var req = new C2S_SetUserName
            {
                Name = newName
            };

            var res =
                await SendHttpRequest<C2S_SetUserName, S2C_SetUserName>(ID.C2SSetDnname, req);
            // The local name changes only when the server reports Ok; on failure the old name
            // stays.
            if (res.Ok)
            {
                _userName = newName;
            }
            // The user info is submitted to EventLogModule whether or not the rename succeeded.
            GetModule<EventLogModule>().SubmitUserInfo(false);
            return res.Ok;
        }

        /// <summary>
        /// 设置用户头像
        /// </summary>
        /// <param name="headId"></param>
        /// <returns></returns>
        public async UniTask<bool> SetUserHead(int headId)
        {
            // Asking for the current head id returns true at once without a request.
            if (headId == _userHeadId)
            {
                return true;
            }

            var req = new C2S_SetUserHead
            {
                Id = headId
            };
            var res =
                await SendHttpRequest<C2S_SetUserHead, S2C_SetUserHead>(ID.C2SSetUserHead, req);
            // As with the name, the cached head id only changes after an Ok response.
            if (res.Ok)
            {
                _userHeadId = headId;
            }
            
            return res.Ok;
        }
        
        /// <summary>
        /// 得到npc icon path
        /// </summary>
        /// <param name="npcGoodsId"></param>
        public string GetNpcIconPath(int npcGoodsId)
        {
            var configReader = Singleton<GameApp>.Instance().GetConfigReader();
            // Looks the id up under the "NpcId" field; a missing config reader or no matching
            // record gives an empty string instead of a path.
            if (configReader != null && configReader.TryGetRecord("NpcId", npcGoodsId, out XlsxConvert.Auto.NpcConf.NpcConf_Npc_Record record))
            {
                return global::Game.Utils.PathUtils.Combine("Assets/Bundles/UI/UICommon/Npc/", record.Icon);
            }

            return "";
        }

        /// <summary>
        /// 增加广告次数
        /// </summary>
        public void AddPlayAdCount(int count = 1)
        {
            int curr = PlayAdCount;
            // A log fires only when the new total hits exactly 10, 20 or 30: from 9 with count 1
            // the total is 10 and LogAdView10 runs, but from 8 with count 3 the total is 11 and
            // nothing is logged.
            if (PlayAdCount + count == 10)
            {
                HotfixApp.Instance().GetModuleManager().GetModule<EventLogModule>().LogAdView10();
            }
            else if (PlayAdCount + count == 20)
            {
                HotfixApp.Instance().GetModuleManager().GetModule<EventLogModule>().LogAdView20();
            }
            else if (PlayAdCount + count == 30)
            {
                HotfixApp.Instance().GetModuleManager().GetModule<EventLogModule>().LogAdView30();
            }
            PlayerEntity.SetIntProperty(PlayerE.AdWatchTimes, PlayAdCount + count);
        }
        
        /// <summary>
        /// 增加精灵广告-场景次数
        /// </summary>
        public void AddPlayAdSpiritCount(int sceneId, int count = 1)
        {
            // Adds to the scene's stored value, or starts it at count: stored 2 plus count 1
            // becomes 3, and an unknown scene with count 1 becomes 1.
            if (_adSpiritCountDic.TryGetValue(sceneId, out var result))
            {
                count += result;
            }
            _adSpiritCountDic[sceneId] = count;
        }

        public int GetPlayAdSpiritCount(int sceneId)
        {
            // A scene never seeded or incremented reads as 0.
            return _adSpiritCountDic.TryGetValue(sceneId, out var value) ? value : 0;
        }

        /// <summary>
        /// 删除账户数据
        /// </summary>
        /// <returns></returns>
        public async UniTask<bool> DeleteAccount()
        {
            var req = new C2S_Delete
            {
                Uid = UID,
            };

            // Pausing makes PlayerSyncModule skip its timed, focus and quit uploads while the
            // deletion request is in flight.
            GetModule<PlayerSyncModule>().PauseUpload();
            var res = await SendHttpRequest<C2S_Delete, S2C_Delete>(ID.C2SPlayerDel, req);
            // Only a failed request resumes uploads; after a successful deletion they stay paused.
            if (!res.Ok)
            {
                GetModule<PlayerSyncModule>().ResumeUpload();
                return false;
            }

            return true;
        }

        /// <summary>
        /// 是否已经购买去广告
        /// </summary>
        /// <returns></returns>
        public bool HasBuyNoAds(out long expire)
        {
            var now = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            expire = PlayerEntity.GetLongProperty(PlayerE.NoAdsExpireTime);
            // Compares against the game server stamp; expire is set in both outcomes, and a zero
            // or past expiry returns false.
            if (expire > now)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// 增加去广告时间
        /// </summary>
        /// <param name="addTime"></param>
        public void AddNoAdsTime(int addTime)
        {
            var now = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            long expireTime = PlayerEntity.GetLongProperty(PlayerE.NoAdsExpireTime);

            // An unset or expired time restarts from now, otherwise the time is extended: with now
            // 1000, expiry 1500 and addTime 300 the result is 1800, and with expiry 800 it is
            // 1300.
            if (expireTime <= 0 || expireTime <= now)
            {
                expireTime = now + addTime;
            }
            else
            {
                expireTime += addTime;
            }
            PlayerEntity.SetLongProperty(PlayerE.NoAdsExpireTime, expireTime);
        }

        public void SetNoAdsTime(long expireTime)
        {
            // Overwrites the expiry as given, with no comparison to the current value or to now.
            PlayerEntity.SetLongProperty(PlayerE.NoAdsExpireTime, expireTime);
        }

        /// <summary>
        /// 恢复广告数
        /// </summary>
        /// <returns></returns>
        public void RecoveryAdCount()
        {
            var serverDateTime = HotfixApp.Instance().GetNetworkManager().GetGameServerDateTime();
            // Runs the reset at most once per server day number; a repeat call on the same day
            // returns without touching the counts.
            if (_adDay == serverDateTime.Day)
            {
                return;
            }

            _adDay = serverDateTime.Day;
            // Each AdvertisingDic entry gets its count refilled from the configured value for its
            // adTypeDefId and its recovery time set to "0"; keys outside AdvertisingDic keep their
            // values.
            foreach (var (adTypeDefId, defaultCount, key, recoveryKey) in AdvertisingUtils.AdvertisingDic.Values)
            {
                _adCounts[key] = FunctionUtils.GetIntValue(adTypeDefId);
                _adRecoveryTimes[recoveryKey] = "0";
            }
        }

        /// <summary>
        /// 看完广告
        /// </summary>
        /// <param name="countFunDefId"></param>
        /// <param name="cooldownFunDefId"></param>
        /// <param name="countKey"></param>
        /// <param name="recoveryTimeKey"></param>
        /// <returns></returns>
        public void PlayRewardAdFinish(int countFunDefId, int cooldownFunDefId, string countKey, string recoveryTimeKey)
        {
            // A key not yet tracked starts at the configured limit for countFunDefId minus this view.
            if (_adCounts.ContainsKey(countKey))
            {
                _adCounts[countKey] -= 1;
            }
            else
            {
                _adCounts[countKey] = FunctionUtils.GetIntValue(countFunDefId) - 1;
            }
            // The recovery time is the server stamp minus 2, kept as a decimal string: stamp 5000
            // is stored as "4998".
            _adRecoveryTimes[recoveryTimeKey] = (HotfixApp.Instance().GetNetworkManager().GetGameServerStamp() - 2).ToString();
        }

        public int GetAdCount(string key, int funDefId)
        {
            // An untracked key reads as the configured value for funDefId, the same starting point
            // PlayRewardAdFinish uses before its first decrement.
            return _adCounts.TryGetValue(key, out var result) ? result : FunctionUtils.GetIntValue(funDefId);
        }

        public string GetAdRecoverTime(string key)
        {
            // Unknown keys give an empty string, which differs from the "0" written by a daily
            // reset.
            return _adRecoveryTimes.TryGetValue(key, out var result) ? result : "";
        }

        public int GetAdDay()
        {
            return _adDay;
        }

        public AdData GetAdData()
        {
            // Copies the module dictionaries and the entity totals into a new message, so later
            // changes here do not alter the returned object's maps.
            var adData = new Clientproto.AdData
            {
                Day = _adDay,
            };
            foreach (var pair in _adCounts)
            {
                adData.AdCounts[pair.Key] = pair.Value;
            }

            foreach (var pair in _adRecoveryTimes)
            {
                adData.AdRecoveryTimes[pair.Key] = pair.Value;
            }

            adData.AdRevenue = AdRevenue;
            adData.AdTimes = PlayAdCountV2;
            // Daily entries are built only for dates present in _adDailyData; revenue added by
            // AddAdDailyRevenue for a date with no counts is not included in the message.
            foreach (var daily in _adDailyData)
            {
                var key = daily.Key;
                adData.AdDailyData[key] = new DailyAdData();
                if (_adDailyRevenue.ContainsKey(key))
                {
                    adData.AdDailyData[key].AdDailyRevenue = _adDailyRevenue[key];
                }
                
                foreach (var count in daily.Value)
                {
                    adData.AdDailyData[key].AdDailyCounts[count.Key] = count.Value;
                }
            }

            return adData;
        }

        /// <summary>
        /// 兑换邀请码
        /// </summary>
        /// <param name="inviteCode"></param>
        /// <returns></returns>
        public async UniTask<Drop> ExchangeInviteCode(string inviteCode)
        {
            var req = new C2S_InviteCodeUse
            {
                InviteCode = inviteCode
            };
            var res =
                await SendHttpRequest<C2S_InviteCodeUse, S2C_InviteCodeUse>(ID.C2SInviteCodeUse, req);
            // A failed request yields null instead of a Drop.
            return res.Ok
                ? (res.Data as S2C_InviteCodeUse).Drop
                : null;
        }
        
        [Event(EventIdDef.UserLogout)]
        public void OnUserLogout(IEvent e)
        {
            // With no SDK manager or no anti-addiction component, logout does nothing here.
            IAntiAddiction antiAddiction = HotfixApp.Instance().GetSdkManager()?.GetAntiAddiction();
            if (antiAddiction == null)
            {
                return;
            }
            antiAddiction.LeaveGame();
        }
        
        [Event(EventIdDef.EnterGame)]
        public void OnEnterGame(IEvent e)
        {
            var context = e.GetContext() as EnterGameContext;
            // Gold and diamond are added to the current values through AddPlayerResources, so only
            // positive amounts apply and each raises a ResourceAdded event.
            AddPlayerResources(context.Data.Gold, context.Data.Diamond);
            // Unlike gold and diamond, the ad watch count and the no-ads expiry are overwritten
            // with the server values.
            PlayerEntity.SetIntProperty(PlayerE.AdWatchTimes, context.Data.AdWatchTimes);
            SetNoAdsTime(context.Data.NoAdsExpireTime);
            // Ad data is merged: keys from the server overwrite local ones and keys only held
            // locally are kept.
            if (context.Data.AdData != null)
            {
                if (context.Data.AdData.AdCounts != null)
                {
                    foreach (var item in context.Data.AdData.AdCounts)
                    {
                        _adCounts[item.Key] = item.Value;
                    }
                }

                if (context.Data.AdData.AdRecoveryTimes != null)
                {
                    foreach (var item in context.Data.AdData.AdRecoveryTimes)
                    {
                        _adRecoveryTimes[item.Key] = item.Value;
                    }
                }

                _adDay = context.Data.AdData.Day;

                if (context.Data.AdData.AdDailyData != null)
                {
                    foreach (var entry in context.Data.AdData.AdDailyData)
                    {
                        // Each date received replaces that date's whole count map rather than
                        // merging into it.
                        _adDailyData[entry.Key] = new();
                        foreach (var count in entry.Value.AdDailyCounts)
                        {
                            _adDailyData[entry.Key][count.Key] = count.Value;
                        }
                            
                        _adDailyRevenue[entry.Key] = entry.Value.AdDailyRevenue;
                    }
                }
                // AdRevenue and AdWatchTimesV2 are only set when ad data is present; otherwise the
                // entity keeps its previous values.
                PlayerEntity.SetDoubleProperty(PlayerE.AdRevenue, context.Data.AdData.AdRevenue);
                PlayerEntity.SetIntProperty(PlayerE.AdWatchTimesV2, context.Data.AdData.AdTimes);
            }
            
            //初始化功能开关数据·
            var dic = new Dictionary<int, string>();
            // The server function map is copied into a plain dictionary before FunctionUtils is
            // initialized with it.
            foreach (var item in context.Data.ServerFunction)
            {
                dic[item.Key] = item.Value;
            }
            FunctionUtils.InitializeDataFromServer(dic);

            IAntiAddiction antiAddiction = HotfixApp.Instance().GetSdkManager()?.GetAntiAddiction();
            if (antiAddiction == null)
            {
                return;
            }
            antiAddiction.EnterGame();
        }

        public void AddAdRevenue(double revenue)
        {
            // Cumulative totals kept on the entity; GetAdData sends them as AdRevenue and AdTimes.
            PlayerEntity.SetDoubleProperty(PlayerE.AdRevenue, AdRevenue + revenue);
        }
        
        public void AddAdCount(int count = 1)
        {
            PlayerEntity.SetIntProperty(PlayerE.AdWatchTimesV2, PlayAdCountV2 + count);
        }

        public void AddAdDailyRevenue(double revenue)
        {
            var serverDateTime = HotfixApp.Instance().GetNetworkManager().GetGameServerDateTime();
            // The key is the server date as four-digit year, month and day joined by dashes,
            // matching the keys loaded in OnEnterGame and sent by GetAdData.
            var key = serverDateTime.ToString("yyyy-MM-dd");
            if (!_adDailyRevenue.ContainsKey(key))
            {
                _adDailyRevenue[key] = 0;
            }

            _adDailyRevenue[key] += revenue;
        }
        
        public void AddAdDailyCount(AdvertisingType adType, int count = 1)
        {
            var serverDateTime = HotfixApp.Instance().GetNetworkManager().GetGameServerDateTime();
            var key = serverDateTime.ToString("yyyy-MM-dd");
            // Missing date and ad type entries are created at zero before adding, so the first
            // call of a day with count 1 stores 1.
            if (!_adDailyData.ContainsKey(key))
            {
                _adDailyData[key] = new();
            }

            var adCounts = _adDailyData[key];
            if (!adCounts.ContainsKey((int)adType))
            {
                adCounts[(int)adType] = 0;
            }

            adCounts[(int)adType] += count;
        }
        
        [Event(EventIdDef.LoadScenePriority40)]
        public void OnLoadScene(IEvent e)
        {
            var context = e.GetContext() as LoadSceneContext;
            // Only a scene's first load seeds its count; later loads leave it alone.
            if (!context.FirstLoad)
            {
                return;
            }

            var sceneId = context.Data.SceneId;
            // A scene already present keeps its count, so views added locally are not replaced by
            // the server value.
            if (!_adSpiritCountDic.ContainsKey(sceneId))
            {
                _adSpiritCountDic.Add(sceneId, context.Data.SpriteAdWatchTimes);
            }
        }
    }
}
