/*
 * Builds every configured gift at game entry and restores each gift's open or over state from the
 * server's saved start stamps. It then listens to resource-consumption, level, merge, area, build,
 * task, order, purchase and activity triggers to open gifts. Opened gifts are queued and their
 * windows are shown one at a time. Open times are reported to the server, and end times are kept
 * in player prefs to enforce a cooldown before a gift can reopen. OnActivate must cache the
 * sibling modules first. EnterGameAfter then fills the gift tables and registers triggers, and
 * AfterEnterScene queues the daily popups and drains the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Common;
using Google.Protobuf.Collections;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using XlsxConvert.Auto.PayConf;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Pay;
using Hotfix.Game.Modules.Pay.Shipping;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.Functor;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.UI.TimeLimitGift;
using Hotfix.Game.UI.TimeLimitGift.GiftClass;
using UnityEngine;
using vFrame.Core.Events;
using Game.Constant;
using EventIdDef = Game.Constant.EventIdDef;

namespace Hotfix.Game.Modules.TimeLimitGift
{
    public class TimeLimitGiftModule: ModuleBase
    {
        /// <summary>
        /// Cooldown added to a gift's stored end time in CheckGiftTrigger; a trigger is ignored
        /// until end time plus this value has passed on the server clock.
        /// </summary>
        public static readonly int TimeLimitGiftInterval = FunctionUtils.GetIntValue(75);
        /// <summary>
        /// Prefs key that stores, per player and gift, the day of month on which the gift last
        /// auto-popped, so each open gift pops at most once per day.
        /// </summary>
        private readonly string PrefsKeyGiftPopup = "GiftPopupDay";

        public readonly Dictionary<TimeLimitGiftType, Type> TimeLimitGiftTypeDic =
            new Dictionary<TimeLimitGiftType, Type>()
            {
                {TimeLimitGiftType.NoviceGift, typeof(NormalGift)}
            };
        /// <summary>
        /// InitGiftList adds every config record to the NoviceGift list only.
        /// </summary>
        public readonly Dictionary<TimeLimitGiftType, List<TimeLimitGiftObj>> TimeLimitGiftListDic =
            new Dictionary<TimeLimitGiftType, List<TimeLimitGiftObj>>()
            {
                {TimeLimitGiftType.NoviceGift, new List<TimeLimitGiftObj>()},
                {TimeLimitGiftType.IslandGift, new List<TimeLimitGiftObj>()}
            };

        /// <summary>
        /// Gift objects keyed by GiftId, filled by InitGiftList; Dictionary.Add throws if the
        /// config holds a duplicate GiftId.
        /// </summary>
        public readonly Dictionary<int, TimeLimitGiftObj> TimeLimitGiftDic = new Dictionary<int, TimeLimitGiftObj>();
        /// <summary>
        /// Gift ids in insertion order without duplicates; GetGiftsByScene walks this list, so the
        /// order here is the display order.
        /// </summary>
        public readonly List<int> ContentBtn = new List<int>();
        /// <summary>
        /// Gift ids waiting for their window; ChangeGiftState and AfterEnterSceneCheck enqueue,
        /// OnTriggerDirect dequeues.
        /// </summary>
        private readonly Queue<int> _waitOpenGiftQueue = new Queue<int>();
        /// <summary>
        /// Gift ids already queued for display during this session; AfterEnterSceneCheck uses it to
        /// avoid queueing the same gift twice.
        /// </summary>
        private readonly Dictionary<int, bool> LoginPopGiftDict = new Dictionary<int, bool>();

        private AreaModule _areaModule;
        private SceneModule _sceneModule;
        private PlayerModule _playerModule;
        private ActivityModule _activityModule;
        private GiftTriggersModule _giftTriggersModule;
        private PlayerActionReportModule _playerActionReportModule;
        private const string TimeLimitGiftEndKey   = "TimeLimitGiftEndKey";
        /// <summary>
        /// Non-zero only while Purchase is awaiting the pay module.
        /// </summary>
        private       int    _giftIdBeingPurchased = 0;
        public int GiftIdBeingPurchased => _giftIdBeingPurchased;

        /// <summary>
        /// Running totals: pay starts from the login message, diamond and power from the
        /// enter-scene data, and OnSyncTrigger adds each new purchase or consumption to them.
        /// </summary>
        private int _totalPay;
        private int _totalConsumeDiamond;
        private int _totalConsumePower;
        /// <summary>
        /// Copy of the server's giftId to start-stamp map; SendGiftOpenTimeToSever writes open
        /// times, with 0 for once-gifts, and RemoveGift writes -1, which GetAvailableGiftId treats
        /// as used up.
        /// </summary>
        private Dictionary<int, long> _saveGiftData;
        protected override void OnActivate()
        {
            base.OnActivate();
            // Every event handler below relies on these cached modules, so activation must precede
            // the game-entry events.
            _areaModule = GetModule<AreaModule>();
            _sceneModule = GetModule<SceneModule>();
            _playerModule = GetModule<PlayerModule>();
            _activityModule = GetModule<ActivityModule>();
            _giftTriggersModule = GetModule<GiftTriggersModule>();
            _playerActionReportModule = GetModule<PlayerActionReportModule>();
        }

        public void AddContentBtn(int giftId)
        {
            // Keeps ContentBtn free of duplicates, so repeated calls for one gift are harmless.
            if (!ContentBtn.Contains(giftId))
                ContentBtn.Add(giftId);
        }  
        [Event(EventIdDef.EnterGameAfter)]
        public void LoadGiftInfoEvent(IEvent e)
        {
            var context = e.GetContext() as EnterGameContext;
            // Gift data must be loaded before triggers are registered, because trigger callbacks
            // look gifts up in TimeLimitGiftDic.
            LoadGiftInfo(context.Data);
            RegisterTrigger();
        }
        
        [Event(EventIdDef.AfterEnterScene)]
        public async UniTaskVoid AfterEnterSceneCheck(IEvent e)
        {
            // Runs first so gifts opened by already-open activities are queued and marked in
            // LoginPopGiftDict before the daily popup pass below.
            CheckActTrigger();
            foreach (TimeLimitGiftObj giftObj in TimeLimitGiftDic.Values)
            {
                if (giftObj.State == GiftState.Open)
                {
                    PayConf_Gift_Record curRecord = GameApp.Instance().GetConfigReader()
                        .GetRecord<PayConf_Gift_Record>("GiftId", giftObj.GiftId);
                    DateTime nowTime = HotfixApp.Instance().GetNetworkManager().GetGameServerDateTime();
                    // Only open gifts whose config asks for a popup are considered, and a gift
                    // with no config record is skipped.
                    if (curRecord != null && curRecord.PopUp != 0)
                    {
                        int prefDay = PlayerPrefsUtils.GetInt(PrefsKeyGiftPopup, _playerModule.UID,giftObj.GiftId.ToString());
                        // Only the day of month is compared: a stored 5 on a day that is also the
                        // 5th means the gift already popped and is skipped.
                        if (prefDay != nowTime.Day)
                        {
                            // An activity gift that was already bought in activity 20 is not
                            // popped again.
                            if (!(giftObj.GiftClass == TimeLimitGiftClass.ActGift &&
                                  _activityModule.HasPurchaseActGift(20, curRecord.GiftId)))
                            {
                                // Already queued this session (for example by CheckActTrigger
                                // above), so only today's day is recorded and the gift is not
                                // queued a second time.
                                if (LoginPopGiftDict.ContainsKey(giftObj.GiftId))
                                {
                                    PlayerPrefsUtils.SetInt(PrefsKeyGiftPopup, _playerModule.UID,giftObj.GiftId.ToString(), nowTime.Day);
                                    PlayerPrefsUtils.Save();
                                    continue;
                                }
                                LoginPopGiftDict[giftObj.GiftId] = true;
                                _waitOpenGiftQueue.Enqueue(giftObj.GiftId);
                                PlayerPrefsUtils.SetInt(PrefsKeyGiftPopup, _playerModule.UID,giftObj.GiftId.ToString(), nowTime.Day);
                                PlayerPrefsUtils.Save();
                            }
                        }
                    }
                }
            }

            // Shows every queued window in order, including those queued by CheckActTrigger.
            await OnTriggerDirect();
        }

        private void LoadGiftInfo(S2C_EnterScene data)
        {
            // Order matters: LoadServeGiftInfo looks gifts up in the dictionary that InitGiftList
            // fills.
            InitGiftList();
            LoadServeGiftInfo(data.TimeGifts);
            LoadTotalData(data.AccUseDiamond, data.Scene.AccUseAction);
        }

        public int GetTotalConsumeDiamond()
        {
            return _totalConsumeDiamond;
        }

        public int GetTotalConsumePower()
        {
            return _totalConsumePower;
        }

        [Event(EventIdDef.UserLogin)]
        public void OnUserLogin(IEvent e)
        {
            // Any other context type is ignored and leaves the pay total unchanged.
            var loginToTimeMessage = e.GetContext() as S2C_Login;
            if (loginToTimeMessage == null)
                return;
            _totalPay = loginToTimeMessage.TotalPay;
        }
        private void LoadTotalData(int diamond, int power)
        {
            _totalConsumeDiamond = diamond;
            _totalConsumePower = power;
        }

        public Dictionary<int,long> SaveGiftData()
        {
            return _saveGiftData;
        }

        /// <summary>
        /// Opens at most one gift: the first gift for the current scene with the power-consumption
        /// trigger that is neither open nor over and whose threshold is reached. For example, with
        /// 120 power consumed and a condition of 100, the gift opens. Unlike trigger-driven gifts,
        /// it shows its window directly instead of going through the queue.
        /// </summary>
        public async UniTask OpenPowerGift()
        {
            var curSceneId = _sceneModule.CurrentSceneId;
            var dispatcher = GameApp.Instance().GetEventDispatcher();
            long serverStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            foreach (var gift in TimeLimitGiftDic.Values)
            {
                if (gift.SceneId != curSceneId || gift.State == GiftState.Over ||
                    gift.State == GiftState.Open || gift.Trigger != TimeLimitGiftTrigger.PowerConsumeTrigger ||
                    _totalConsumePower < gift.TriggerCondition)
                    continue;
                
                gift.State = GiftState.Open;
                if (gift.GiftClass == TimeLimitGiftClass.TimeLimit)
                {
                    // Only time-limited gifts restart their countdown; other classes keep their
                    // previous StartTime.
                    gift.StartTime = serverStamp;
                }
                // Once-gifts report an open time of 0, and every other class reports the current
                // server stamp.
                SendGiftOpenTimeToSever(gift.GiftId, gift.GiftClass == TimeLimitGiftClass.OnceGift? 0:serverStamp);
                dispatcher.DispatchEvent(EventIdDef.CreatGiftContent, gift);
                await View.CreateTopView<TimeLimitGiftWindow>(GetDestroyToken(), GetWindowPrefab(gift.Interface), false,
                    gift);
                break;
            }
        }
        
        /// <summary>
        /// Each server value is the gift's start stamp; a gift stays open while the elapsed time is
        /// below its ContinueTime. For example, with now 10000, start 9000 and ContinueTime 3600,
        /// the elapsed 1000 keeps it Open with StartTime 9000. Ids missing from the config stay in
        /// _saveGiftData but change no gift.
        /// </summary>
        private void LoadServeGiftInfo(MapField<int, long> giftDataList)
        {
            _saveGiftData = new Dictionary<int, long>(giftDataList);
            long serverStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            foreach (var gift in giftDataList)
            {
                if (!TimeLimitGiftDic.ContainsKey(gift.Key)) continue;

                var giftObj = TimeLimitGiftDic[gift.Key];
                // A stored -1 makes the elapsed value now+1, so such a gift becomes Over unless
                // its ContinueTime exceeds that.
                if (serverStamp - gift.Value < giftObj.ContinueTime)
                {
                    giftObj.State = GiftState.Open;
                    giftObj.StartTime = gift.Value;
                }
                else
                {
                    giftObj.State = GiftState.Over;
                }
            }
        }

        private void RegisterTrigger()
        {
            var reader = GameApp.Instance().GetConfigReader();
            // Triggers are registered only when function switch 2004 is 1; otherwise no gift opens
            // through triggers.
            if (1 != FunctionUtils.GetIntValue(2004))
                return;

            var universalTriggerModule = GetModule<UniversalTriggerModule>();
            var asyncHandler = new UTHFunctorAsync(OnAsyncTrigger, TriggerPriorityDef.ShowGift);

            // Each trigger type gets two handlers: the sync one updates totals, opens gifts and
            // fills the queue, and the async one at ShowGift priority drains the queue.
            UniversalTriggerArgs triggerArgs = new UTAConsumeResource(ResourceType.Power);
            universalTriggerModule.AddTrigger(TriggerTypeDef.ConsumeResource, triggerArgs, OnSyncTrigger);
            universalTriggerModule.AddTrigger(TriggerTypeDef.ConsumeResource, triggerArgs, asyncHandler);

            triggerArgs = new UTAConsumeResource(ResourceType.Diamond);
            universalTriggerModule.AddTrigger(TriggerTypeDef.ConsumeResource, triggerArgs, OnSyncTrigger);
            universalTriggerModule.AddTrigger(TriggerTypeDef.ConsumeResource, triggerArgs, asyncHandler);

            triggerArgs = new UTASceneLevelUp(1, 0);
            universalTriggerModule.AddTrigger(TriggerTypeDef.SceneLevelUp, triggerArgs, OnSyncTrigger);
            universalTriggerModule.AddTrigger(TriggerTypeDef.SceneLevelUp, triggerArgs, asyncHandler);

            triggerArgs = new UTAMergeGoods(0);
            universalTriggerModule.AddTrigger(TriggerTypeDef.MergeGoods, triggerArgs, OnSyncTrigger);
            universalTriggerModule.AddTrigger(TriggerTypeDef.MergeGoods, triggerArgs, asyncHandler);

            universalTriggerModule.AddTrigger(TriggerTypeDef.ActiveAnyArea, UniversalTriggerArgs.Empty, OnSyncTrigger);
            universalTriggerModule.AddTrigger(TriggerTypeDef.ActiveAnyArea, UniversalTriggerArgs.Empty, asyncHandler);

            triggerArgs = new UTACompleteBuildGoods(0);
            universalTriggerModule.AddTrigger(TriggerTypeDef.CompleteBuildGoods, triggerArgs, OnSyncTrigger);
            universalTriggerModule.AddTrigger(TriggerTypeDef.CompleteBuildGoods, triggerArgs, asyncHandler);

            universalTriggerModule.AddTrigger(TriggerTypeDef.FinishMainTask, UniversalTriggerArgs.Empty, OnSyncTrigger);
            universalTriggerModule.AddTrigger(TriggerTypeDef.FinishMainTask, UniversalTriggerArgs.Empty, asyncHandler);
            
            universalTriggerModule.AddTrigger(TriggerTypeDef.Purchase, UniversalTriggerArgs.Empty, OnSyncTrigger);
            universalTriggerModule.AddTrigger(TriggerTypeDef.Purchase, UniversalTriggerArgs.Empty, asyncHandler);

            universalTriggerModule.AddTrigger(TriggerTypeDef.CompleteAnyOrders, UniversalTriggerArgs.Empty, OnSyncTrigger);
            universalTriggerModule.AddTrigger(TriggerTypeDef.CompleteAnyOrders, UniversalTriggerArgs.Empty, asyncHandler);

            triggerArgs = new UTAOpenActivity();
            universalTriggerModule.AddTrigger(TriggerTypeDef.OpenActivity, triggerArgs, OnSyncTrigger);
            universalTriggerModule.AddTrigger(TriggerTypeDef.OpenActivity, triggerArgs, asyncHandler);
        }

        /// <summary>
        /// Translates each trigger result into a gift trigger type plus a judge value, such as an
        /// id, a level or a running total, and passes both to ChangeGiftState. Result types not
        /// listed here are ignored.
        /// </summary>
        private void OnSyncTrigger(IUniversalTrigger trigger)
        {
            var result = trigger.GetResult();
            switch (result)
            {
                case UTRActiveAnyArea utraArea:
                    ChangeGiftState(TimeLimitGiftTrigger.AreaTrigger, utraArea.AreaId);
                    break;
                case UTRMergeGoods utraMerge:
                    ChangeGiftState(TimeLimitGiftTrigger.MergeTrigger, utraMerge.GoodsId);
                    break;
                case UTRSceneLevelUp utraSceneLevel:
                    ChangeGiftState(TimeLimitGiftTrigger.LevelTrigger, utraSceneLevel.Level);
                    break;
                case UTRConsumeResource utraConsumeResource:
                    if (utraConsumeResource.ResourceType == ResourceType.Diamond)
                    {
                        // Diamond and power totals accumulate here, so the judge value is the
                        // lifetime total rather than the single consumption.
                        _totalConsumeDiamond += utraConsumeResource.DeltaValue;
                        ChangeGiftState(TimeLimitGiftTrigger.DiamondConsumeTrigger, _totalConsumeDiamond);
                    }
                    else if (utraConsumeResource.ResourceType == ResourceType.Power)
                    {
                        _totalConsumePower += utraConsumeResource.DeltaValue;
                        // Power consumption only opens gifts in scene 1, though the total is still
                        // updated in every scene.
                        if(_sceneModule.CurrentSceneId == 1)
                            ChangeGiftState(TimeLimitGiftTrigger.PowerConsume, _totalConsumePower);
                    }
                    break;
                case UTRCompleteBuildGoods utraBuild:
                    ChangeGiftState(TimeLimitGiftTrigger.BuildTrigger, utraBuild.ToGoodsId);
                    break;
                case UTRFinishMainTask utraTask:
                    ChangeGiftState(TimeLimitGiftTrigger.FinishMainTask, utraTask.TaskId);
                    break;
                case UTRCompleteAnyOrders _:
                    ChangeGiftState(TimeLimitGiftTrigger.CompleteOrder, 0);
                    break;
                case UTRPurchase utraPay:
                    PayConf_Pay_Record payRecord = GameApp.Instance().GetConfigReader()
                        .GetRecord<PayConf_Pay_Record>("PayId", utraPay.PayId);
                    // A PayId without a pay record adds nothing to the total.
                    if (payRecord is null)
                        break;
                    // Example: a total of 30 and a record with Money 6 give a judge value of 36.
                    var addRmb = payRecord.Money;
                    _totalPay += addRmb;
                    ChangeGiftState(TimeLimitGiftTrigger.MoneyConsume, _totalPay);
                    break;
                case UTROpenActivity utraOpenActivity:
                    ChangeGiftState(TimeLimitGiftTrigger.OpenActType, utraOpenActivity.ActId);
                    break;  
            }
        }

        private void CheckActTrigger()
        {
            // Fires the activity trigger once for each activity that is currently open, using its
            // id as the judge value.
            foreach (KeyValuePair<int, ActivityObj> activityObj in _activityModule.ActDic)
            {
                if (activityObj.Value.State != ActivityStateType.Open) continue;
                ChangeGiftState(TimeLimitGiftTrigger.OpenActType, activityObj.Value.ActivityId);
            }
        }
        /// <summary>
        /// Decides whether a matched trigger may open this gift. It rejects an unknown id and a
        /// gift that is already open. It also rejects an over gift unless the trigger is
        /// repeatable, a gift still inside its cooldown, and a gift whose optional second or third
        /// condition fails.
        /// </summary>
        private bool CheckGiftTrigger(GiftTrigger giftTrigger, int giftId)
        {
            if (!TimeLimitGiftDic.TryGetValue(giftId, out var timeLimitGiftObj))
                return false;
            if (timeLimitGiftObj.State == GiftState.Open)
                return false;
            if (!giftTrigger.Repeatable && timeLimitGiftObj.State == GiftState.Over)
                return false;
            long endTime = LoadGiftEndTime(giftId);
            long now = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            // Example: with end 1000, interval 300 and now 1200, 1300 is still ahead of now, so
            // the trigger is rejected; a gift with no stored end time reads as 0.
            if (endTime + TimeLimitGiftInterval > now)
                return false;
            if (giftTrigger.Config.Type2 > 0 && !CheckGiftTriggerCondition((TimeLimitGiftTrigger)giftTrigger.Config.Type2, giftTrigger.Conditions2))
                return false;
            if (giftTrigger.Config.Type3 > 0 && !CheckGiftTriggerCondition((TimeLimitGiftTrigger)giftTrigger.Config.Type3, giftTrigger.Conditions3))
                return false;
            return true;
        }

        /// <summary>
        /// Only the first condition value is used, and an empty list yields 0, so threshold checks
        /// then pass. Trigger types not handled here always return false.
        /// </summary>
        private bool CheckGiftTriggerCondition(TimeLimitGiftTrigger triggerType, List<int> conditions)
        {
            var condition = conditions.FirstOrDefault();
            switch (triggerType)
            {
                case TimeLimitGiftTrigger.LevelTrigger:
                    if (_sceneModule.CurrentLevel >= condition)
                        return true;
                    break;
                case TimeLimitGiftTrigger.PowerConsumeTrigger:
                    if (_totalConsumePower >= condition)
                        return true;
                    break;
                case TimeLimitGiftTrigger.AreaTrigger:  
                {
                    var area = _areaModule.GetArea(condition);
                    if (area != null && area.State == AreaState.Unlocked)
                        return true;
                }
                    break;
                case TimeLimitGiftTrigger.DiamondConsumeTrigger:
                    if (_totalConsumeDiamond >= condition)
                        return true;
                    break;
                case TimeLimitGiftTrigger.OpenActType:
                    // This only checks that the activity is known, not whether it is open.
                    if (_activityModule.ActDic.TryGetValue(condition, out _))
                        return true;
                    break;
                case TimeLimitGiftTrigger.MoneyConsume:
                    if (_totalPay >= condition)
                        return true;
                    break;
            }
            return false;
        }

        /// <summary>
        /// Walks the trigger's gift ids in order and returns the first id that has no saved entry
        /// or whose saved value is not -1. For example, with ids [11,12,13] and saved {11:-1,
        /// 12:500}, it returns 12. When every id is -1 it returns the last id, and an empty list
        /// returns 0.
        /// </summary>
        private int GetAvailableGiftId(GiftTrigger giftTrigger)
        {
            if (giftTrigger is null)
                return 0;
            var availableId = 0;
            var idArray = giftTrigger.GetGiftIds();
            for (var index = 0; index < idArray.Count; ++index)
            {
                availableId = idArray[index];
                if (!_saveGiftData.TryGetValue(availableId, out var startTime) || startTime != -1)
                    break;
            }
           
            return availableId;
        }

        /// <summary>
        /// On any failure giftId ends as 0, so callers can rely on it only when the method returns
        /// true.
        /// </summary>
        private bool CheckGiftTrigger(GiftTrigger giftTrigger, out int giftId)
        {
            giftId = 0;
            if (giftTrigger is null)
                return false;
            giftId = GetAvailableGiftId(giftTrigger);
            if (giftId <= 0)
                return false;
            if (!CheckGiftTrigger(giftTrigger, giftId))
            {
                giftId = 0;
                return false;
            }

            return true;
        }

        /// <summary>
        /// For each trigger config matching this type and judge value, it opens the chosen gift,
        /// queues it for display, reports its open time and announces it with CreatGiftContent. It
        /// shows no window itself; the async handler or AfterEnterSceneCheck drains the queue
        /// afterwards.
        /// </summary>
        private void ChangeGiftState(TimeLimitGiftTrigger trigger, int judge)
        {
            var eventDispatcher = GameApp.Instance().GetEventDispatcher();
            long serverStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            foreach (GiftTrigger giftTrigger in _giftTriggersModule.TryMatchGiftTrigger(trigger, judge))
            {
                if (!CheckGiftTrigger(giftTrigger, out int giftId) || !TimeLimitGiftDic.TryGetValue(giftId, out var giftObj))
                    continue;
                // Marking the gift here stops AfterEnterSceneCheck from queueing it a second time
                // in the same session.
                LoginPopGiftDict[giftObj.GiftId] = true;
                _waitOpenGiftQueue.Enqueue(giftObj.GiftId);
                giftObj.State = GiftState.Open;
                if (giftObj.GiftClass == TimeLimitGiftClass.TimeLimit)
                {
                    giftObj.StartTime = serverStamp;
                }
                else if (giftObj.GiftClass == TimeLimitGiftClass.ActGift)
                {
                    // Activity gifts take their start from activity 20 rather than the server
                    // clock, and other classes keep the StartTime they already had.
                    giftObj.StartTime =
                        _activityModule.GetActGiftStartTime(20);
                }
                
                SendGiftOpenTimeToSever(giftObj.GiftId, giftObj.GiftClass == TimeLimitGiftClass.OnceGift? 0:serverStamp);
                eventDispatcher.DispatchEvent(EventIdDef.CreatGiftContent, giftObj);
            }
        }
        public string GetWindowPrefab(int index)
        {
            // The prefab is chosen by the gift's Interface number, so Interface 2 loads
            // TimeLimitGifWindow2.prefab.
            return $"Assets/Bundles/UI/UIView/TimeLimitGift/Prefabs/TimeLimitGifWindow{index}.prefab";
        }
        private async UniTask OnAsyncTrigger(IUniversalTrigger trigger, CancellationToken token)
        {
            // The trigger and token are not used; any trigger simply flushes whatever
            // ChangeGiftState queued.
            await OnTriggerDirect();
        }

        private async UniTask OnTriggerDirect()
        {
            var reader = GameApp.Instance().GetConfigReader();
            // The same function switch 2004 gate as RegisterTrigger; when it is off, queued gifts
            // stay in the queue.
            if (1 != FunctionUtils.GetIntValue(2004))
                return;
            while (_waitOpenGiftQueue.Count > 0)
            {
                var giftId = _waitOpenGiftQueue.Dequeue();
                if (TimeLimitGiftDic.TryGetValue(giftId, out var giftObj))
                {
                    int curSceneId = _sceneModule.CurrentSceneId;
                    // A gift whose GiftScene excludes the current scene is dropped from the queue,
                    // not put back.
                    if (!SceneUtils.CheckSceneIdIn(giftObj.GiftScene, curSceneId))
                    {
                        continue;
                    }
                    var uiObj = await View.CreateTopView<TimeLimitGiftWindow>(GetDestroyToken(),
                                    GetWindowPrefab(giftObj.Interface), false, giftObj);
                    if (uiObj != null)
                    {
                        // Waiting until the window is recycled shows windows one at a time, and
                        // ids queued during the wait are still handled because the loop rechecks
                        // Count.
                        await uiObj.WaitForRecycle(GetDestroyToken());
                    }
                }
            }
        }

        private void InitGiftList()
        {
            // Every gift record becomes a NoviceGift-typed object in the Waiting state; its class
            // and trigger come from casting the record's numeric fields.
            GameApp.Instance().GetConfigReader().TraverseAllRecord<PayConf_Gift_Record>((record) =>
            {
                var timeLimitGiftObj = new TimeLimitGiftObj(TimeLimitGiftType.NoviceGift,
                    (TimeLimitGiftClass) record.Types_,
                    record.GiftId, record.Name, record.Icon, record.Price,
                    record.PayId, record.SceneId, record.Time, record.Discount,
                    record.Description, (TimeLimitGiftTrigger) record.Trigger,
                    record.TriggerConditions, record.Reward, record.Interface, record.GiftScene,record.ItemIcon1,record.ItemIcon2,record.ExtraGiftName,record.Tag);
                timeLimitGiftObj.State = GiftState.Waiting;
                TimeLimitGiftDic.Add(timeLimitGiftObj.GiftId, timeLimitGiftObj);
                TimeLimitGiftListDic[TimeLimitGiftType.NoviceGift].Add(timeLimitGiftObj);
            });
        }

        /// <summary>
        /// Removing a gift hides its button, marks it as used up for GetAvailableGiftId and stores
        /// the current time as its end, which starts the cooldown checked in CheckGiftTrigger. Its
        /// State is left unchanged.
        /// </summary>
        public void RemoveGift(int giftId)
        {   
            ContentBtn.Remove(giftId);
            _saveGiftData[giftId] = -1;
            SaveGiftEndTime(giftId);
        }
        private void SaveGiftEndTime(int giftId)
        {
            long serverStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            // Stored per player and gift as a string of the server stamp, read back by
            // LoadGiftEndTime.
            PlayerPrefsUtils.SetString(TimeLimitGiftEndKey, _playerModule.UID, giftId.ToString(),
                serverStamp.ToString());
            PlayerPrefsUtils.Save();
        }

        private long LoadGiftEndTime(int giftId)
        {
            // A missing entry defaults to "0", and text that does not parse also yields 0, so
            // either case counts as ended long ago.
            var configStrValue = PlayerPrefsUtils.GetString(TimeLimitGiftEndKey, _playerModule.UID, giftId.ToString(),"0");
            if(long.TryParse(configStrValue, System.Globalization.NumberStyles.Float, 
                   System.Globalization.CultureInfo.InvariantCulture, out long value))
                return value;
            return 0;
        }
        private void SendGiftOpenTimeToSever(int giftId, long openTime)
        {
            // The open time is queued as a player action report, and the same value is kept
            // locally so later lookups see it without a server round trip.
            PARTimeLimitGiftOpen actionRecord = new PARTimeLimitGiftOpen
            {
                GiftId = giftId,
                OpenTime = openTime
            };
            _playerActionReportModule.AddActionRecord(actionRecord);
            if (_saveGiftData.ContainsKey(giftId))
            {
                _saveGiftData[giftId] = openTime;
            }
            else
            {
                _saveGiftData.Add(giftId, openTime);
            }
        }

        public GiftState GetGiftState(int giftId)
        {
            if (TimeLimitGiftDic.TryGetValue(giftId, out TimeLimitGiftObj giftObj))
            {
                return giftObj.State;
            }

            // An id unknown to the config reads as Waiting rather than failing.
            return GiftState.Waiting;
        }

        public async UniTask<bool> Purchase(int giftId, Vector3 bubblePos)
        {
            // Exposes the gift id to other code while the pay module's purchase is awaited, then
            // clears it to 0.
            this._giftIdBeingPurchased = giftId;
            bool purchaseResult = await this.GetModule<PayModule>()
                .Purchase(EmShopType.Gift,giftId,ShippingExtraData.ToUI(bubblePos));
            this._giftIdBeingPurchased = 0;
            
            return purchaseResult;
        }
        
        public void GiftOver(int curGiftGiftId)
        {
            // The indexer throws KeyNotFoundException for an id that is not in the config.
            TimeLimitGiftDic[curGiftGiftId].State = GiftState.Over;
        }

        /// <summary>
        /// Opens the first-ad-spirit gift for the current scene, but only when the feature switch
        /// is on and the ad spirit has been played exactly once in this scene. If that gift is
        /// already open or over, the method returns without looking at other gifts.
        /// </summary>
        public async UniTask OpenAdSpiritGift()
        {
            var reader = GameApp.Instance().GetConfigReader();
            if (FunctionUtils.GetIntValue(2004) != 1)
                return;

            int curSceneId = _sceneModule.CurrentSceneId;
            if (_playerModule.GetPlayAdSpiritCount(curSceneId) != 1)
                return;

            foreach (TimeLimitGiftObj giftObj in TimeLimitGiftDic.Values)
            {
                if (giftObj.Trigger == TimeLimitGiftTrigger.FirstAdSpirit && giftObj.SceneId == curSceneId)
                {
                    if (giftObj.State == GiftState.Over || giftObj.State == GiftState.Open)
                        return;
                    long serverStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
                    giftObj.State = GiftState.Open;
                    if (giftObj.GiftClass == TimeLimitGiftClass.TimeLimit)
                    {
                        giftObj.StartTime = serverStamp;
                    }

                    SendGiftOpenTimeToSever(giftObj.GiftId, giftObj.GiftClass == TimeLimitGiftClass.OnceGift ? 0 : serverStamp);
                    // Here the window is created before CreatGiftContent is dispatched, and one
                    // gift at most is opened.
                    await View.CreateTopView<TimeLimitGiftWindow>(GetDestroyToken(),
                        GetWindowPrefab(giftObj.Interface)
                        , false, giftObj);
                    GameApp.Instance().GetEventDispatcher()
                        .DispatchEvent(EventIdDef.CreatGiftContent, giftObj);
                    break;
                }
            }
        }
        /// <summary>
        /// Lists the content-button gifts for a scene in ContentBtn order, keeping only open,
        /// non-once gifts that belong to the scene and still have time left.
        /// </summary>
        private List<TimeLimitGiftObj> GetGiftsByScene(int sceneId)
        {
            List<TimeLimitGiftObj> validGiftList = new List<TimeLimitGiftObj>();
            long serverStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            foreach (int id in ContentBtn)
            {
                if (!TimeLimitGiftDic.TryGetValue(id, out var gift) || gift is null) continue;// 防止数据表改变导致模块无法识别
                if (gift.State != GiftState.Open || gift.GiftClass == TimeLimitGiftClass.OnceGift) continue;
                if (!SceneUtils.CheckSceneIdIn(gift.GiftScene, sceneId)) continue;
                // Example: with ContinueTime 3600, StartTime 1000 and now 4700, the remaining time
                // is 3600-3700 = -100, so the gift is left out.
                if (gift.ContinueTime - (serverStamp - gift.StartTime) <= 0) continue;
                validGiftList.Add(gift);
            }

            return validGiftList;
        }

        // 取出当前关卡存在的所有礼包
        public List<TimeLimitGiftObj> GetGifts()
        {
            // Uses the scene current at the time of the call, so results change after a scene
            // switch.
            var sceneId = _sceneModule.CurrentSceneId;
            return GetGiftsByScene(sceneId);
        }
    }
}
