/*
 * Offers a per-scene batch of daily gifts, opens a new batch once the old one has expired and a
 * quiet interval has passed, and limits how often the offer is shown. Scene state is created on a
 * scene's first load, and a one-unit loop timer refreshes every known scene. Login can replace the
 * strategy and show interval, but only with positive values. Batch end times and last-show times
 * are stored in PlayerPrefs under the player uid and scene id. Purchases go through PayModule, and
 * a successful one is recorded on the matching gift in the current scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Clientproto;
using Game;
using Game.Common;
using Game.Constant;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Pay;
using Hotfix.Game.Modules.Pay.Shipping;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.PayConf;

namespace Hotfix.Game.Modules.TimeLimitGift
{
    public class DailyGiftModule : ModuleBase
    {
        private const int DefaultStrategy = 1;
        /// <summary>
        /// 10800, the fallback wait between shows in DailyGiftNeedShow when login sends no positive
        /// GiftCD; it is in the same units as the server stamp.
        /// </summary>
        private const int DefaultGiftInterval = 3 * 3600;
        private const string DisappearTimeKey = "DisappearTime";
        private const string ShowTimeKey = "ShowTime";
        /// <summary>
        /// Read once when the type is initialized, this is the length of the quiet window that
        /// starts at a scene's disappear time, during which UpdateDailyGift adds no gifts and
        /// Available returns false.
        /// </summary>
        private static readonly int DailyGiftInterval = FunctionUtils.GetIntValue(71);
        /// <summary>
        /// Per-scene state: the matching config rows, the gifts currently offered keyed by GiftId,
        /// and the stored disappear time that ends the current batch.
        /// </summary>
        private class SceneDailyGift
        {
            private readonly string _uid;
            private readonly int _sceneId;
            private long _disappearTime;
            private readonly SceneModule _sceneModule;

            private readonly List<PayConf_DailyGift_Record> _configs = new List<PayConf_DailyGift_Record>();

            private static readonly IConfigReader Reader = GameApp.Instance().GetConfigReader();
            private readonly Dictionary<int, DailyGiftInfo> _items = new Dictionary<int, DailyGiftInfo>();

            public SceneDailyGift(int sceneId, string uid, int strategy)
            {
                _uid = uid;
                _sceneId = sceneId;
                _sceneModule = HotfixApp.Instance().GetModuleManager().GetModule<SceneModule>();
                // Configs must be loaded before any UpdateDailyGift call; the disappear time is
                // restored from PlayerPrefs so a batch's end survives restarts.
                LoadConfigs(strategy);
                _disappearTime = LoadTime(DisappearTimeKey);
            }

            private void LoadConfigs(int strategy)
            {
                _configs.Clear();
                Reader.TraverseAllRecord((PayConf_DailyGift_Record config) =>
                {
                    if (config.GiftScene != _sceneId) return;
                    // StrategyGroup 0 rows apply to every strategy; e.g. with strategy 2, rows of
                    // group 2 and group 0 for this scene are kept and group 1 rows are dropped.
                    if (strategy == config.StrategyGroup || config.StrategyGroup == 0)
                    {
                        _configs.Add(config);
                    }
                });
            }

            private long LoadTime(string key)
            {
                // The key combines the name, player uid and scene id; a missing entry defaults to
                // "0" and unparsable text also gives 0, so the disappear time counts as already
                // past.
                return long.TryParse(PlayerPrefsUtils.GetString(key, _uid, _sceneId.ToString(), "0"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var time)
                    ? time
                    : 0;
            }

            private void SaveTime(string key, long stamp)
            {
                PlayerPrefsUtils.SetString(key, _uid, _sceneId.ToString(), stamp.ToString());
                PlayerPrefsUtils.Save();
            }

            public List<DailyGiftInfo> GetDailyGifts()
            {
                var list = new List<DailyGiftInfo>();

                foreach (var giftInfo in _items.Values)
                {
                    if (!giftInfo.AvailableForPurchase())
                        continue;
                    list.Add(giftInfo);
                }

                return list;
            }

            public long GetDisappearTime()
            {
                return _disappearTime;
            }
            public void UpdateDailyGift()
            {
                var scene = _sceneModule.GetScene(_sceneId);
                if (scene == null)
                    return;

                var level = scene.GetIntProperty((int)ScenePropEnum.Level);
                var stamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();

                // Once the server stamp reaches the disappear time the whole batch expires
                // together, whether its gifts were purchased or not.
                if (stamp >= _disappearTime)
                {
                    _items.Clear();
                }

                // Quiet window: e.g. disappear 1000 and interval 200 keep the list empty for
                // stamps 1000 to 1199; from 1200 gifts are added again.
                if (stamp >= _disappearTime && stamp < _disappearTime + DailyGiftInterval)
                    return;

                foreach (var config in _configs)
                {
                    // Gifts unlock as the scene level rises; GiftIds already present are skipped,
                    // so repeated ticks don't recreate them.
                    if (config.Level <= level && !_items.ContainsKey(config.GiftId))
                    {
                        var item = new DailyGiftInfo(_uid, config);
                        _items.Add(config.GiftId, item);

                        // Only the first gift added after expiry opens a new batch: stamp 1250
                        // with Time 3600 sets disappear to 4850, and later adds see a stamp no
                        // greater than 4850 and keep that end. Gifts unlocked mid-batch share it.
                        if (stamp > _disappearTime)
                        {
                            _disappearTime = stamp + config.Time;
                            SaveTime(DailyGiftModule.DisappearTimeKey, _disappearTime);
                        }
                    }
                }
            }

            /// <summary>
            /// Unknown ids are ignored; otherwise the server stamp is stored as the gift's purchase
            /// time through DailyGiftInfo.
            /// </summary>
            public void PurchaseSuccess(int giftId)
            {
                var stamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
                if (_items.TryGetValue(giftId, out var giftInfo))
                {
                    giftInfo.SavePurchaseTime(stamp);
                }
            }

            public bool Available()
            {
                var stamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
                if (stamp >= _disappearTime && stamp < _disappearTime + DailyGiftInterval)
                    return false;

                return _items.Values.Any(giftInfo => giftInfo.AvailableForPurchase());
            }
        }

        /// <summary>
        /// These hold defaults until login supplies positive values; the strategy goes to each
        /// SceneDailyGift only when it is built, so a later login does not change scenes already
        /// initialized.
        /// </summary>
        private int _giftStrategy = DefaultStrategy;
        private int _giftInterval = DefaultGiftInterval;

        private SceneModule _sceneModule;
        private PlayerModule _playerModule;
        /// <summary>
        /// One entry per scene id, created on that scene's first load and kept for the module's
        /// lifetime.
        /// </summary>
        private readonly Dictionary<int, SceneDailyGift> _data = new Dictionary<int, SceneDailyGift>();
        private int _giftIdBeingPurchased;
        /// <summary>
        /// Non-zero only while Purchase is awaiting the pay module.
        /// </summary>
        public int GiftIdBeingPurchased => _giftIdBeingPurchased;

        protected override void OnActivate()
        {
            _sceneModule = GetModule<SceneModule>();
            _playerModule = GetModule<PlayerModule>();
            StartTimer();
            base.OnActivate();
        }

        protected override void OnDeactivate()
        {
            StopTimer();
            base.OnDeactivate();
        }

        [Event(EventIdDef.UserLogin)]
        public void OnUserLogin(IEvent e)
        {
            if (e.GetContext() is not S2C_Login inContext) return;

            if (inContext.Strategy > 0)
            {
                _giftStrategy = inContext.Strategy;
            }

            if (inContext.GiftCD > 0)
            {
                _giftInterval = inContext.GiftCD;
            }
        }

        [Event(EventIdDef.LoadScenePriority40)]
        public void OnLoadScene(IEvent e)
        {
            var inContext = e.GetContext() as LoadSceneContext;
            // Only a scene's first load creates its state; later loads reuse the existing entry.
            if (!inContext.FirstLoad) return;

            var sceneId = inContext.Data.SceneId;
            InitDailyGift(sceneId);
        }

        private void InitDailyGift(int sceneId)
        {
            if (_data.TryGetValue(sceneId, out _))
                return;

            var giftInfo = new SceneDailyGift(sceneId, _playerModule.UID, _giftStrategy);
            // Updated before it is stored, so the scene already has its first batch when it is
            // queried.
            giftInfo.UpdateDailyGift();
            _data.Add(sceneId, giftInfo);
        }

        public List<DailyGiftInfo> GetDailyGifts()
        {
            var id = _sceneModule.CurrentSceneId;
            if (_data.TryGetValue(id, out var info))
            {
                return info.GetDailyGifts();
            }

            return new List<DailyGiftInfo>();
        }

        public long GetDisappearTime()
        {
            var id = _sceneModule.CurrentSceneId;
            if (_data.TryGetValue(id, out var info))
            {
                return info.GetDisappearTime();
            }

            return 0;
        }

        public bool DailyGiftAvailable()
        {
            var onlineFileyReader = GameApp.Instance().GetConfigReader();
            var medalCollectOpen = FunctionUtils.GetIntValue(2004);
            // The function value read here must be exactly 1; otherwise daily gifts are reported
            // unavailable in every scene.
            if (medalCollectOpen != 1)
            {
                return false;
            }

            var id = _sceneModule.CurrentSceneId;
            return _data.TryGetValue(id, out var info) && info.Available();
        }


        private long LoadShowTime()
        {
            var sceneId = _sceneModule.CurrentSceneId;

            if (long.TryParse(PlayerPrefsUtils.GetString(ShowTimeKey, _playerModule.UID, sceneId.ToString(), "0"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var stamp))
            {
                return stamp;
            }

            return 0;
        }

        private void SaveShowTime(long stamp)
        {
            var sceneId = _sceneModule.CurrentSceneId;
            PlayerPrefsUtils.SetString(ShowTimeKey, _playerModule.UID, sceneId.ToString(), stamp.ToString());
            PlayerPrefsUtils.Save();
        }

        /// <summary>
        /// Not a pure query: returning true stores the current stamp, so each call can use up the
        /// show slot.
        /// </summary>
        public bool DailyGiftNeedShow()
        {
            var showTime = LoadShowTime();
            var curStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();

            // A stored time ahead of the server stamp is pulled back to now, which restarts the
            // wait.
            if (showTime > curStamp)
            {
                SaveShowTime(curStamp);
                return false;
            }

            // E.g. showTime 1000 and interval 10800: stamps before 11800 return false; at 12000 it
            // returns true and saves 12000. A stored 0 shows on the first call whose stamp is at
            // least the interval.
            if (showTime + _giftInterval > curStamp)
            {
                return false;
            }

            SaveShowTime(curStamp);
            return true;
        }

        public async Task<bool> Purchase(int giftId, Vector3 bubblePos)
        {
            _giftIdBeingPurchased = giftId;
            var extraData = ShippingExtraData.ToUI(bubblePos);
            var purchaseSuccess = await GetModule<PayModule>().Purchase(EmShopType.DailyGift, giftId, extraData);
            _giftIdBeingPurchased = 0;

            if (purchaseSuccess)
            {
                // The scene is read after the await, so the gift is marked in whichever scene is
                // current when payment completes.
                var sceneId = _sceneModule.CurrentSceneId;
                if (_data.TryGetValue(sceneId, out var info))
                {
                    info.PurchaseSuccess(giftId);
                }
            }

            return purchaseSuccess;
        }

        private int _timerHandle;
        private const float TimerInterval = 1;

        private void StartTimer()
        {
            // Removing any old loop first keeps repeated activation from running two loops; handle
            // 0 means no loop.
            if (_timerHandle > 0)
            {
                RemoveTimer(_timerHandle);
            }

            _timerHandle = LoopCall(TimerInterval, TimerAction, true);
        }

        private void StopTimer()
        {
            if (_timerHandle > 0)
            {
                RemoveTimer(_timerHandle);
            }

            _timerHandle = 0;
        }

        private void TimerAction()
        {
            // Every initialized scene is updated on each tick, not only the current one, so
            // batches expire and reopen in the background.
            foreach (var giftInfo in _data.Values)
            {
                giftInfo.UpdateDailyGift();
            }
        }
    }
}
