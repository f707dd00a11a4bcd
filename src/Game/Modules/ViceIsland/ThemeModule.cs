/*
 * Tracks which island themes are unlocked; a theme unlocks once every area in its AreaIds is
 * Activated in the ViceIsland scene. On activation the module builds one ThemeContext per theme
 * config record. On the first load of that scene it applies the server's unlocked list, drops old
 * area triggers, and re-checks each locked theme, registering an area-activation trigger for every
 * area still blocking it. When such a trigger fires, all locked themes are re-checked without new
 * triggers, and each newly unlocked theme raises ViceIslandThemeActivate; GetThemeListToServer
 * reports the unlocked set back.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.Functor;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.ViceIsland;

namespace Hotfix.Game.Modules.ViceIsland
{
    public class ThemeModule : ModuleBase
    {
        /// <summary>
        /// Keyed by ThemeNumber, filled once in OnActivate, and read by TitleModule through
        /// GetThemeContext.
        /// </summary>
        private readonly Dictionary<int, ThemeContext> _conditionDic = new Dictionary<int, ThemeContext>();
        /// <summary>
        /// Triggers registered by ResetConditionState, kept so ClearTrigger can remove them before
        /// the next scene load registers new ones.
        /// </summary>
        private readonly List<IUniversalTrigger> _triggers = new List<IUniversalTrigger>();
        private AreaModule _areaModule;
        private UniversalTriggerModule _triggerModule;

        protected override void OnActivate()
        {
            base.OnActivate();
            _areaModule = GetModule<AreaModule>();
            _triggerModule = GetModule<UniversalTriggerModule>();

            Singleton<GameApp>.Instance().GetConfigReader()
                .TraverseAllRecord<ViceIsland_ThemeActivation_Record>(record =>
                {
                    // Dictionary.Add throws if two records share a ThemeNumber. The five item
                    // fields are passed as area ids, and ThemeContext drops the non-positive ones.
                    _conditionDic.Add(record.ThemeNumber,
                        new ThemeContext(record.ThemeNumber, record.ThemeName, record.ThemeTaskIcon, record.ThemeTaskID,
                            record.Items1, record.Items2,
                            record.Items3, record.Items4, record.Items5));
                });
        }

        public ThemeContext GetThemeContext(int themeId)
        {
            if (!_conditionDic.TryGetValue(themeId, out ThemeContext context))
            {
                return null;
            }

            return context;
        }

        /// <summary>
        /// 重置条件触发状态
        /// </summary>
        private void ResetConditionState(bool addTrigger = true)
        {
            // With addTrigger true the method walks every missing area of every locked theme, and
            // this list makes sure an area shared by several themes gets only one trigger. With
            // false it stops at the first missing area and needs no list.
            List<int> frontAreaIds = addTrigger ? new List<int>() : null;
            foreach (ThemeContext context in _conditionDic.Values)
            {
                // Unlocking is one-way here: themes already unlocked are never re-checked or
                // relocked.
                if (context.IsUnlocked)
                {
                    continue;
                }

                // A theme with no areas keeps this true and unlocks at once.
                bool unlock = true;
                foreach (int frontId in context.AreaIds)
                {
                    Area area = _areaModule.GetArea((int)RoleSceneId.ViceIsland, frontId);
                    if (area == null || area.State != AreaState.Activated)
                    {
                        unlock = false;
                        if (!addTrigger)
                        {
                            break;
                        }

                        if (frontAreaIds.Contains(frontId))
                        {
                            continue;
                        }

                        frontAreaIds.Add(frontId);
                        _triggers.Add(_triggerModule.AddTrigger(TriggerTypeDef.ActiveSpecifiedArea,
                            new UTAActiveSpecifiedArea(frontId),
                            new UTHFunctorAsync(OnActiveAreaTrigger, TriggerPriorityDef.Low)));
                    }
                }

                // Also runs for themes that are still locked, writing false.
                context.SetUnlockedState(unlock);

                // The event fires only on the trigger path, once per theme unlocked in this pass;
                // the scene-load pass sets the flag without an event.
                if (!unlock || addTrigger)
                {
                    continue;
                }

                // 通知解锁状态
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ViceIslandThemeActivate);
            }
        }

        /// <summary>
        /// A null or empty list leaves every flag as it was. Otherwise each theme is unlocked
        /// exactly when its number is in the list, so [2] unlocks theme 2 and relocks all others.
        /// </summary>
        private void LoadThemeList(IList<int> themeList)
        {
            if (themeList == null || themeList.Count <= 0)
            {
                return;
            }

            foreach (ThemeContext themeContext in _conditionDic.Values)
            {
                themeContext.SetUnlockedState(themeList.Contains(themeContext.ThemeNumber));
            }
        }

        /// <summary>
        /// Clears the caller's list, then fills it with every unlocked theme number in dictionary
        /// enumeration order.
        /// </summary>
        public void GetThemeListToServer(IList<int> themeList)
        {
            themeList.Clear();
            foreach (KeyValuePair<int, ThemeContext> kv in _conditionDic)
            {
                if (kv.Value.IsUnlocked)
                {
                    themeList.Add(kv.Key);
                }
            }
        }

        [Event(EventIdDef.LoadScenePriority40)]
        public void OnLoadScene(IEvent e)
        {
            LoadSceneContext sceneContext = e.GetContext() as LoadSceneContext;
            // Only the first load of the ViceIsland scene rebuilds theme state.
            if (!sceneContext.FirstLoad)
            {
                return;
            }

            Clientproto.Scene scene = sceneContext.Data;
            if (scene.SceneId != (int)RoleSceneId.ViceIsland)
            {
                return;
            }

            if (scene.ViceIsland != null)
            {
                LoadThemeList(scene.ViceIsland.ThemeList);
            }

            // Server state is applied first, so ResetConditionState skips themes the server
            // already reports unlocked and adds triggers only for the rest.
            ClearTrigger();
            // 动态触发
            ResetConditionState();
        }

        private void ClearTrigger()
        {
            if (_triggers.Count <= 0)
            {
                return;
            }

            foreach (IUniversalTrigger trigger in _triggers)
            {
                _triggerModule.RemoveTrigger(trigger);
            }

            _triggers.Clear();
        }

        /// <summary>
        /// Runs when any watched area activates. It re-checks all locked themes without adding
        /// triggers, which is the path that dispatches unlock events, then removes the trigger that
        /// fired; it completes synchronously.
        /// </summary>
        private UniTask OnActiveAreaTrigger(IUniversalTrigger trigger, System.Threading.CancellationToken token)
        {
            // 重新开始动态触发
            ResetConditionState(false);

            _triggerModule.RemoveTrigger(trigger);

            return UniTask.CompletedTask;
        }
    }
}
