/*
 * Schedules local device notifications for timed game events when the app is paused, and cancels
 * them again on entering the game or resuming. Message templates come from MessagePushConf rows
 * looked up under the PushId key. OnActivate caches the sibling modules that supply the timing
 * data. OnBackground clears every pending notification, then runs a series of Add methods. Each
 * Add method checks its module's state, computes a server-timestamp delivery time, and sends the
 * result through the controller. _initialized, set by the enter-game event, gates the pause and
 * resume handlers so they do nothing before the game has been entered.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Entity;
using Hotfix.Engine.Module;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.ManualShop;
using Hotfix.Game.Modules.Order;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Shop;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.Modules.TimeLimitGift;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.MessagePushConf;

namespace Hotfix.Game.Modules.Notification
{
    public class NotificationModule : ModuleBase
    {
        /// <summary>
        /// Key passed to Reader.TryGetRecord. The row number beside it picks the template: 1 power,
        /// 2 orders, 3 buildings, 4 gifts, 5 scratcher, 6 shop, 7 daily task, 8 and 9 activity
        /// close and open, 10 ad power.
        /// </summary>
        private const string PushId = "PushId";

        #region interface

        /// <summary>
        /// Fetched from the GameApp singleton by a field initializer, so that singleton must
        /// already exist when this module is constructed.
        /// </summary>
        private readonly global::Game.Core.Notification.INotificationController _controller =
            Singleton<global::Game.GameApp>.Instance().GetNotificationController();

        private readonly global::Game.Network.INetworkManager _network = HotfixApp.Instance().GetNetworkManager();


        /// <summary>
        /// Goods base ids parsed from the Parameter of row 3. They restrict which goods entities
        /// get a build-complete notification, and the set stays empty when row 3 is absent.
        /// </summary>
        private readonly HashSet<int> _buildings = new HashSet<int>();

        /// <summary>
        /// Turned on only by OnEnterGameAfter. Pause or resume events that arrive before that
        /// return without touching notifications.
        /// </summary>
        private bool _initialized;

        private SceneModule _sceneModule;
        private ManualShopModule _manualShopModule;
        private OrderModule _orderModule;
        private TimeLimitGiftModule _giftModule;
        private ShopModule _shopModule;
        private DailyTaskModule _taskModule;
        private PlayerModule _playerModule;
        private ActivityModule _activityModule;

        protected override void OnActivate()
        {
            base.OnActivate();
            _sceneModule = GetModule<SceneModule>();
            _manualShopModule = GetModule<ManualShopModule>();
            _orderModule = GetModule<OrderModule>();
            _giftModule = GetModule<TimeLimitGiftModule>();
            _shopModule = GetModule<ShopModule>();
            _taskModule = GetModule<DailyTaskModule>();
            _playerModule = GetModule<PlayerModule>();
            _activityModule = GetModule<ActivityModule>();

            // Runs after the module lookups so the building id set is ready before any pause.
            ParseBuildings();
        }

        private void ParseBuildings()
        {
            if (!Reader.TryGetRecord<MessagePushConf_Message_Record>(PushId, 3, out var record))
                return;

            // Parameter is an underscore-separated id list, for example "101_102" gives {101,
            // 102}. Pieces that fail to parse are skipped, and a HashSet collapses repeated ids.
            var split = record.Parameter.Split('_');
            foreach (var value in split)
            {
                if (!int.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var id))
                    continue;

                _buildings.Add(id);
            }
        }

        /// <summary>
        /// Resolves both localization keys to text, logs the request, and forwards it to the
        /// controller. Every caller in this module leaves reschedule at its default of false.
        /// </summary>
        private void AddNotificationInternal(string titleId, string descId, DateTime deliveryTime,
            bool reschedule = false)
        {
            string title = LocalizationUtils.GetLocalizedText(titleId);
            string desc = LocalizationUtils.GetLocalizedText(descId);

            Logger.Info(LogTagDef.Game, "AddNotificationInternal: {0} {1} {2} {3}", title, desc, deliveryTime,
                reschedule);
            
            _controller.SendNotification(title, desc, deliveryTime, reschedule);
        }

        private void AddPowerNotification()
        {
            // No notification if the scene module cannot compute the stamp, or if row 1 is
            // missing.
            if (!_sceneModule.TryCalcRecoverFullPhysicalTime(out long stamp))
                return;

            if (!Reader.TryGetRecord<MessagePushConf_Message_Record>(PushId, 1, out var record))
                return;

            AddNotificationInternal(record.Title, record.Des, stamp.TimeStampToDateTime());
        }

        private void AddBuildCompleteNotification()
        {
            // 生产完成
            if (_buildings.Count <= 0)
                return;

            var entityManager = HotfixApp.Instance().GetEntityManager();
            if (entityManager == null)
                return;

            if (!Reader.TryGetRecord<MessagePushConf_Message_Record>(PushId, 3, out var record))
                return;

            // FilterGoods keeps only goods whose GoodsBaseId appears in _buildings.
            var goodsEntities = entityManager.GetEntities<GoodsEntity>(EntityDef.EntityType.Goods, FilterGoods);
            foreach (var goodsEntity in goodsEntities)
            {
                if (goodsEntity == null)
                    continue;

                // 必须为生产状态
                if (goodsEntity.State != GoodsEntity.Status.InProduction)
                    continue;

                long productionTime = goodsEntity.GetLongProperty(PropertyDef.ProductionTime, 0);
                // 小于0 无有效数据
                if (productionTime <= 0)
                    continue;

                // 是否在生产状态
                bool isProduction = goodsEntity.GetBooleanProperty(PropertyDef.GoodsIsProduction, false);
                // Only InProduction entities with a positive ProductionTime and the
                // GoodsIsProduction flag false reach the scheduling step.
                if (isProduction)
                    continue;

                // 生产周期
                int maturityTime = goodsEntity.GetIntProperty(PropertyDef.ProductionMaturityTime, 0);

                // Delivery is production start plus maturity period, for example 1000 + 300 gives
                // stamp 1300. Nothing here compares the result with the current time.
                DateTime dateTime = (productionTime + maturityTime).TimeStampToDateTime();
                AddNotificationInternal(record.Title, record.Des, dateTime);
            }

            bool FilterGoods(EntityBase entity)
            {
                int id = entity.GetIntProperty(PropertyDef.GoodsBaseId, 0);

                return _buildings.Contains(id);
            }
        }

        private void AddScratcherNotification()
        {
            if (!Reader.TryGetRecord<MessagePushConf_Message_Record>(PushId, 5, out var record))
                return;

            // Row 5's Parameter is the activity type used for the scratcher lookup. A non-numeric
            // value cancels this notification.
            if (!int.TryParse(record.Parameter, NumberStyles.Float, CultureInfo.InvariantCulture, out int activityType))
                return;

            if (!_manualShopModule.TryGetScratcherDisappearTime(activityType, out long stamp))
                return;

            DateTime dateTime = stamp.TimeStampToDateTime();
            AddNotificationInternal(record.Title, record.Des, dateTime);
        }

        private void AddOrderNotification()
        {
            var ids = _orderModule.GetAllPlaceOrderIds();
            // Checked before the config lookup so that no read happens when there are no placed
            // orders.
            if (ids.Count <= 0)
                return;

            if (!Reader.TryGetRecord<MessagePushConf_Message_Record>(PushId, 2, out var record))
                return;

            long now = _network.GetGameServerStamp();

            foreach (int id in ids)
            {
                var order = _orderModule.GetOrderById(id);
                // Orders that are missing or have not started (BeginTime 0 or less) are skipped.
                if (order == null || order.BeginTime <= 0L)
                    continue;

                // Completion is start plus interval. With begin 1000, interval 600 and now 1200,
                // it schedules at 1600. With now 1700 the order is already done and is skipped.
                long complete = order.BeginTime + order.Interval;
                if (now >= complete)
                    continue;

                AddNotificationInternal(record.Title, record.Des, complete.TimeStampToDateTime());
            }
        }

        private void AddTimeLimitGiftNotification()
        {
            var content = _giftModule.ContentBtn;
            if (content.Count <= 0)
                return;

            if (!Reader.TryGetRecord<MessagePushConf_Message_Record>(PushId, 4, out var record))
                return;

            // Row 4's Parameter is how far ahead of the gift's end the notice fires. It is
            // subtracted from the end stamp below.
            if (!int.TryParse(record.Parameter, NumberStyles.Float, CultureInfo.InvariantCulture, out int advance))
                return;

            long now = _network.GetGameServerStamp();

            foreach (int id in content)
            {
                if (!_giftModule.TimeLimitGiftDic.TryGetValue(id, out var giftObj))
                    continue;

                // Only TimeLimit-class gifts get a notice.
                if (giftObj.GiftClass != TimeLimitGiftClass.TimeLimit)
                    continue;

                // For example, start 1000, duration 3600 and advance 300 give 4300. The notice is
                // dropped if that moment is already past.
                long endTime = giftObj.StartTime + giftObj.ContinueTime - advance;
                if (endTime <= now)
                    continue;

                AddNotificationInternal(record.Title, record.Des, endTime.TimeStampToDateTime());
            }
        }

        private void AddShopRefreshNotification()
        {
            if (!Reader.TryGetRecord<MessagePushConf_Message_Record>(PushId, 6, out var record))
                return;

            // Uses the shop's EndRefreshTime as is, with no comparison against the current time.
            var dateTime = _shopModule.EndRefreshTime.TimeStampToDateTime();
            AddNotificationInternal(record.Title, record.Des, dateTime);
        }

        private void AddDailyTaskNotification()
        {
            // Only schedules while some daily tasks are unfinished.
            if (_taskModule.GetCurrentFinishCount() >= _taskModule.GetCurrentTaskCount())
                return;

            if (!Reader.TryGetRecord<MessagePushConf_Message_Record>(PushId, 7, out var record))
                return;

            if (!int.TryParse(record.Parameter, NumberStyles.Float, CultureInfo.InvariantCulture, out int advance))
                return;

            long now = _network.GetGameServerStamp();
            // Countdown to refresh, minus the advance. For example, now 1000, countdown 7200 and
            // advance 600 give 7600. A countdown no larger than the advance is dropped by the
            // check below.
            long refreshTime = now + _taskModule.GetTimeDown() - advance;
            if (refreshTime <= now)
                return;

            AddNotificationInternal(record.Title, record.Des, refreshTime.TimeStampToDateTime());
        }

        private void AddAdPowerNotification()
        {
            if (!Reader.TryGetRecord<MessagePushConf_Message_Record>(PushId, 10, out var record))
                return;

            // Next allowed power-ad time for this player's UID. Nothing is scheduled unless that
            // time is still in the future.
            if (!AdvertisingUtils.TryGetShowAdvertisingNextTime(AdvertisingType.PowerAd, _playerModule.UID,
                out long time))
                return;

            if (time <= _network.GetGameServerStamp())
                return;

            var dateTime = time.TimeStampToDateTime();
            AddNotificationInternal(record.Title, record.Des, dateTime);
        }

        private void AddActivityNotification()
        {
            var ids = _activityModule.GetOpenedActivityIds();
            if (ids.Count <= 0)
                return;

            // Both the open (9) and close (8) rows are required, and the close row's Parameter is
            // the advance for close notices.
            if (!Reader.TryGetRecord<MessagePushConf_Message_Record>(PushId, 9, out var openRecord))
                return;

            if (!Reader.TryGetRecord<MessagePushConf_Message_Record>(PushId, 8, out var closeRecord))
                return;

            if (!int.TryParse(closeRecord.Parameter, NumberStyles.Float, CultureInfo.InvariantCulture, out int advance))
                return;

            long now = _network.GetGameServerStamp();

            // Templates are localized once before the loop. Each one is then filled with the
            // activity name through string.Format placeholder {0}.
            string openTitle = LocalizationUtils.GetLocalizedText(openRecord.Title);
            string openDesc = LocalizationUtils.GetLocalizedText(openRecord.Des);

            string closeTitle = LocalizationUtils.GetLocalizedText(closeRecord.Title);
            string closeDesc = LocalizationUtils.GetLocalizedText(closeRecord.Des);

            foreach (int id in ids)
            {
                if (!_activityModule.ActDic.TryGetValue(id, out var activityObj))
                    continue;

                // Activities whose close time has passed get neither notice.
                if (activityObj.CloseTime <= now)
                    continue;

                string name = LocalizationUtils.GetLocalizedText(activityObj.Name);
                // 非常驻活动
                if (activityObj.ActClass == ActivityClass.Sever ||
                    activityObj.ActClass == ActivityClass.SeverNoLimit)
                {
                    // 开始提示
                    if (activityObj.OpenTime > now)
                    {
                        // Calls the controller directly rather than AddNotificationInternal,
                        // because the text is already localized and formatted. These sends are
                        // therefore not logged.
                        _controller.SendNotification(string.Format(openTitle, name), string.Format(openDesc, name),
                            activityObj.OpenTime.TimeStampToDateTime());
                    }
                }

                // 结束提示
                long closeTime = activityObj.CloseTime - advance;
                if (closeTime > now)
                {
                    _controller.SendNotification(string.Format(closeTitle, name), string.Format(closeDesc, name),
                        closeTime.TimeStampToDateTime());
                }
            }
        }

        [Event(EventIdDef.EnterGameAfter)]
        public void OnEnterGameAfter(IEvent e)
        {
            // Clears anything left from a previous session once the game is entered.
            _initialized = true;

            _controller.CancelAllNotifications();
        }

        [Event((SysEventIdDef)SysEventDef.OnAppResume)]
        public void OnForeground(IEvent e)
        {
            if (!_initialized)
                return;

            // Removes scheduled notifications while the player is in the app.
            _controller.CancelAllNotifications();
        }

        [Event((SysEventIdDef)SysEventDef.OnAppPause)]
        public void OnBackground(IEvent e)
        {
            if (!_initialized)
                return;

            // Cancelling first means only the set built during this pause remains scheduled, so
            // repeated pauses do not pile up copies.
            _controller.CancelAllNotifications();
            AddPowerNotification();
            AddScratcherNotification();
            AddOrderNotification();
            AddShopRefreshNotification();
            AddDailyTaskNotification();
            AddAdPowerNotification();
            AddActivityNotification();

            // Called after all sends.
            _controller.Dump();
        }

        #endregion

        #region static code

        /// <summary>
        /// Static, so it is fetched once from the GameApp singleton at type initialization and
        /// shared by every instance.
        /// </summary>
        private static readonly global::Game.Core.Configs.IConfigReader Reader = Singleton<global::Game.GameApp>.Instance().GetConfigReader();

        #endregion
    }
}
