/*
 * Runs and persists the guide flow: it tracks which guide groups are complete (_guideList) and
 * which are in progress (_doingGuideList, with one active group in _doingGuideGroup), and
 * registers triggers that start groups. On EnterGameAfter, LoadScene copies the server's guide
 * state and registers triggers. On AfterEnterScene, the active group for the scene is picked and
 * saved. Start triggers call InstantlySaveGroup to mark a group as doing and sync it. The paired
 * RunGuideGroup trigger calls RunGroup, which builds a Group.GuideGroup whose completion callback,
 * CompleteGuideGroup, marks the group done, syncs and removes its trigger. UI code registers named
 * transforms here so guide steps can find them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Entity;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.Functor;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.GuideConf;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.Modules.Guide
{
    /// <summary>
    /// 引导模块
    /// </summary>
    public class GuideModule : ModuleBase
    {
        /// <summary>
        /// Event ids passed to the global event dispatcher. Listeners subscribe by these numbers,
        /// so they must match on both sides.
        /// </summary>
        private const int LockForceGuideEventId = 1218;
        private const int BeginGuideGroupEventId = 1213;
        private const int CompleteGuideGroupEventId = 1214;
        private const int RefreshGuideElementTransformEventId = 1217;
        /// <summary>
        /// Property key read from goods entities to get their config goods id when a group's
        /// coordinate is checked.
        /// </summary>
        private const int GoodsIdPropertyId = 201;

        private BlockModule _blockModule;
        private EventLog.EventLogModule _eventLogModule;
        // 正在进行的引导组
        private int _doingGuideGroup;
        // 完成引导组列表
        private readonly Dictionary<int, bool> _guideList = new();
        // 进行中引导组列表
        private readonly List<int> _doingGuideList = new();

        /// <summary>
        /// 触发引导的触发器 Async
        /// </summary>
        private readonly Dictionary<int, IUniversalTrigger> _utsAsync = new();
        /// <summary>
        /// 触发引导的触发器
        /// </summary>
        private readonly Dictionary<int, IUniversalTrigger> _uts = new();

        /// <summary>
        /// Maps an element id to the transform registered under it. A later registration with the
        /// same id replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, Transform> _elements = new();// 需要被引用的元素

        /// <summary>
        /// The group object currently executing. It is cleared only after a successful completion
        /// sync.
        /// </summary>
        private Group.GuideGroup _currentRunGuideGroup;
        protected override void OnActivate()
        {
            _blockModule = GetModule<BlockModule>();
            _eventLogModule = GetModule<EventLog.EventLogModule>();
            base.OnActivate();
        }

        protected override void OnDeactivate()
        {
            // Both trigger tables are removed so no guide callback fires after the module is
            // deactivated.
            RemoveGuideTrigger();
            RemoveAsyncGuideTrigger();
            base.OnDeactivate();
        }

        /// <summary>
        /// 执行新手引导
        /// </summary>
        /// <param name="groupId">引导组Id</param>
        public async UniTask RunGuidGroup(int groupId)
        {
            Logger.Warning(LogTagDef.Guide, "开始执行引导组，{0}", groupId);
            // The three callbacks connect the group object back to this module: step start and
            // step complete go to analytics logging, and group completion goes to
            // CompleteGuideGroup.
            _currentRunGuideGroup = new Group.GuideGroup(
                groupId,
                GetDestroyToken(),
                StartGuideStep,
                CompleteGuideStep,
                CompleteGuideGroup);

            // The await finishes when the group object's run finishes, so the RunGuideGroup
            // trigger's async handler waits for the whole group.
            await _currentRunGuideGroup.RunGuideGroup();
        }
        /// <summary>
        /// 引导组是否执行,执行过的，不会再执行
        ///  条件1：没做过
        /// </summary>
        private async UniTask RunGroup(int groupId)
        {
            // The force-guide lock is released (false) before any early return, which undoes the
            // true sent by InstantlySaveGroup.
            GameApp.Instance().GetEventDispatcher().DispatchEvent(LockForceGuideEventId, false);
            // 如果坐标不满足条件，直接记录引导
            if (!CheckGuideCoordinate(groupId))
            {
                // A group whose board coordinate no longer holds the expected goods is recorded as
                // complete without running, and that state is synced so it is not offered again.
                if (!_guideList.ContainsKey(groupId))
                {
                    _guideList.Add(groupId, true);
                }
                else
                {
                    _guideList[groupId] = true;
                }

                // Completion is only uploaded here. _doingGuideGroup and _doingGuideList are left
                // as they are.
                await SendDataToServer();
                return;
            }

            // This check comes after the coordinate check, so an already completed group with a
            // failing coordinate is still re-marked and synced.
            if (GuideGroupIsComplete(groupId))
            {
                return;
            }

            // Reached only when the coordinate matches and the group is not complete.
            await RunGuidGroup(groupId);
        }

        /// <summary>
        /// 检查引导模块物品坐标是否满足条件
        /// </summary>
        private bool CheckGuideCoordinate(string coordinate, int goodsId)
        {
            // A blank coordinate or a non-positive goods id means there is no constraint, so the
            // check passes. Malformed coordinates below also pass.
            if (string.IsNullOrWhiteSpace(coordinate) || goodsId <= 0)
            {
                return true;
            }

            // The coordinate is "x_y". For example "3_5" gives x=3, y=5, and the goods at grid
            // (3,5) is looked up. Parts after the second one are ignored.
            var goodsLocationStr = coordinate.Split('_');
            if (goodsLocationStr.Length < 2)
            {
                return true;
            }

            // Non-short-circuit & runs both parses. The check passes if either parse fails.
            var tryParseResult = int.TryParse(goodsLocationStr[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) &
                                 int.TryParse(goodsLocationStr[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y);
            if (!tryParseResult)
            {
                return true;
            }

            var goodsModule = GetModule<GoodsModule>();
            var goodsGuid = goodsModule.GetGoodsByLocation(new Vector2Int(x, y));
            // An empty cell (no guid) fails the check.
            if (goodsGuid <= 0)
            {
                return false;
            }

            var goodsEntity = HotfixApp.Instance().GetEntityManager()
                .GetEntity(EntityDef.EntityType.Goods, goodsGuid);
            // Passes only when an entity exists at that cell and its goods id property equals the
            // configured goods id.
            return goodsEntity != null &&
                   goodsEntity.GetIntProperty(GoodsIdPropertyId, 0) == goodsId;
        }

        /// <summary>
        /// 检查引导模块物品坐标是否满足条件
        /// </summary>
        private bool CheckGuideCoordinate(int groupId)
        {
            // The group record is read from config by GroupId. Both coordinate/goods pairs must
            // pass for the group to run.
            var guideGroup = GameApp.Instance().GetConfigReader()
                    .GetRecord<GuideConf_GuideGroup_Record>(nameof(GuideConf_GuideGroup_Record.GroupId),
                        groupId);

            return CheckGuideCoordinate(guideGroup.Coordinate, guideGroup.Goods) &&
                   CheckGuideCoordinate(guideGroup.Coordinate1, guideGroup.Goods1);
        }

        private void AddGuideGroupIdToDoingGuideList(int groupId)
        {
            if (groupId <= 0)
            {
                return;
            }
            // Keeps the list free of duplicates. Ids of 0 or less are ignored, so a missing
            // CurGuideId from the server adds nothing.
            if (_doingGuideList.IndexOf(groupId) >= 0)
            {
                return;
            }

            _doingGuideList.Add(groupId);
        }
        private void RemoveGuideGroupIdToDoingGuideList(int groupId)
        {
            if (groupId <= 0)
            {
                return;
            }

            var index = _doingGuideList.IndexOf(groupId);
            if (index < 0)
            {
                return;
            }
            _doingGuideList.RemoveAt(index);
        }

        /// <summary>
        /// 获取当前场景进行中的引导组
        /// </summary>
        private int GetCurrentSceneDoingGuide()
        {
            // Scans in insertion order and returns the first group that exists in config, belongs
            // to the current scene and is not complete. It returns 0 when none qualify.
            foreach (var doingGuideGroupId in _doingGuideList)
            {
                var guideGroup = GuideUtils.GetGuideGroup(doingGuideGroupId);
                if (guideGroup == null)
                {
                    continue;
                }
                if (GuideIsBelongScene(doingGuideGroupId) && !GuideGroupIsComplete(doingGuideGroupId))
                {
                    return doingGuideGroupId;
                }
            }

            return 0;
        }

        /// <summary>
        /// 加载场景
        /// </summary>
        private void LoadScene(S2C_EnterScene data)
        {
            // The completed map is rebuilt from the server snapshot on every load. The doing list
            // is not cleared, so ids from earlier loads stay in it.
            _guideList.Clear();
            foreach (var conf in data.GuideIds)
            {
                _guideList.Add(conf.Key, conf.Value);
            }

            // The single current id and the list of current ids from the server are merged into
            // one de-duplicated list.
            AddGuideGroupIdToDoingGuideList(data.CurGuideId);
            foreach (var guideGroupId in data.CurGuideIds)
            {
                AddGuideGroupIdToDoingGuideList(guideGroupId);
            }

            RegisterGuideTrigger();

            // 检查为引导
            if (_doingGuideList.Count <= 0 && _guideList.Keys.Count <= 0)
            {
                // A player with no progress at all (no doing and no completed groups) gets group 1
                // queued.
                AddGuideGroupIdToDoingGuideList(1);
            }

            // The loop does not break, so when several doing groups match the entered scene, the
            // last one in list order becomes _doingGuideGroup.
            foreach (var doingGuideGroupId in _doingGuideList)
            {
                var guideGroup = GuideUtils.GetGuideGroup(doingGuideGroupId);

                if (guideGroup == null) continue;

                if (guideGroup.SceneId != data.Scene.SceneId) continue;

                if (GuideGroupIsComplete(doingGuideGroupId)) continue;

                _doingGuideGroup = doingGuideGroupId;
            }

            // Must run after _doingGuideGroup is chosen, because it hides goods grids for that
            // group only.
            SetHideGoodsGrids();
        }

        private void SetHideGoodsGrids()
        {
            if (_doingGuideGroup <= 0) return;

            if (GuideGroupIsComplete(_doingGuideGroup)) return;

            // The grids come from the group's config and are handed to BlockModule, which hides
            // goods views on them.
            var blockGrids = GuideUtils.ParseHideGoodsViewGrids(_doingGuideGroup);
            _blockModule.AddHideGoodsViewGrids(blockGrids);
        }

        [Event(EventIdDef.EnterGameAfter)]
        public void OnLoadScene(IEvent e)
        {
            // The context is cast with as, so a context of another type makes this line throw a
            // NullReferenceException.
            var data = (e.GetContext() as EnterGameContext).Data;
            LoadScene(data);
        }

        [Event(EventIdDef.AfterEnterScene)]
        public void OnAfterEnterScene(IEvent e)
        {
            // Groups flagged for pass-triggering whose condition already holds are added to the
            // doing list first, so the selection below can pick them.
            CheckPassGuideCondition();

            // This overwrites the value chosen in LoadScene with the first current-scene group
            // from the doing list.
            _doingGuideGroup = GetCurrentSceneDoingGuide();

            if (_doingGuideGroup > 0 && !GuideGroupIsComplete(_doingGuideGroup))
            {
                // Fire-and-forget: scene entry does not wait for the sync before continuing.
                InstantlySaveGroup(_doingGuideGroup).Forget();
            }
        }
        /// <summary>
        /// 关卡引导开始条件
        /// </summary>
        public void CheckPassGuideCondition()
        {
            var groups = GuideUtils.GetAllGroup();
            var sceneModule = GetModule<SceneModule>();
            foreach (var guideGroup in groups)
            {
                // Only groups with PassGuideIsTrigger set, not yet complete and in the current
                // scene are evaluated.
                if (guideGroup.PassGuideIsTrigger == 0) continue;
                if (GuideGroupIsComplete(guideGroup.GroupId)) continue;

                if (sceneModule.CurrentSceneId != guideGroup.SceneId) continue;

                if (!CheckConditions(guideGroup)) continue;

                AddGuideGroupIdToDoingGuideList(guideGroup.GroupId);
            }
        }
        /// <summary>
        /// 检查引导开始条件
        /// </summary>
        public bool CheckConditions(GuideConf_GuideGroup_Record record)
        {
            // Only UnLockArea can return true. Every other trigger type reports its condition as
            // unmet here.
            var guideTriggerDef = (GuideTriggerDef)record.TriggerType;
            switch (guideTriggerDef)
            {
                case GuideTriggerDef.None:
                    return false;
                case GuideTriggerDef.GetNewMainTask:
                    return false;
                case GuideTriggerDef.CompleteGuideGroup:
                    return false;
                case GuideTriggerDef.UnLockArea:
                    var module = GetModule<AreaModule>();
                    // The parse result is ignored. When parsing fails, areaId stays 0 and area 0
                    // is looked up.
                    int.TryParse(record.TriggerParam, NumberStyles.Float, CultureInfo.InvariantCulture, out var areaId);

                    var area = module.GetArea(areaId);
                    if (area == null) return false;

                    return area.State == AreaState.Activated;
                case GuideTriggerDef.AfterEnterScene:
                    return false;
            }

            return false;
        }

        private bool GuideIsBelongScene(int groupId)
        {
            var guideGroup = GuideUtils.GetGuideGroup(groupId);
            if (guideGroup == null) return false;

            var sceneModule = GetModule<SceneModule>();
            return sceneModule.CurrentSceneId == guideGroup.SceneId;
        }

        public void RegisterGuideTrigger()
        {
            // Run-group triggers are rebuilt from scratch. The other trigger table is not cleared,
            // and each Create method skips a group that already has an entry.
            RemoveAsyncGuideTrigger();
            var records = GuideUtils.GetAllGroup();
            foreach (var r in records)
            {
                // Completed groups get no triggers. A group completed later has its start trigger
                // removed in CompleteGuideGroup.
                if (GuideGroupIsComplete(r.GroupId)) continue;
                CreateGuideTrigger(r);
            }
        }
        public void RemoveAsyncGuideTrigger()
        {
            var triggerModule = GetModule<UniversalTriggerModule>();
            foreach (var pair in _utsAsync)
            {
                triggerModule.RemoveTrigger(pair.Value);
            }

            _utsAsync.Clear();
        }
        public void RemoveGuideTrigger()
        {
            var triggerModule = GetModule<UniversalTriggerModule>();
            foreach (var pair in _uts)
            {
                triggerModule.RemoveTrigger(pair.Value);
            }

            _uts.Clear();
        }
        public bool GuideGroupIsComplete(int groupId)
        {
            // An id missing from the map, or present with false, counts as not complete.
            return _guideList.TryGetValue(groupId, out var result) && result;
        }
        public bool GuideGroupIsDoing(int groupId)
        {
            // Compares only against the single active group, not the doing list.
            return _doingGuideGroup == groupId;
        }


        private void CreateGuideTrigger(GuideConf_GuideGroup_Record record)
        {
            // Each start type adds two triggers: one that calls InstantlySaveGroup when the event
            // occurs, and the shared RunGuideGroup trigger that runs the group.
            var guideTriggerDef = (GuideTriggerDef)record.TriggerType;
            switch (guideTriggerDef)
            {
                case GuideTriggerDef.GetNewMainTask:
                    // The parameter is parsed as a double and then cast, so "12" gives 12 and
                    // "12.7" truncates to 12. An unparseable value logs an error and registers
                    // neither trigger.
                    if (!double.TryParse(record.TriggerParam, NumberStyles.Float, CultureInfo.InvariantCulture,
                            out var taskId))
                    {
                        Logger.Error(LogTagDef.View, "触发参数配置错误: {0}, groupId: {1}", record.TriggerParam, record.GroupId);
                        return;
                    }
                    CreateGetNewTaskTrigger(record.GroupId, (int)taskId);
                    CreateRunGroupTrigger(record.GroupId);
                    break;
                case GuideTriggerDef.CompleteGuideGroup:
                    if (!double.TryParse(record.TriggerParam, NumberStyles.Float, CultureInfo.InvariantCulture,
                            out var guideGroupId))
                    {
                        Logger.Error(LogTagDef.View, "触发参数配置错误: {0}, groupId: {1}", record.TriggerParam, record.GroupId);
                        return;
                    }
                    CreateCompleteGuideTrigger(record.GroupId, (int)guideGroupId);
                    CreateRunGroupTrigger(record.GroupId);
                    break;
                case GuideTriggerDef.UnLockArea:
                    if (!double.TryParse(record.TriggerParam, NumberStyles.Float, CultureInfo.InvariantCulture,
                            out var areaId))
                    {
                        Logger.Error(LogTagDef.View, "触发参数配置错误: {0}, groupId: {1}", record.TriggerParam, record.GroupId);
                        return;
                    }
                    CreateUnlockAreaTrigger(record.GroupId, (int)areaId);
                    CreateRunGroupTrigger(record.GroupId);
                    break;
                case GuideTriggerDef.AfterEnterScene:
                    if (!double.TryParse(record.TriggerParam, NumberStyles.Float, CultureInfo.InvariantCulture,
                            out var sceneId))
                    {
                        Logger.Error(LogTagDef.View, "触发参数配置错误: {0}, groupId: {1}", record.TriggerParam, record.GroupId);
                        return;
                    }
                    CreateEnterSceneTrigger(record.GroupId, (int)sceneId);
                    CreateRunGroupTrigger(record.GroupId);
                    break;
                // With no start type, only the run trigger exists, so the group starts only when a
                // RunGuideGroup trigger for its id fires.
                case GuideTriggerDef.None:
                    CreateRunGroupTrigger(record.GroupId);
                    break;
                // Any other configured trigger type throws, which aborts RegisterGuideTrigger for
                // the remaining records.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void CreateRunGroupTrigger(int groupId)
        {
            // At most one run trigger per group. The async handler awaits RunGroup at Guide
            // priority.
            if (_utsAsync.ContainsKey(groupId)) return;

            var trigger = GetModule<UniversalTriggerModule>()
                .AddTrigger(TriggerTypeDef.RunGuideGroup,
                    new UTARunGuide(groupId),
                    new UTHFunctorAsync(async (s, t) => await RunGroup(groupId)
                        , TriggerPriorityDef.Guide));
            _utsAsync.Add(groupId, trigger);
        }

        public void CreateGetNewTaskTrigger(int groupId, int taskId)
        {
            var module = GetModule<UniversalTriggerModule>();
            // The start-trigger table is keyed by group id, so a second start trigger for the same
            // group is not created.
            if (_uts.ContainsKey(groupId)) return;

            var trigger = module.AddTrigger(TriggerTypeDef.GetMainTask,
                new UTAGetMainTask(taskId),
                (_) => InstantlySaveGroup(groupId).Forget());
            _uts.Add(groupId, trigger);
        }
        private void CreateCompleteGuideTrigger(int groupId, int guideGroupId)
        {
            var module = GetModule<UniversalTriggerModule>();
            if (_uts.ContainsKey(groupId)) return;
            var trigger = module.AddTrigger(TriggerTypeDef.CompleteGuideGroup,
                new UTACompleteGuideGroup(guideGroupId),
                _ => InstantlySaveGroup(groupId).Forget());
            _uts.Add(groupId, trigger);
        }

        private void CreateUnlockAreaTrigger(int groupId, int areaId)
        {
            var module = GetModule<UniversalTriggerModule>();
            if (_uts.ContainsKey(groupId)) return;
            var trigger = module.AddTrigger(TriggerTypeDef.ActiveSpecifiedArea,
                new UTAActiveSpecifiedArea(areaId),
                _ => InstantlySaveGroup(groupId).Forget());
            _uts.Add(groupId, trigger);
        }

        private void CreateEnterSceneTrigger(int groupId, int sceneId)
        {
            var module = GetModule<UniversalTriggerModule>();
            if (_uts.ContainsKey(groupId)) return;
            var trigger = module.AddTrigger(TriggerTypeDef.AfterEnterScene,
                new UTAAfterEnterScene(sceneId),
                _ => InstantlySaveGroup(groupId).Forget());
            _uts.Add(groupId, trigger);
        }

        /// <summary>
        /// Marks a group as active and syncs it before the begin event fires, so progress is saved
        /// before the guide UI starts. It is called fire-and-forget from the triggers and from
        /// scene entry.
        /// </summary>
        public async UniTaskVoid InstantlySaveGroup(int groupId)
        {
            // Groups for another scene, and completed groups, are ignored. This is what filters
            // trigger events raised in the wrong scene.
            if (!GuideIsBelongScene(groupId)) return;
            if (GuideGroupIsComplete(groupId)) return;

            // This replaces any previously active group without completing it.
            _doingGuideGroup = groupId;
            AddGuideGroupIdToDoingGuideList(groupId);
            var dispatcher = GameApp.Instance().GetEventDispatcher();
            // The force-guide lock is sent as true here and released in RunGroup.
            dispatcher.DispatchEvent(LockForceGuideEventId, true);

            await SendDataToServer();

            // Upload is paused again after the immediate sync, so normal progress is not uploaded
            // while the guide runs.
            OnPauseSendDataToServer();

            // The begin event carries _doingGuideGroup as read after the await, which may differ
            // from groupId if another save changed it in the meantime.
            dispatcher.DispatchEvent(BeginGuideGroupEventId, _doingGuideGroup);
        }


        /// <summary>
        /// 注册元素
        /// </summary>
        /// <param name="id">元素id</param>
        /// <param name="transform">transform</param>
        public void RegisterElement(string id, Transform transform)
        {
            var dispatcher = GameApp.Instance().GetEventDispatcher();
            // Both the add and the replace path dispatch the refresh event, so guide views re-read
            // the transform for that id.
            if (_elements.ContainsKey(id))
            {
                _elements[id] = transform;
                dispatcher.DispatchEvent(RefreshGuideElementTransformEventId, id);
                return;
            }
            _elements.Add(id, transform);
            dispatcher.DispatchEvent(RefreshGuideElementTransformEventId, id);
        }

        /// <summary>
        /// 注销元素
        /// </summary>
        /// <param name="id">元素Id</param>
        public void UnRegisterElement(string id)
        {
            if (!_elements.ContainsKey(id))
            {
                return;
            }

            // Removal dispatches no event. Later GetGuideElement calls for the id return null.
            _elements.Remove(id);
        }

        /// <summary>
        /// 获取元素
        /// </summary>
        /// <param name="id">元素id</param>
        /// <returns>返回元素信息</returns>
        public Transform GetGuideElement(string id)
        {
            if (!_elements.TryGetValue(id, out var transform))
            {
                return null;
            }
            return transform;
        }


        /// <summary>
        /// These getters return the live collections, so callers' changes alter module state.
        /// </summary>
        public Dictionary<int, bool> GetCompleteGuideIds()
        {
            return _guideList;
        }

        public List<int> GetDoingGuideIds()
        {
            return _doingGuideList;
        }
        /// <summary>
        /// 获取当前进行中的引导Id
        /// </summary>
        /// <returns></returns>
        public int GetDoingGuideGroup()
        {
            return _doingGuideGroup;
        }

        /// <summary>
        /// True only while an active group exists and is not yet marked complete.
        /// </summary>
        public bool IsGuiding()
        {
            return _doingGuideGroup > 0 && !GuideGroupIsComplete(_doingGuideGroup);
        }

        /// <summary>
        /// Returns the result of the immediate sync. CompleteGuideGroup depends on it to decide
        /// whether to clear the active state.
        /// </summary>
        private async UniTask<bool> SendDataToServer()
        {
            var playerSyncModule = GetModule<PlayerSyncModule>();
            // Upload is resumed first so the immediate sync can run even if upload was paused.
            playerSyncModule.ResumeUpload();
            return await playerSyncModule.SyncImmediately();
        }

        /// <summary>
        /// 数据不再上报
        /// </summary>
        public void OnPauseSendDataToServer()
        {
            GetModule<PlayerSyncModule>().PauseUpload();
        }

        /// <summary>
        /// The completion callback given to each Group.GuideGroup. It updates local state first,
        /// then clears the active state only after a successful sync.
        /// </summary>
        private async UniTask CompleteGuideGroup(int groupId)
        {
            // The group is marked complete locally even if the checks below return early.
            if (!_guideList.ContainsKey(groupId))
            {
                _guideList.Add(groupId, true);
            }
            else
            {
                _guideList[groupId] = true;
            }

            // Completing a group other than the active one only records it. The active group,
            // doing list and triggers stay as they are.
            if (_doingGuideGroup != groupId)
            {
                Logger.Info(LogTagDef.Guide, "引导出现并行节点,不支持这种做法，检测配置,，doingGuide:{0},saveGuideGroup:{1}", _doingGuideGroup, groupId);
                return;
            }

            // On sync failure the group stays active and in the doing list, with the local
            // completion already set.
            if (!await SendDataToServer())
            {
                Logger.Info(LogTagDef.Guide, "引导完成触发数据上报失败,，doingGuide:{0},saveGuideGroup:{1}", _doingGuideGroup, groupId);
                return;
            }

            // Clearing happens only after the server accepted the sync.
            _currentRunGuideGroup = null;
            _doingGuideGroup = 0;
            RemoveGuideGroupIdToDoingGuideList(groupId);

            // The start trigger is removed from the trigger module. Its entry stays in _uts, so
            // CreateGuideTrigger will not add a new one for this id.
            if (_uts.TryGetValue(groupId, out var trigger))
            {
                GetModule<UniversalTriggerModule>().RemoveTrigger(trigger);
            }

            // Other modules learn of the completion from this event, including triggers of type
            // CompleteGuideGroup waiting on this id.
            GameApp.Instance().GetEventDispatcher().DispatchEvent(CompleteGuideGroupEventId, groupId);
        }

        private void StartGuideStep(int groupId, int stepId)
        {
            // Only the pair (1,1) adds the tutorial-start event. Every step logs the other two
            // events.
            if (groupId == 1 && stepId == 1)
            {
                _eventLogModule.LogTutorialStart();
            }

            _eventLogModule.LogTutorial(groupId, stepId);
            _eventLogModule.LogGuideStart(groupId, stepId);
        }

        /// <param name="groupId">引导组Id</param>
        /// <param name="stepId">引导步骤Id</param>
        private void CompleteGuideStep(int groupId, int stepId)
        {
            // Only the pair (11,6) adds the tutorial-finish event. Every step logs its
            // guide-complete event.
            if (groupId == 11 && stepId == 6)
            {
                _eventLogModule.LogTutorialFinish();
            }

            _eventLogModule.LogGuideComplete(groupId, stepId);
        }
    }
}
