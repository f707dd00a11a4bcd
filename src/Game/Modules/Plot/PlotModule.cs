/*
 * Tracks which plots have played in each scene and runs plot panels when configured triggers fire.
 * After the game is entered it registers three universal triggers: area activation, goods merge
 * and resource tree finish. Each handler looks up a PlotConf trigger record by trigger type and
 * parameter and, if one exists, calls EnterPlotAsync. Play counts are kept by scene and plot; they
 * are seeded from scene data on first load and incremented on each play, so a plot runs at most
 * once per scene through EnterPlotAsync. The triggers are removed when the module deactivates.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.Functor;
using Hotfix.Game.Modules.UniversalTriggers.Results;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.UI.Plot;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.PlotConf;

namespace Hotfix.Game.Modules.Plot
{
    public class PlotModule : ModuleBase
    {
        private readonly IConfigReader _reader = Singleton<GameApp>.Instance().GetConfigReader();
        private readonly List<IUniversalTrigger> _triggers = new List<IUniversalTrigger>();
        private bool _debugEnable;
        /// <summary>
        /// Maps scene id to (plot id to play count). A count of 1 or more blocks the plot in that
        /// scene.
        /// </summary>
        private Dictionary<int, Dictionary<int, int>> _playedPlots = new Dictionary<int, Dictionary<int, int>>();

        
        //表现已经播放的剧情
        private const string PrefsKeyPlayedPlots = "ScenePlayedPlots";
        /// <summary>
        /// Set on each EnterPlotAsync call.
        /// </summary>
        private SceneModule _sceneModule;

        protected override void OnDeactivate()
        {
            UnRegisterTriggers();
            base.OnDeactivate();
        }

        [Event(EventIdDef.EnterGameAfter)]
        public void OnEnterGame(IEvent e)
        {
            RegisterTriggers();
        }

        [Event(EventIdDef.LoadScenePriority40)]
        public void OnLoadScene(IEvent e)
        {
            LoadSceneContext context = e.GetContext() as LoadSceneContext;
            // Only the first load of a scene seeds its counts. Later loads keep the counts built
            // up locally.
            if (!context.FirstLoad)
            {
                return;
            }
            var scene = context.Data;
            // Scene ids below 4 get no seeded entry.
            if (scene.SceneId < 4)
            {
                return;
            }

            if (!_playedPlots.ContainsKey(scene.SceneId))
            {
                _playedPlots.Add(scene.SceneId, new Dictionary<int, int>());
            }
            else
            {
                // Existing counts for the scene are replaced by the scene data's plot counts, not
                // merged.
                _playedPlots[scene.SceneId].Clear();
            }
            foreach (var d in scene.Plots)
            {
                _playedPlots[scene.SceneId].Add(d.Key, d.Value);
            }
        }

        /// <summary>
        /// Returns the stored dictionary itself, so changes made by the caller alter module state.
        /// An unknown scene gets a fresh empty dictionary that is not stored.
        /// </summary>
        public Dictionary<int, int> GetPlots(int sceneId)
        {
            if (!_playedPlots.TryGetValue(sceneId, out var scene))
            {
                return new Dictionary<int, int>();
            }
            return scene;
        }

        /// <summary>
        /// Creates missing entries at 0 before incrementing, so the first call for a plot leaves
        /// its count at 1.
        /// </summary>
        public void AddPlotCount(int sceneId, int plotId)
        {
            if (!_playedPlots.TryGetValue(sceneId, out var scene))
            {
                _playedPlots.Add(sceneId, new Dictionary<int, int>());
            }
            var plots = _playedPlots[sceneId];
            if (!plots.TryGetValue(plotId, out var count))
            {
                plots.Add(plotId, 0);
            }
            plots[plotId]++;
        }

        public bool CheckCanAddPlot(int sceneId, int plotId)
        {
            if (!_playedPlots.ContainsKey(sceneId))
            {
                return true;
            }

            if (!_playedPlots[sceneId].TryGetValue(plotId, out var count))
            {
                return true;
            }

            if (_playedPlots[sceneId][plotId] >= 1)
            {
                //已经添加过了
                return false;
            }

            return true;
        }

        private void RegisterTriggers()
        {
            var module = GetModule<UniversalTriggerModule>();

            // All three handlers use the EnterPlot priority. The returned triggers are kept so
            // that UnRegisterTriggers can remove them.
            var t1 = module.AddTrigger(TriggerTypeDef.ActiveAnyArea, UniversalTriggerArgs.Empty, new UTHFunctorAsync(OnActiveArea, TriggerPriorityDef.EnterPlot));
            _triggers.Add(t1);
            var t2 = module.AddTrigger(TriggerTypeDef.MergeGoods, new UTAMergeGoods(0), new UTHFunctorAsync(OnMergeGoods, TriggerPriorityDef.EnterPlot));
            _triggers.Add(t2);
            var t3 = module.AddTrigger(TriggerTypeDef.FinishResourceTree, new UTAFinishResourceTree(0), new UTHFunctorAsync(OnFinishResourceTree, TriggerPriorityDef.EnterPlot));
            _triggers.Add(t3);
        }

        private async UniTask OnActiveArea(IUniversalTrigger trigger, System.Threading.CancellationToken token)
        {
            UTRActiveAnyArea result = trigger.GetResult() as UTRActiveAnyArea;
            if (result != null)
            {
                var areaId = result.AreaId;
                Logger.Info(LogTagDef.Game, "OnActiveArea trigger plot {0}", areaId);
                //region激活方式
                if (_reader.TryGetRecord("TriggerType", 1, "TriggerParam", areaId, out PlotConf_Trigger_Record value))
                {
                    var plotId = value.PlotId;
                    await EnterPlotAsync(plotId);
                }
            }
        }

        private async UniTask OnMergeGoods(IUniversalTrigger trigger, System.Threading.CancellationToken token)
        {
            UTRMergeGoods result = trigger.GetResult() as UTRMergeGoods;
            if (result != null)
            {
                var goodsId = result.GoodsId;
                Logger.Info(LogTagDef.Game, "OnMergeGoods trigger plot {0}", goodsId);
                //物品激活方式合成
                if (_reader.TryGetRecord("TriggerType", 2, "TriggerParam", goodsId, out PlotConf_Trigger_Record value))
                {
                    var plotId = value.PlotId;
                    await EnterPlotAsync(plotId);
                }
            }
        }

        private async UniTask OnFinishResourceTree(IUniversalTrigger trigger, System.Threading.CancellationToken token)
        {
            UTRFinishResourceTree result = trigger.GetResult() as UTRFinishResourceTree;
            if (result != null)
            {
                var goodsId = result.GoodsId;
                Logger.Info(LogTagDef.Game, "OnFinishResourceTree trigger plot {0}", goodsId);
                //物品激活方式三消到目标
                if (_reader.TryGetRecord("TriggerType", 3, "TriggerParam", goodsId, out PlotConf_Trigger_Record value))
                {
                    var plotId = value.PlotId;
                    await EnterPlotAsync(plotId);
                }
            }
        }

        private void UnRegisterTriggers()
        {
            var module = GetModule<UniversalTriggerModule>();
            foreach (var t in _triggers)
            {
                module.RemoveTrigger(t);
            }
        }

        public async UniTask<bool> EnterPlotAsync(int plotId, int startNodeId = 1)
        {
            _sceneModule = GetModule<SceneModule>();
            // The check and the count happen before any await. A second trigger for the same plot
            // while this one runs therefore sees count 1 and returns false. The count is kept even
            // if the panel is not created.
            if (!CheckCanAddPlot(_sceneModule.CurrentSceneId, plotId))
            {
                return false;
            }
            AddPlotCount(_sceneModule.CurrentSceneId, plotId);
            PlotPanelContext context = new PlotPanelContext
            {
                PlotId = plotId,
                PlotNodeId = startNodeId
            };

            var dispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            // The land and gold tween store views are disabled while the plot panel runs and are
            // re-enabled after it finishes.
            dispatcher.DispatchEvent(EventIdDef.UIStoreViewEnableChanged, ((int)UIStoreViewDef.LandTween, false));
            dispatcher.DispatchEvent(EventIdDef.UIStoreViewEnableChanged, ((int)UIStoreViewDef.GoldTween, false));

            // Created as a top view tied to the module's destroy token, with the plot id and start
            // node in the context.
            var panel = await View.CreateTopView<PlotPanel>(GetDestroyToken(), context);
            if (null == panel)
            {
                return false;
            }

            if (_debugEnable)
            {
                panel.SetDebugEnabled(true);
            }

            await panel.Run();
            // Recycled only after Run completes, so the panel is returned for reuse once the plot
            // has played out.
            panel.Recycle();
            dispatcher.DispatchEvent(EventIdDef.UIStoreViewEnableChanged, ((int)UIStoreViewDef.LandTween, true));
            dispatcher.DispatchEvent(EventIdDef.UIStoreViewEnableChanged, ((int)UIStoreViewDef.GoldTween, true));
            return true;
        }

        public void EnterPlot(int plotId, int startNodeId = 1)
        {
            // Fire-and-forget wrapper; the bool result is dropped.
            EnterPlotAsync(plotId, startNodeId).Forget();
        }

        public void SetDebugEnable(bool value)
        {
            // Only affects panels created after this call; a running panel is not updated.
            _debugEnable = value;
        }
    }
}
