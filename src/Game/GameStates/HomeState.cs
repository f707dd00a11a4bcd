/*
 * Drives entering and leaving the home scene as one state of a simple state machine. BeforeEnter
 * shows loading, marks the scene current, preloads assets with the home calculator and creates the
 * MainScene view. Enter switches the UI to the home layer, and AfterEnter hides loading, starts
 * the view and raises the after-enter event. Leave recycles the view and releases the preloaded
 * assets. The view and preloader fields carry state between these steps, which depend on being
 * called in that order.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.GameState;
using Hotfix.Engine.Resource;
using Hotfix.Engine.Views;
using Hotfix.Game.Resource.Calculators;
using Hotfix.Game.Scenes;
using Hotfix.Game.UI.Home;
using XlsxConvert.Auto.SceneConf;

namespace Hotfix.Game.GameStates
{
    public class HomeState : GameStateBase
    {
        /// <summary>
        /// Static, so View.WarmUp runs on the first BeforeEnter of any HomeState in the process,
        /// not once per instance.
        /// </summary>
        private static bool _firstEnter = true;

        private MainScene _sceneView;
        private PreloadAssets _preloader;
        /// <summary>
        /// The same token is given to both the preload and the view creation for every entry into
        /// this state.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        private readonly HomeAssetsCalculator _calculator = new HomeAssetsCalculator();

        public HomeState(SimpleStateMachine fsm) : base(fsm)
        {
        }

        public override GameStateName GetName()
        {
            return GameStateName.HomeState;
        }


        protected override IPreloadAssetCalculator GetPreloadAssetCalculator()
        {
            return _calculator;
        }

        private static void OnFirstEnter()
        {
            if (!_firstEnter) return;
            View.WarmUp();
            _firstEnter = false;
        }

        public override async UniTask BeforeEnter(object context)
        {
            var ctx = (HomeStateContext)context;
            var uiManager = Singleton<HotfixApp>.Instance().GetUIManager();
            uiManager.ShowLoadingPanel();
            // The waiting indicator stays off while loading and is switched back on in AfterEnter.
            uiManager.SetWaitingEnable(false);
            // The current scene is set before base.BeforeEnter and the preload are awaited.
            Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<Modules.Scene.SceneModule>().SetCurrentScene(ctx.GetSceneId());
            OnFirstEnter();
            await base.BeforeEnter(context);
            _preloader = await Preload(context, _cts.Token);
            // On a failed or null preload the method only logs and returns. _sceneView then stays
            // null, and AfterEnter skips OnEnterScene.
            if (_preloader == null || _preloader.status != global::VEngine.OperationStatus.Success)
            {
                vFrame.Core.Loggers.Logger.Error(LogTagDef.Game, "Preload error: {0}",
                    _preloader != null ? _preloader.error : "preloader is null");
                return;
            }

            // The scene is loaded from the bundle path built from the context's scene config
            // record.
            _sceneView = await View.CreateTopView<MainScene>(_cts.Token, ctx.GetScenePath());
        }

        public override async UniTask Enter(object context)
        {
            await base.Enter(context);
            await Singleton<HotfixApp>.Instance().GetUIManager().ChangeLayer<HomeLayer>();
        }

        public override async UniTask AfterEnter(object context)
        {
            var ctx = (HomeStateContext)context;
            await base.AfterEnter(context);
            var uiManager = Singleton<HotfixApp>.Instance().GetUIManager();
            uiManager.HideLoadingPanel();
            uiManager.SetWaitingEnable(true);
            _sceneView?.OnEnterScene();
            // The after-enter event is dispatched after OnEnterScene has run on the view, if any.
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(GameEvent.ON_AFTER_ENTER_SCENE, ctx.GetSceneId());
        }

        public override async UniTask Leave(object context)
        {
            await base.Leave(context);
            // Cleanup runs after base.Leave. Nulling both fields turns a second Leave without a
            // new entry into a no-op through the null checks.
            _sceneView?.Recycle();
            _sceneView = null;
            _preloader?.ReleaseAllAssets();
            _preloader = null;
        }
    }
}
