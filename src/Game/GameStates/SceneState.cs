/*
 * Drives entering and leaving a board scene chosen by id. BeforeEnter raises the before-enter
 * event, shows loading, cancels triggered handlers, pauses player uploads and marks the scene
 * current. It then builds an asset calculator for that scene, preloads, and creates the view from
 * the configured class name. AfterEnter hides loading, starts the view, raises the after-enter
 * event and resumes uploads, and Leave recycles the view and releases assets. The upload pause and
 * resume bracket the whole load.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.GameState;
using Hotfix.Engine.Resource;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Resource.Calculators;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Home;

namespace Hotfix.Game.GameStates
{
    public class SceneState : GameStateBase
    {
        private BoardScene _sceneView;
        private PreloadAssets _preloader;
        /// <summary>
        /// Null until the first BeforeEnter and replaced on every entry, so
        /// GetPreloadAssetCalculator returns the calculator for the scene being entered.
        /// </summary>
        private SceneAssetsCalculator _calculator;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public SceneState(SimpleStateMachine fsm) : base(fsm)
        {
        }

        public override GameStateName GetName()
        {
            return GameStateName.SceneState;
        }

        protected override IPreloadAssetCalculator GetPreloadAssetCalculator()
        {
            return _calculator;
        }

        public override async UniTask BeforeEnter(object context)
        {
            var ctx = (SceneStateContext)context;
            // The before-enter event goes out first, before the loading panel or any module state
            // changes.
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(GameEvent.ON_BEFORE_ENTER_SCENE, ctx.GetSceneId());
            var uiManager = Singleton<HotfixApp>.Instance().GetUIManager();
            uiManager.ShowLoadingPanel();
            uiManager.SetWaitingEnable(false);
            var moduleManager = Singleton<HotfixApp>.Instance().GetModuleManager();
            var triggerModule = moduleManager.GetModule<UniversalTriggerModule>();
            // Handlers triggered in the previous scene are cancelled before loading begins.
            triggerModule.CancelTriggeredHandlers();
            moduleManager.GetModule<PlayerSyncModule>().PauseUpload();
            moduleManager.GetModule<SceneModule>().SetCurrentScene(ctx.GetSceneId());
            await base.BeforeEnter(context);
            // Created after base.BeforeEnter and just before Preload, so preloading uses this
            // scene's calculator.
            _calculator = new SceneAssetsCalculator(ctx.GetSceneId());
            _preloader = await Preload(context, _cts.Token);
            if (_preloader == null || _preloader.status != global::VEngine.OperationStatus.Success)
            {
                vFrame.Core.Loggers.Logger.Error(LogTagDef.Game, "Preload error: {0}",
                    _preloader != null ? _preloader.error : "preloader is null");
                // Returning early here leaves _sceneView null and skips nothing else. AfterEnter
                // skips OnEnterScene without a view, and uploads stay paused until AfterEnter
                // resumes them.
                return;
            }
            // The view type comes from the config class name. The as-cast gives null when the
            // created view is not a BoardScene, and AfterEnter then skips OnEnterScene.
            _sceneView = await View.CreateTopView(ctx.GetSceneType(),_cts.Token, ctx.GetScenePath()) as BoardScene;
        }

        public override async UniTask Enter(object context)
        {
            await base.Enter(context);
            await Singleton<HotfixApp>.Instance().GetUIManager().ChangeLayer<HomeLayer>();
        }

        public override async UniTask AfterEnter(object context)
        {
            var ctx = (SceneStateContext)context;
            await base.AfterEnter(context);
            var uiManager = Singleton<HotfixApp>.Instance().GetUIManager();
            uiManager.HideLoadingPanel();
            uiManager.SetWaitingEnable(true);
            _sceneView?.OnEnterScene();
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(GameEvent.ON_AFTER_ENTER_SCENE, ctx.GetSceneId());
            // Uploads resume last, after the view and the after-enter event handlers have run.
            Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<PlayerSyncModule>().ResumeUpload();
        }

        public override async UniTask Leave(object context)
        {
            await base.Leave(context);
            _sceneView?.Recycle();
            _sceneView = null;
            _preloader?.ReleaseAllAssets();
            _preloader = null;
        }
    }
}
