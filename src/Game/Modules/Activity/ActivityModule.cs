/*
 * Keeps the client-side state of activities in ActDic, seeded at activation from local config
 * records and then merged with the server's activity data when the game is entered. Progress
 * arrives through the AddActivity overloads, either as direct grants or as collected bubbles. It
 * is clamped to the last award threshold and turned into award tiers by GetNextIndex, which the
 * percent, claim and popup checks build on. State changes, progress and tier crossings are
 * announced through the shared event dispatcher, and openings and diamond purchases are queued on
 * the action report module. Universal triggers registered after entering the game open novice
 * activities on level-up, show activity and grow-fund panels, and leave an island scene when its
 * activity ends, while SaveOpenActData and SaveOpenActivityIds write the opened activities back
 * out.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game.Utils;
using Game;
using Game.Constant;
using Game.Core.Configs;
using Game.Network;
using Google.Protobuf.Collections;
using XlsxConvert.Auto.ActivityConf;
using XlsxConvert.Auto.PayConf;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using Hotfix.Engine.Views;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Player.Actions;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.CreateTopView;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.Functor;
using Hotfix.Game.Modules.UniversalTriggers.Results;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Activity;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using Clientproto;
using Google.Protobuf;
using Hotfix.Game;

namespace Hotfix.Game.Modules.Activity
{
    public class ActivityModule : ModuleBase
    {
        /// <summary>
        /// Both island kinds share the island handling: lookup by scene, the extra leave-scene
        /// trigger, and the scene check in OnLeaveScene.
        /// </summary>
        public static bool IsActivityIslandType(ActivityType actType) => actType == ActivityType.ActivityIsland || actType == ActivityType.MythicalIsland;

        protected override void OnActivate()
        {
            base.OnActivate();
            // Cached in a static field, so every reader of DiamondToCoinNum sees the value loaded
            // by the most recent activation.
            DiamondToCoinNum = FunctionUtils.GetIntValue(27);
            // Sibling modules are resolved once here; every later method assumes OnActivate has
            // already run.
            _sceneModule = GetModule<SceneModule>();
            _bubbleModule = GetModule<BubbleModule>();
            _playerModule = GetModule<PlayerModule>();
            _triggerModule = GetModule<UniversalTriggerModule>();
            _reportModule = GetModule<PlayerActionReportModule>();

            // Builds the novice activities from config, but only for records with Classification 1
            // and Switch 1; server-driven activities are added later in LoadServeActivityInfo.
            _reader.TraverseAllRecord<ActivityConf_Activity_Record>(record =>
            {
                if (record.Classification != 1 || record.Switch != 1)
                    return;

                var act = new ActivityObj(record, record.BuyDiamond);

                // Scans the whole award table once per activity record, keeping every row whose Id
                // matches AwardListId in traversal order; that order defines the tier indexes used
                // everywhere else, so thresholds are expected to be ascending.
                _reader.TraverseAllRecord<ActivityConf_Award_Record>(a =>
                {
                    if (a.Id == act.AwardListId)
                        act.AwardList.Add(new CommActAward
                        {
                            Progress = a.Progress,
                            Award = a.Award,
                            Amount = a.Amount,
                            PayAward = a.PayAward,
                            PayAmount = a.PayAmount,
                            Spirit = a.Spirit,
                            Level=a.Level
                        });
                });

                // _noviceActivities keeps config order, which decides which novice activity
                // CreatNextActivityNovice opens first.
                _noviceActivities.Add(act.ActivityId);
                // Dictionary.Add throws if two enabled records share an id.
                ActDic.Add(act.ActivityId, act);
            });
        }

        [Hotfix.Engine.Base.Components.Event(EventIdDef.EnterGameAfter)]
        public void LoadActivityInfoEvent(IEvent e)
        {
            // The cast result is used without a null check, so this handler expects an
            // EnterGameContext on this event.
            var c = e.GetContext() as Scene.EnterGameContext;
            // Triggers are registered before the server data is loaded, because
            // LoadServeActivityInfo calls AddActivityTrigger, which expects the trigger module to
            // be ready.
            RegisterTrigger();
            LoadServeActivityInfo(c.Data.ActDataList);
            // Runs after the server load, so novice ids the server reports as finished end up Over
            // even if ChangeActivityState computed another state for them.
            SetNoviceFinishedAct(c.Data.NewNoviceFinishActIdList);
        }

        /// <summary>
        /// 检查活动是否是当前场景的活动
        /// </summary>
        /// <param name="actId"></param>
        /// <returns></returns>
        public bool CheckIsCurrentSceneActivity(int actId)
        {
            // Tests the current scene against SceneIds, not ActivitySceneIds; the island lookups
            // below use ActivitySceneIds.
            return ActDic.TryGetValue(actId, out var act) && act.SceneIds.Contains(_sceneModule.CurrentSceneId);
        }

        /// <summary>
        ///  获取活动岛信息
        /// </summary>
        /// <returns></returns>
        public ActivityObj GetActivityIslandInfo()
        {
            // Returns the first island activity that is not Over, in ActDic enumeration order, or
            // null if there is none.
            foreach (var act in ActDic.Values)
            {
                if (IsActivityIslandType(act.ActType) && act.State != ActivityStateType.Over)
                {
                    return act;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Same as GetActivityIslandInfo, but the activity's ActivitySceneIds must also contain the
        /// given scene.
        /// </summary>
        public ActivityObj GetActivityIslandInfoBySceneId(int sceneId)
        {
            foreach (var act in ActDic.Values)
            {
                if (IsActivityIslandType(act.ActType) && act.State != ActivityStateType.Over&&
                    act.ActivitySceneIds.Contains(sceneId))
                {
                    return act;
                }
            }

            return null;
        }

        /// <summary>
        /// 创建下一个新手活动
        /// </summary>
        /// <param name="level"></param>
        public void CreatNextActivityNovice(int level)
        {
            // Walks the novice list in config order. An Open entry stops the walk so no second one
            // is opened. An Over entry with a CloseTime has already run and is skipped. Entries
            // that are Over with CloseTime 0, or not yet started, get another chance through
            // CreatNewActivityNovice.
            foreach (var actId in _noviceActivities)
            {
                var act = ActDic[actId];
                if (act.State == ActivityStateType.Open)
                    return;
                if (act.State == ActivityStateType.Over && act.CloseTime > 0)
                    continue;

                if (CreatNewActivityNovice(level, act))
                    return;
            }
        }

        /// <summary>
        /// Opens one novice activity if the level lies in [OpenLevel, EndLevel]. A level below the
        /// range leaves the state untouched. A level above it marks the activity Over but keeps
        /// CloseTime, so the entry can be checked again later. Returns true only when the activity
        /// was opened.
        /// </summary>
        private bool CreatNewActivityNovice(int level, ActivityObj act)
        {
            if (level < act.OpenLevel)
                return false;

            if (level > act.EndLevel)
            {
                act.State = ActivityStateType.Over;
                return false;
            }

            act.State = ActivityStateType.Open;
            // The open window is measured in server time, e.g. a stamp of 1000 and Time 600 give
            // StartTime 1000 and CloseTime 1600.
            var time = _network.GetGameServerStamp();
            act.StartTime = time;
            act.CloseTime = time + act.Time;
            SendOpenTimeToSever(act.ActivityId, time);
            // Added to the opened list so SaveOpenActData persists this activity from now on.
            AddOpenedActivityIds(act.ActivityId);

            // The UI events go out before AddActivityTrigger, so the top button and loop handler
            // exist before any popup trigger can fire.
            _dispatcher.DispatchEvent(EventId.CreateActivityTopBtn, act);
            _dispatcher.DispatchEvent(EventId.AddActivityLoopEvent, act.ActivityId);
            _dispatcher.DispatchEvent(EventId.ActivityOnStateChange, act.ActivityId);
            AddActivityTrigger(act);
            return true;
        }

        /// <summary>
        /// 发送开启时间到服务器
        /// </summary>
        /// <param name="actId"></param>
        /// <param name="openTime"></param>
        private void SendOpenTimeToSever(int actId, long openTime)
        {
            // Queued as a player action record instead of sent directly, so the report module
            // decides when it reaches the server.
            var openTimeRe = new PAROpenActivity
            {
                ActId = actId,
                OpenTime = openTime
            };
            _reportModule.AddActionRecord(openTimeRe);
        }

        /// <summary>
        /// 创建活动气泡
        /// </summary>
        /// <param name="type"></param>
        /// <param name="progressValue"></param>
        /// <param name="entity"></param>
        /// <param name="delay"></param>
        public void CreateActivityElf(ActivityType type, int progressValue, GoodsEntity entity, int delay = 0)
        {
            // Non-positive progress or a missing entity creates no bubble.
            if (progressValue <= 0 || entity == null)
            {
                return;
            }

            var time = _network.GetGameServerStamp();
            int sceneId = _sceneModule.CurrentSceneId;
            // Only the first activity that matches is used. It must be of the requested type,
            // include the current scene in ActivitySceneIds, be Open before CloseTime, and not yet
            // be at its maximum progress. The bubble is registered on the activity by
            // CreateProgressBubble and its id travels in the event context.
            foreach (var act in ActDic.Values)
            {
                if (act.ActType == type && act.ActivitySceneIds.Contains(sceneId) &&
                    act.State == ActivityStateType.Open && time < act.CloseTime &&
                    act.CurProgress < GetMaxProgress(act.ActivityId))
                {
                    _dispatcher.DispatchEvent(EventId.CreateActivityElf, new CreateActivityElfContext(
                        new ActivityElfContext(act.ActivityId, act.CreateProgressBubble(progressValue)),
                        entity.TileOrigin,
                        entity.GetIntProperty(210),
                        delay
                    ));
                    return;
                }
            }
        }

        /// <summary>
        /// 添加假的活动进度(获得资源)
        /// </summary>
        public void AddActivity(ActivityType type, int totalActivity, ResourceAddEventContext context)
        {
            // Grants from resources reuse the general overload with ResourceAddEffect as the
            // follow-up event.
            AddActivity(type, totalActivity, EventIdDef.ResourceAddEffect, context);
        }

        /// <summary>
        /// 添加假的活动进度(普通情况)
        /// </summary>
        public void AddActivity(ActivityType type, int value, EventIdDef eventId, object eventContext = null)
        {
            // Non-positive values are ignored here, although the ActivityObj overload itself would
            // clamp a negative result at zero.
            if (value <= 0)
            {
                return;
            }

            foreach (var act in ActDic.Values)
            {
                // Progress goes to the first activity of this type that accepts it. The follow-up
                // event is skipped once every tier has been reached, i.e. when GetNextIndex
                // returns AwardList.Count.
                if (act.ActType == type && AddActivity(act, value))
                {
                    if (GetNextIndex(act.ActivityId) != act.AwardList.Count)
                        _dispatcher.DispatchEvent((int) eventId, eventContext);
                    return;
                }
            }
        }

        /// <summary>
        /// Handles a collected progress bubble. An unknown activity or bubble id still raises
        /// ActivityElfCollected, so the view can drop the bubble even when no progress is added.
        /// </summary>
        public void AddActivity(ActivityElfContext context, Vector3 position)
        {
            if (!ActDic.TryGetValue(context.ActivityId, out var act) ||
                !act.BubbleDic.TryGetValue(context.BubbleId, out var progressBubble))
            {
                _dispatcher.DispatchEvent(EventId.ActivityElfCollected, context);
                return;
            }

            var addPoint = progressBubble.Progress;
            // The effect plays only when the progress was actually accepted; a closed activity or
            // a scene outside SceneIds adds nothing.
            if (addPoint > 0 && AddActivity(act, addPoint))
            {
                var eff = new UIPlayEffectEventContext(position, 300);
                eff.ResourcesContexts.Add(new ResourcesContext(ResourceType.Activity, addPoint));
                _dispatcher.DispatchEvent(EventId.EffectPlay, eff);
            }

            // Reaching the maximum clears every remaining bubble and removes the top button. In
            // that branch ActivityElfCollected is not raised for this bubble.
            if (act.CurProgress >= GetMaxProgress(act.ActivityId))
            {
                act.BubbleDic.Clear(); //全部清理掉
                _dispatcher.DispatchEvent(EventId.RemoveActTopBtn, act.ActivityId);
            }
            else
            {
                act.BubbleDic.Remove(context.BubbleId);
                _dispatcher.DispatchEvent(EventId.ActivityElfCollected, context);
            }
        }

        /// <summary>
        /// Applies a progress delta and reports the tiers it crosses. Rejects it unless the
        /// activity is Open, the server time is before CloseTime and the current scene is in
        /// SceneIds. The result is clamped to [0, GetMaxProgress]. Example with thresholds 10, 20,
        /// 40 and progress 15: adding 30 gives 45, clamped to 40; the next index moves from 1 to 3,
        /// so ActivityIndexChanged fires for 1 and 2.
        /// </summary>
        public bool AddActivity(ActivityObj activityObj, int value)
        {
            var time = _network.GetGameServerStamp();

            int sceneId = _sceneModule.CurrentSceneId;

            if (activityObj.State != ActivityStateType.Open || time >= activityObj.CloseTime)
                return false;

            if (!activityObj.SceneIds.Contains(sceneId))
                return false;

            var ret = activityObj.ActivityId;
            var maxIndex = GetMaxProgress(ret);

            // Captured before the change so the loop below can list every tier the delta crosses.
            var nextIndex = GetNextIndex(ret);
            activityObj.CurProgress = Math.Max(0, activityObj.CurProgress + value);

            // Fired before the clamp on the next line, but the event is delayed 1300 ms, so
            // listeners read the clamped value.
            UpdateProgress(activityObj.ActivityId, 1300).Forget();
            activityObj.CurProgress = Math.Min(activityObj.CurProgress, maxIndex);

            var currentNextIndex = GetNextIndex(ret);
            for (var i = nextIndex; i < currentNextIndex; i++)
            {
                _dispatcher.DispatchEvent(EventId.ActivityIndexChanged, (activityObj.ActivityId, i));
            }

            // Remembers the last activity that accepted progress, which GetIndex exposes.
            _index = activityObj.ActivityId;
            return true;
        }

        private async UniTaskVoid UpdateProgress(int actId, int delay = 0)
        {
            // The delay is tied to the module's destroy token, so the progress event is not raised
            // once the module is destroyed.
            await UniTask.Delay(TimeSpan.FromMilliseconds(delay), cancellationToken: GetDestroyToken());
            _dispatcher.DispatchEvent(EventId.ActivityProgress, actId);
        }

        /// <summary>
        /// 购买活动(钻石)
        /// </summary>
        /// <param name="activityId"></param>
        public void Purchase(int activityId)
        {
            // Indexer lookup: an unknown id throws KeyNotFoundException.
            var activity = ActDic[activityId];

            var purchaseActRe = new PARPurchaseVoucher
            {
                ActId = activity.ActivityId
            };
            // The report carries both the diamonds spent and, after subtraction, the remaining
            // balance, so the order of these lines matters.
            purchaseActRe.Resource.SubResources.Add((int) ResourceType.Diamond, activity.PayCost);

            _playerModule.SubtractionPlayerResources(ResourceType.Diamond, activity.PayCost);

            purchaseActRe.Resource.Resources.Add((int) ResourceType.Diamond, _playerModule.Diamond);
            _reportModule.AddActionRecord(purchaseActRe);
            activity.HasPay = true;

            _dispatcher.DispatchEvent(EventId.ActivityProgress, activity.ActivityId);
            _dispatcher.DispatchEvent(EventId.ActivityNotice);
        }

        public void PurchaseGrowFund(int activityId, int payCost)
        {
            var activity = ActDic[activityId];
            // A cost of zero or less marks the fund as bought without touching diamonds or sending
            // a report.
            if (payCost > 0)
            {
                var purchaseActRe = new PARPurchaseVoucher
                {
                    ActId = activity.ActivityId
                };
                // Checks the balance first so the notification can be shown without a failed
                // subtraction. The result of the subtraction is still checked below, and on either
                // failure HasPay stays unchanged.
                if (_playerModule.Diamond < payCost)
                {
                    HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_200096");
                    return;
                }

                purchaseActRe.Resource.SubResources.Add((int) ResourceType.Diamond, payCost);

                if (!_playerModule.SubtractionPlayerResources(ResourceType.Diamond, payCost))
                {
                    HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_200096");
                    return;
                }

                purchaseActRe.Resource.Resources.Add((int) ResourceType.Diamond, _playerModule.Diamond);
                _reportModule.AddActionRecord(purchaseActRe);
            }

            activity.HasPay = true;
        }

        /// <summary>
        /// Marks the gift as bought on every Open activity of the type, using RecvProgresses keyed
        /// by gift id rather than by tier index.
        /// </summary>
        public void PurchaseActGift(int actType, int giftId)
        {
            foreach (var a in ActDic.Values)
            {
                if (a.ActType == (ActivityType) actType && a.State == ActivityStateType.Open)
                {
                    a.RecvProgresses[giftId] = true;
                }
            }
        }

        /// <summary>
        /// Only the first Open activity of the type decides, in ActDic order; with no such activity
        /// the answer is false.
        /// </summary>
        public bool HasPurchaseActGift(int actType, int giftId)
        {
            foreach (var a in ActDic.Values)
            {
                if (a.ActType == (ActivityType) actType && a.State == ActivityStateType.Open)
                {
                    if (!a.RecvProgresses.ContainsKey(giftId))
                    {
                        return false;
                    }
                    else
                    {
                        return a.RecvProgresses[giftId];
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gives the OpenTime of the first Open activity of the type, or 0 when none is open.
        /// </summary>
        public long GetActGiftStartTime(int actType)
        {
            foreach (var a in ActDic.Values)
            {
                if (a.ActType == (ActivityType) actType && a.State == ActivityStateType.Open)
                {
                    return a.OpenTime;
                }
            }

            return 0;
        }

        /// <summary>
        /// 购买等级
        /// </summary>
        /// <param name="actId"></param>
        /// <param name="nextLevel"></param>
        public void BuyLevel(int actId, int nextLevel)
        {
            var act = ActDic[actId];
            // Deducts diamonds equal to the Level field of award entry nextLevel - 1, then sets
            // progress to the threshold of entry nextLevel. nextLevel must therefore be between 1
            // and AwardList.Count - 1, or the list indexer throws.
            _playerModule.SubtractionPlayerResources(ResourceType.Diamond, act.AwardList[nextLevel - 1].Level);
            act.CurProgress = act.AwardList[nextLevel].Progress;

            _dispatcher.DispatchEvent(EventId.ActivityProgress, actId);
            // Only the target tier is announced, even when more than one tier is skipped.
            _dispatcher.DispatchEvent(EventId.ActivityIndexChanged, (actId, nextLevel));
        }

        /// <summary>
        /// 获得奖励
        /// </summary>
        /// <param name="activityId"></param>
        /// <returns></returns>
        public List<int> GetAward(int activityId)
        {
            var activity = ActDic[activityId];

            var ret = new List<int>();
            for (var i = 0; i < activity.AwardList.Count; i++)
            {
                if (!activity.RecvProgresses.ContainsKey(i) && activity.CurProgress >= activity.AwardList[i].Progress)
                {
                    for (int j = 0; j < activity.AwardList[i].Amount; j++)
                    {
                        ret.Add(activity.AwardList[i].Award);
                    }

                    // Marking before returning keeps a second call from paying the same tier
                    // twice.
                    activity.RecvProgresses[i] = true;
                }

                if (activity.HasPay && !activity.PayRecvProgresses.ContainsKey(i) &&
                    activity.CurProgress >= activity.AwardList[i].Progress)
                {
                    for (int j = 0; j < activity.AwardList[i].PayAmount; j++)
                    {
                        ret.Add(activity.AwardList[i].PayAward);
                    }

                    activity.PayRecvProgresses[i] = true;
                }
            }

            // Raised even when nothing was claimed and the returned list is empty.
            _dispatcher.DispatchEvent(EventId.ActivityProgress, activity.ActivityId);
            return ret;
        }

        public int GetIndex() => _index;

        /// <summary>
        /// 创建活动资源和UI特效的参数
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="eventContext"></param>
        /// <returns></returns>
        public void CreatResourceAddEventContexts(GoodsEntity entity, ref ResourceAddEventContext eventContext)
        {
            var resourcesContexts = new List<ResourcesContext>();
            var addActivity = entity.GetIntProperty(243, 0);
            if (addActivity > 0)
            {
                var resContext = new ResourcesContext(ResourceType.Activity, addActivity);
                resourcesContexts.Add(resContext);
            }

            eventContext.ResourceAddContexts.Add(new ResourceAddContext(entity.EntityId, resourcesContexts));
        }

        #region 状态检测

        /// <summary>
        /// 是否有在活期间的活动(活动开启并在开启时间内Or活动永久开启)
        /// </summary>
        /// <param name="activityType">活动类型</param>
        /// <param name="ignoreScene">是否忽略场景检查</param>
        /// <returns></returns>
        public bool HasValidActivity(ActivityType activityType, bool ignoreScene = false)
        {
            var time = _network.GetGameServerStamp();
            int sceneId = _sceneModule.CurrentSceneId;

            foreach (var act in ActDic.Values)
            {
                if (act.ActType == activityType && act.State == ActivityStateType.Open)
                {
                    if (!ignoreScene && !act.SceneIds.Contains(sceneId))
                    {
                        continue;
                    }

                    switch (act.ActClass)
                    {
                        //本地活动
                        case ActivityClass.Local:
                            if (time >= act.CloseTime)
                                continue;
                            break;

                        //预览+实际时间
                        case ActivityClass.Sever:
                            if (time < act.OpenTime || time >= act.CloseTime)
                                continue;
                            break;

                        //跨服定时,没有预览时间
                        case ActivityClass.SeverNoLimit:
                            if (time < act.OpenTime || time >= act.CloseTime)
                                continue;
                            break;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 切换本地活动状态
        /// </summary>
        /// <param name="actObj"></param>
        /// <param name="sendEvent"></param>
        public void ChangeActivityState(ActivityObj actObj, bool sendEvent = true)
        {
            var time = _network.GetGameServerStamp();
            var lastState = actObj.State;

            if (actObj.ActClass == ActivityClass.Local)
            {
                actObj.State = time >= actObj.CloseTime || time < actObj.OpenTime
                    ? ActivityStateType.Over
                    : ActivityStateType.Open;
            }
            else if (actObj.ActClass == ActivityClass.Sever || actObj.ActClass == ActivityClass.SeverNoLimit)
            {
                if (time < actObj.PreviewTime || time >= actObj.CloseTime)
                {
                    actObj.State = ActivityStateType.Over;
                }
                else
                {
                    actObj.State = time < actObj.OpenTime ? ActivityStateType.Preview : ActivityStateType.Open;
                }
            }
            else if (actObj.ActClass == ActivityClass.Pernanment)
            {
                actObj.State = ActivityStateType.Open;
            }
            else
            {
                actObj.State = ActivityStateType.Over;
            }

            if (sendEvent && actObj.State != lastState)
            {
                _dispatcher.DispatchEvent(EventId.ActivityOnStateChange, actObj.ActivityId);
            }
        }

        #endregion

        /// <summary>
        /// Builds the save data for each opened activity, in the order it was opened. Ids come from
        /// _openedActivityIds and are looked up with the indexer, so each one must still be in
        /// ActDic.
        /// </summary>
        public IEnumerable<ActData> SaveOpenActData()
        {
            var result = new List<ActData>();
            foreach (var id in _openedActivityIds)
            {
                var act = ActDic[id];
                var item = new ActData
                {
                    ActId = act.ActivityId,
                    CommActData = new CommActData
                    {
                        CurProgress = act.CurProgress,
                        Bubbles = {act.BubbleDic},
                        BubbleIndex = act.BubbleMaxId,
                    },
                };

                foreach (var r in act.RecvProgresses)
                {
                    item.CommActData.RecvProgresses[r.Key] = true;
                }

                foreach (var r in act.PayRecvProgresses)
                {
                    item.CommActData.PayRecvProgresses[r.Key] = true;
                }

                item.CommActData.HasPay = act.HasPay;
                // Stored inverted: 0 when the popup has been shown. LoadServeActivityInfo reads 0
                // back as shown, but only for activities that are Over.
                item.CommActData.HasPopUp = act.HasPopUp ? 0 : 1;
                // Local activities save the StartTime they got when opened on the client; the
                // others save their server OpenTime.
                item.OpenTime = act.ActClass == ActivityClass.Local ? act.StartTime : act.OpenTime;
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Replaces the field's contents rather than appending.
        /// </summary>
        public void SaveOpenActivityIds(RepeatedField<int> actIds)
        {
            actIds.Clear();
            actIds.AddRange(_openedActivityIds);
        }

        /// <summary>
        /// Returns the live list, so changes made by the caller alter which activities are saved.
        /// </summary>
        public List<int> GetOpenedActivityIds()
        {
            return _openedActivityIds;
        }

        /// <summary>
        /// Keeps each id once while preserving first-open order.
        /// </summary>
        private void AddOpenedActivityIds(int actId)
        {
            if (_openedActivityIds.Contains(actId))
            {
                return;
            }

            _openedActivityIds.Add(actId);
        }

        /// <summary>
        /// Ids without an entry in ActDic are ignored.
        /// </summary>
        private void SetNoviceFinishedAct(RepeatedField<int> hasFinishNoviceList)
        {
            foreach (var actId in hasFinishNoviceList)
            {
                if (ActDic.TryGetValue(actId, out var act))
                {
                    act.State = ActivityStateType.Over;
                }
            }
        }

        /// <summary>
        /// Merges the server's activity list in two passes. The first pass updates or creates every
        /// known activity and computes its state, then ActivityInfoLoaded is raised with the full
        /// dictionary. Only after that does the second pass raise the per-activity UI events and
        /// add triggers, so handlers see every activity already loaded.
        /// </summary>
        public void LoadServeActivityInfo(RepeatedField<ActData> actDataList)
        {
            if (actDataList == null || actDataList.Count <= 0)
            {
                return;
            }

            foreach (var item in actDataList)
            {
                // An enum value with no name formats as a number, which TryParse accepts, so
                // IsDefined is what rejects activity types unknown to this client.
                if (!Enum.TryParse(item.ActType.ToString(), out ActivityType activityType) ||
                    !Enum.IsDefined(typeof(ActivityType), activityType))
                    continue;

                var actId = item.ActId;
                if (ActDic.TryGetValue(actId, out var actObj))
                {
                    var commActData = item.CommActData;

                    // For activities already built from config, the server supplies the run window
                    // and progress. The received-tier maps are merged key by key rather than
                    // replaced.
                    actObj.StartTime = item.OpenTime;
                    actObj.CloseTime = item.EndTime;
                    actObj.CurProgress = commActData.CurProgress;
                    actObj.HasPay = commActData.HasPay;
                    foreach (var a in commActData.RecvProgresses)
                    {
                        actObj.RecvProgresses[a.Key] = a.Value;
                    }

                    foreach (var a in commActData.PayRecvProgresses)
                    {
                        actObj.PayRecvProgresses[a.Key] = a.Value;
                    }
                }
                else
                {
                    // Activities missing from config are created from server data with the
                    // constructor chosen by Classification 2, 4 or 3; any other classification is
                    // skipped.
                    if (item.Classification == 2)
                        actObj = new ActivityObj(item);
                    else if (item.Classification == 4)
                        actObj = new ActivityObj(item, 1);
                    else if (item.Classification == 3)
                        actObj = new ActivityObj(item, true);
                    else
                        continue;

                    ActDic.Add(actId, actObj);
                }


                actObj.LoadServerBubble(item.CommActData.BubbleIndex, item.CommActData.Bubbles);

                // State is computed without an event here, because the events are raised in the
                // second pass.
                ChangeActivityState(actObj, false);

                // The popup only counts as shown for an activity that has ended and whose saved
                // flag is 0.
                actObj.HasPopUp =
                    actObj.State == ActivityStateType.Over && item.CommActData.HasPopUp == 0;

                // Every loaded activity is marked opened, so the next save writes it back.
                AddOpenedActivityIds(actObj.ActivityId);
            }

            _dispatcher.DispatchEvent(EventId.ActivityInfoLoaded, ActDic);

            // The same type filter as the first pass keeps the two passes in step.
            foreach (var item in actDataList)
            {
                if (!Enum.TryParse(item.ActType.ToString(), out ActivityType tryparse) ||
                    !Enum.IsDefined(typeof(ActivityType), tryparse))
                    continue;

                var actId = item.ActId;
                if (ActDic.TryGetValue(actId, out var act))
                {
                    _dispatcher.DispatchEvent(EventId.CreateActivityTopBtn, act);
                    _dispatcher.DispatchEvent(EventId.ActivityProgress, actId);
                    _dispatcher.DispatchEvent(EventId.ActivityOnStateChange, actId);
                    AddActivityTrigger(act);
                }
            }
        }

        #region 触发器活动开始结束

        /// <summary>
        /// Clears earlier registrations first, so entering the game again does not add duplicates.
        /// Two separate SceneLevelUp triggers are added: one opens novice activities synchronously,
        /// the other shows grow-fund panels at ShowGift priority.
        /// </summary>
        private void RegisterTrigger()
        {
            UnRegisterTrigger();
            _triggers.Add(_triggerModule.AddTrigger(TriggerTypeDef.SceneLevelUp,
                new UTASceneLevelUp(1), OnLevelUp));
            _triggers.Add(_triggerModule.AddTrigger(TriggerTypeDef.ActivityLevelUp,
                UniversalTriggerArgs.Empty, new UTHCreateNonOverlayableTopView<ActivityAwardPanel>(true,
                    TriggerPriorityDef.Normal)));
            _triggers.Add(GetModule<UniversalTriggerModule>().AddTrigger(TriggerTypeDef.SceneLevelUp, new UTASceneLevelUp(1),
                new UTHFunctorAsync(OnAsyncTrigger, TriggerPriorityDef.ShowGift)));
        }

        /// <summary>
        /// Adds at most one set of activity popup triggers per activity id. Skips the excluded
        /// types, activities without awards, and ended activities that CheckCreateActivity rejects.
        /// </summary>
        private void AddActivityTrigger(ActivityObj actObj)
        {
            if (actObj.ActType == ActivityType.VipLimitTimeFree || actObj.ActType ==ActivityType.MoneyHunt ||
                actObj.ActType == ActivityType.DragonHunt || actObj.ActType == ActivityType.TreasureLand ||
                actObj.ActType == ActivityType.ActGift)
            {
                return;
            }

            if (actObj.AwardList.Count <= 0)
                return;

            if (_addTriggerActIds.Contains(actObj.ActivityId))
            {
                return;
            }

            if (actObj.State == ActivityStateType.Over && !CheckCreateActivity(actObj))
            {
                return;
            }

            _addTriggerActIds.Add(actObj.ActivityId);
            // The open trigger shows ActivityPanel, and the over trigger goes through
            // OnActivityOver, which checks again at fire time.
            _triggers.Add(_triggerModule.AddTrigger(TriggerTypeDef.OpenActivity,
                new UTAOpenActivity(actObj.ActivityId), new UTHCreateNonOverlayableTopView<ActivityPanel>(
                    true, TriggerPriorityDef.ShowActivity)));
            _triggers.Add(_triggerModule.AddTrigger(TriggerTypeDef.ActivityOver,
                new UTAActivityOver(actObj.ActivityId), new UTHFunctorAsync(OnActivityOver,
                    TriggerPriorityDef.ShowActivity)));
            // Island activities get one more handler on the same over event, at LeaveScene
            // priority, to move the player off the island.
            if (IsActivityIslandType(actObj.ActType))
            {
                _triggers.Add(_triggerModule.AddTrigger(TriggerTypeDef.ActivityOver,
                    new UTAActivityOver(actObj.ActivityId), new UTHFunctorAsync(OnLeaveScene,
                        TriggerPriorityDef.LeaveScene)));
            }
        }

        /// <summary>
        /// Rechecks eligibility when the trigger fires, since rewards may have been claimed after
        /// it was added. It waits for the non-overlay slot before showing the panel, then holds the
        /// trigger until the panel is recycled.
        /// </summary>
        private async UniTask OnActivityOver(IUniversalTrigger trigger, System.Threading.CancellationToken token)
        {
            var result = trigger.GetResult() as UTRActivityOver;
            if (result == null)
                return;
            if (!ActDic.TryGetValue(result.ActId, out var actObj))
                return;
            if (!CheckCreateActivity(actObj))
                return;

            var hold = new UTHNonOverlayableCtrl(token);
            await hold.WaitUntilAvailable();
            var res = await View.CreateTopView<ActivityPanel>(token, trigger);
            if (res != null)
                await res.WaitForRecycle(token);
        }

        /// <summary>
        /// 离开活动岛时活动结束触发
        /// </summary>
        private async UniTask OnLeaveScene(IUniversalTrigger trigger, System.Threading.CancellationToken token)
        {
            var result = trigger.GetResult() as UTRActivityOver;

            if (result == null)
                return;

            // Runs only for island activities.
            if (!IsActivityIslandType(result.ActType))
                return;

            if (!ActDic.TryGetValue(result.ActId, out var actObj))
                return;

            // The scene's property 108 must equal this activity's id, and the player must be on
            // the activity's island scene, for the exit to happen.
            var mainId = _sceneModule.CurrentScene.GetIntProperty(108);
            if (actObj.ActivityId != mainId)
                return;

            var sceneId = _sceneModule.CurrentSceneId;
            if (sceneId == actObj.GetIslandActivitySceneId())
            {
                // Order matters: the message is shown first, then the island's bubble data is
                // dropped, and the scene changes after a 2000 ms pause.
                await ShowMessageBox(LocalizationUtils.GetLocalizedText("ID_LEAVE_SCENE"));
                _bubbleModule.DropBubbleDataByScene(sceneId);
                await UniTask.Delay(2000, cancellationToken: GetDestroyToken());
                await GetModule<SceneSwitchModule>().ChangeScene(1);
            }
        }

        /// <summary>
        /// Removes every trigger this module added and forgets which activities had triggers, so
        /// AddActivityTrigger can add them again.
        /// </summary>
        private void UnRegisterTrigger()
        {
            foreach (var trigger in _triggers)
            {
                _triggerModule.RemoveTrigger(trigger);
            }

            _triggers.Clear();
            _addTriggerActIds.Clear();
        }

        private void OnLevelUp(IUniversalTrigger trigger)
        {
            // Results that are not UTRSceneLevelUp are ignored.
            var result = trigger.GetResult() as UTRSceneLevelUp;
            if (result != null)
            {
                var level = result.Level;
                CreatNextActivityNovice(level);
            }
        }

        /// <summary>
        /// Opens the grow-fund panel for each CommGift with GiftType 1 whose activity is valid and
        /// in the current scene, has an award entry with Level equal to the new level, and has not
        /// been bought. Panels are awaited one by one, so several matches are shown in turn.
        /// </summary>
        public async UniTask OnSceneLevelChange(int level)
        {
            var _reader = vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetConfigReader();
            var dict = new List<PayConf_CommGift_Record>();
            _reader.TraverseRecords<PayConf_CommGift_Record>(nameof(PayConf_CommGift_Record.GiftType), 1,
                s =>
                {
                    dict.Add(s);
                });
            foreach (var record in dict)
            {
                var acRec = _reader.GetRecord<ActivityConf_Activity_Record>(nameof(ActivityConf_Activity_Record.Id),
                    record.ActId);

                // A gift pointing to a missing activity record is logged and skipped, not thrown.
                if (acRec == null)
                {
                    vFrame.Core.Loggers.Logger.Error(LogTagDef.Config, "Reader ActivityConf_Activity_Record Config Failed, actId:{0}",
                        record.ActId);
                    continue;
                }

                // HasValidActivity checks any activity of the same type, while
                // CheckIsCurrentSceneActivity checks this specific id.
                if (!HasValidActivity((ActivityType) acRec.Type) || !CheckIsCurrentSceneActivity(acRec.Id))
                    continue;

                var awardDict = new List<ActivityConf_Award_Record>();

                _reader.TraverseRecords<ActivityConf_Award_Record>(nameof(ActivityConf_Award_Record.Id), acRec.Award,
                    s =>
                    {
                        awardDict.Add(s);
                    });
                var show = false;
                foreach (var actAward in awardDict)
                {
                    if (actAward.Level == level)
                    {
                        show = true;
                        break;
                    }
                }

                if (show)
                {
                    // The config may name an activity the client never loaded; that case is
                    // skipped.
                    if (!ActDic.TryGetValue(acRec.Id, out var actObj))
                        continue;

                    if (actObj.HasPay)
                        continue;

                    var gf = await View.CreateTopView<ActivityGrowFundPanel>(GetDestroyToken(),
                        PathUtils.Combine(ActivityPrefabDir, "ActivityGrowFundPanel.prefab"), false, actObj);
                    if (gf != null)
                        await gf.WaitForRecycle(GetDestroyToken());
                }
            }
        }

        /// <summary>
        /// Adapter from the trigger callback to OnSceneLevelChange; the trigger's own token is not
        /// passed on.
        /// </summary>
        private async UniTask OnAsyncTrigger(IUniversalTrigger trigger, System.Threading.CancellationToken token)
        {
            var result = trigger.GetResult() as UTRSceneLevelUp;
            if (result != null)
            {
                var level = result.Level;
                await OnSceneLevelChange(level);
            }
        }

        #endregion

        #region 活动进度计算

        /// <summary>
        /// Maps progress onto a bar split into AwardList.Count equal segments, shifted by 0.2. With
        /// thresholds 10, 20, 40 and progress 15: next index 1, start 10, fraction (15 - 10) / (20
        /// - 10) = 0.5, result (1 + 0.5 + 0.2) / 3 ≈ 0.567. Progress 1 gives 0 + 0.1, not above
        /// 0.2, so 0. Progress 40 or more returns 1.
        /// </summary>
        public float GetCurPercent(int actId)
        {
            var nextIndex = GetNextIndex(actId);
            var activityObj = ActDic[actId];
            // Covers a finished activity (next index equals Count) and a missing or empty one
            // (-1).
            if (nextIndex < 0 || nextIndex >= activityObj.AwardList.Count)
                return 1.0f;

            var start = nextIndex == 0 ? 0 : activityObj.AwardList[nextIndex - 1].Progress;

            var activityPercent = (activityObj.CurProgress - start) * 1.0f /
                                  (activityObj.AwardList[
                                      nextIndex == activityObj.AwardList.Count
                                          ? activityObj.AwardList.Count - 1
                                          : nextIndex].Progress - start);

            const float offset = 0.2f;
            if (!(nextIndex + activityPercent > offset))
                return 0f;
            return (nextIndex + activityPercent + offset) / activityObj.AwardList.Count;
        }

        /// <summary>
        /// The index is clamped to the last tier, so an index that is too large reads the final
        /// threshold; an unknown or empty activity gives 0.
        /// </summary>
        public int GetProgress(int actId, int index)
        {
            if (!ActDic.TryGetValue(actId, out var item) || item.AwardList.Count <= 0)
                return 0;

            return item.AwardList[Math.Min(index, item.AwardList.Count - 1)].Progress;
        }

        /// <summary>
        /// Returns the first tier whose threshold is still above CurProgress. Returns Count when
        /// every tier is reached, and -1 for an unknown or empty activity. With thresholds 10, 20,
        /// 40, progress 20 gives 2.
        /// </summary>
        public int GetNextIndex(int actId)
        {
            if (!ActDic.TryGetValue(actId, out var item) || item.AwardList.Count <= 0)
                return -1;

            for (int i = 0; i < item.AwardList.Count; i++)
            {
                if (item.CurProgress < item.AwardList[i].Progress)
                {
                    return i;
                }
            }

            return item.AwardList.Count;
        }

        /// <summary>
        /// The last entry's threshold, which is the progress cap AddActivity clamps to; 0 for an
        /// unknown or empty activity.
        /// </summary>
        public int GetMaxProgress(int actId)
        {
            if (!ActDic.TryGetValue(actId, out var item) || item.AwardList.Count <= 0)
                return 0;

            return GetProgress(actId, item.AwardList.Count - 1);
        }

        /// <summary>
        /// Looks only at the highest reached tier, nextIndex - 1. It is claimable if its free part
        /// is unclaimed, or if it is paid and its paid part is unclaimed. Lower tiers are not
        /// checked, and with nothing reached the answer is false.
        /// </summary>
        public bool CheckCouldReceiver(int activityId)
        {
            var act = ActDic[activityId];
            var nextIndex = GetNextIndex(activityId);

            if (nextIndex < 1)
                return false;

            return !act.RecvProgresses.ContainsKey(nextIndex - 1) ||
                   (act.HasPay && !act.PayRecvProgresses.ContainsKey(nextIndex - 1));
        }

        /// <summary>
        /// Depends only on payment and earlier receipt, not on CurProgress.
        /// </summary>
        public bool CheckGrowFundCouldReceive(int activityId, int index)
        {
            var activity = ActDic[activityId];
            return activity.HasPay && !activity.PayRecvProgresses.ContainsKey(index);
        }

        public bool CheckGrowFundHasRecv(int activityId, int index)
        {
            return ActDic[activityId].PayRecvProgresses.ContainsKey(index);
        }

        public bool CheckGrowFundHasBuy(int activityId)
        {
            return ActDic[activityId].HasPay;
        }

        /// <summary>
        /// Returns the paid rewards of the given tier only, once; any other index, a repeat claim
        /// or an unpaid fund gives an empty list.
        /// </summary>
        public List<int> GetGrowFundAward(int activityId, int index)
        {
            var activity = ActDic[activityId];
            var ret = new List<int>();
            for (var i = 0; i < activity.AwardList.Count; i++)
            {
                if (activity.HasPay && !activity.PayRecvProgresses.ContainsKey(i) &&
                    index == i)
                {
                    for (var j = 0; j < activity.AwardList[i].PayAmount; j++)
                    {
                        ret.Add(activity.AwardList[i].PayAward);
                    }

                    activity.PayRecvProgresses[i] = true;
                }
            }

            return ret;
        }

        #endregion

        #region 辅助函数

        /// <summary>
        /// Decides whether an activity still deserves a popup. Any state other than Over qualifies.
        /// Excluded types never do. An ended activity whose popup has not been shown qualifies when
        /// a tier is reached and either some tier is still unreached or nothing was bought. Example
        /// with 3 tiers and next index 2: 2 + 1 &lt;= 3, so true. Every other ended case falls back
        /// to CheckCouldReceiver.
        /// </summary>
        public bool CheckCreateActivity(ActivityObj actObj)
        {
            // Refreshes the state without an event so the check uses the current server time.
            ChangeActivityState(actObj, false);
            if (actObj.State != ActivityStateType.Over)
                return true;
            if (actObj.ActType == ActivityType.VipLimitTimeFree || actObj.ActType ==ActivityType.MoneyHunt ||
                actObj.ActType == ActivityType.DragonHunt || actObj.ActType == ActivityType.TreasureLand ||
                actObj.ActType == ActivityType.ActGift)
                return false;
            if (!actObj.HasPopUp)
            {
                var nextIndex = GetNextIndex(actObj.ActivityId);
                if (nextIndex > 0)
                {
                    if (nextIndex + 1 <= actObj.AwardList.Count || !actObj.HasPay)
                        return true;
                }
            }

            return CheckCouldReceiver(actObj.ActivityId);
        }

        #endregion

        #region 实例

        private const string ActivityPrefabDir = "Assets/Bundles/UI/UIView/Activity/Prefabs/";

        /// <summary>
        /// Ids in first-open order; drives saving and duplicate checks in AddOpenedActivityIds.
        /// </summary>
        private readonly List<int> _openedActivityIds = new List<int>();
        /// <summary>
        /// Public and mutable; every activity lookup in this module goes through it, keyed by
        /// activity id.
        /// </summary>
        public readonly Dictionary<int, ActivityObj> ActDic = new Dictionary<int, ActivityObj>();

        private readonly List<int> _noviceActivities = new List<int>();
        /// <summary>
        /// These services are fetched when the module object is constructed, before OnActivate.
        /// </summary>
        private readonly IConfigReader _reader = GameApp.Instance().GetConfigReader();
        private readonly INetworkManager _network = HotfixApp.Instance().GetNetworkManager();
        private readonly IEventDispatcher _dispatcher = GameApp.Instance().GetEventDispatcher();
        
        /// <summary>
        /// Activity ids whose popup triggers are already in _triggers; cleared together with them.
        /// </summary>
        private readonly List<int> _addTriggerActIds = new List<int>();
        private readonly List<IUniversalTrigger> _triggers = new List<IUniversalTrigger>();

        public static int DiamondToCoinNum;
        public const float GapLength = 123f;
        private const float Offset = 0.2f;
        /// <summary>
        /// Id of the last activity that accepted progress, set by AddActivity(ActivityObj, int).
        /// </summary>
        private int _index;

        private SceneModule _sceneModule;
        private BubbleModule _bubbleModule;
        private PlayerModule _playerModule;
        private UniversalTriggerModule _triggerModule;
        private PlayerActionReportModule _reportModule;

        #endregion
    }
}
