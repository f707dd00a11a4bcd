/*
 * Owns the UI root and the canvases that views are parented to, keyed by level name, plus a
 * "Cache" canvas kept inactive to hold hidden panels. Activate must run first: it instantiates the
 * root, fills the canvas map from the root's hierarchy, starts creating the permanent loading,
 * waiting and notification panels in the background, and listens for missing-language events.
 * ChangeLayer switches screen layers one at a time: it leaves the active layer, recycling it
 * unless it is keep-alive, then enters the next, reusing a cached keep-alive instance when one
 * exists. Deactivate cancels pending creation and tears all of this down.
 */
using System;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Manager;
using Hotfix.Engine.Views;
using Hotfix.Game.UI.Loading;
using Hotfix.Game.UI.Notification;
using Hotfix.Game.UI.Waiting;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Extensions;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using Logger = vFrame.Core.Loggers.Logger;
using Object = UnityEngine.Object;


namespace Hotfix.Engine.UI
{
    public class UIManager : ClientManager, IUIManager
    {
        /// <summary>
        /// Resources path of the root prefab; its UIRoot2D and UICamera2D children are looked up by
        /// name after instantiation.
        /// </summary>
        private const string RootUIPrefabPath = "Game/Prefabs/UIRoot";
        private const int LanguageStringMissEvent = 12;
        /// <summary>
        /// One canvas per level name; UIPanel looks canvases up by its UI level string and by
        /// "Cache".
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, RectTransform> _canvasMap = new System.Collections.Generic.Dictionary<string, RectTransform>();
        /// <summary>
        /// Keep-alive layers by type, which EnterNextLayer reuses instead of creating a new
        /// instance.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Type, UILayer> _layerCache = new System.Collections.Generic.Dictionary<Type, UILayer>();
        /// <summary>
        /// CreatePermanentPanels creates these in this order, one after another.
        /// </summary>
        private readonly System.Collections.Generic.List<Type> _permanentPanelTypes = new System.Collections.Generic.List<Type>
        {
            typeof(LoadingPanel),
            typeof(WaitingPanel),
            typeof(NotificationPanel),
            typeof(NotificationGoodsTipPanel)
        };

        /// <summary>
        /// Filled as each permanent panel finishes creating; until then, Show and Hide calls for
        /// that type log and do nothing.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Type, IUIPanel> _permanentPanels = new System.Collections.Generic.Dictionary<Type, IUIPanel>();
        /// <summary>
        /// Cancels view creations still in flight when Deactivate runs.
        /// </summary>
        private System.Threading.CancellationTokenSource _cts;
        private GameObject _uiRoot;
        private UILayer _activeLayer;
        /// <summary>
        /// Gates only ShowWaitingPanel; HideWaitingPanel always hides.
        /// </summary>
        private bool _waitingEnable = true;
        private uint _languageMissHandle;

        public override UniTask Activate()
        {
            // Disposes a source left from an earlier activation before replacing it.
            _cts?.Dispose();
            _cts = new System.Threading.CancellationTokenSource();
            // The root must exist before the Find calls below, which rely on it having been
            // renamed to "UIRoot" from Unity's "(Clone)" instance name.
            InitUIRoot();
            var uiRoot2D = GameObject.Find("UIRoot/UIRoot2D");
            var cache = uiRoot2D.transform.Find("UICache") as RectTransform;
            _canvasMap["Cache"] = cache;
            // Deactivating the cache canvas means panels parented to it are not rendered, which is
            // how UIPanel hides them.
            cache.gameObject.SetActive(false);
            _canvasMap["Layer"] = uiRoot2D.transform.Find("UILayer") as RectTransform;
            _canvasMap["Window"] = uiRoot2D.transform.Find("UIWindow") as RectTransform;
            _canvasMap["Dialog"] = uiRoot2D.transform.Find("UIDialog") as RectTransform;
            _canvasMap["Guide"] = uiRoot2D.transform.Find("UIGuide") as RectTransform;
            _canvasMap["Notification"] = uiRoot2D.transform.Find("UINotification") as RectTransform;
            _canvasMap["Loading"] = uiRoot2D.transform.Find("UILoading") as RectTransform;

            // 创建永久面板
            CreatePermanentPanels().Forget();

            // The handle is stored so Deactivate can remove this listener.
            _languageMissHandle = Singleton<GameApp>.Instance().GetEventDispatcher().AddEventListener(
                OnLanguageMiss, LanguageStringMissEvent);

            // Returns before the permanent panels exist, since their creation runs unawaited.
            return UniTask.CompletedTask;
        }

        private void OnLanguageMiss(IEvent e)
        {
            // The event context is shown as the message as it is, without localization; a context
            // that is not a string becomes null.
            var localizeId = e.GetContext() as string;
            AddTextNotification(localizeId);
        }

        public override UniTask Deactivate()
        {
            if (_cts != null)
            {
                // Cancelling before disposing lets pending CreateTopView calls see the
                // cancellation.
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }

            if (_languageMissHandle != 0)
            {
                Singleton<GameApp>.Instance().GetEventDispatcher().RemoveEventListener(_languageMissHandle);
            }

            RemovePermanentPanels();
            _layerCache.Clear();
            _activeLayer = null;
            _canvasMap.Clear();
            // The root is destroyed last, after the panels are recycled and the canvas map is
            // cleared.
            Object.Destroy(_uiRoot);
            return UniTask.CompletedTask;
        }

        // UI画布管理
        public void AddCanvas(string uiLevel, RectTransform canvas)
        {
            // Overwrites any canvas already registered for the level.
            _canvasMap[uiLevel] = canvas;
        }

        public void RemoveCanvas(string uiLevel)
        {
            if (!_canvasMap.ContainsKey(uiLevel))
            {
                return;
            }
            _canvasMap.Remove(uiLevel);
        }

        private void InitUIRoot()
        {
            // A null result logs a warning and returns without setting the UI camera.
            _uiRoot = (Object.Instantiate(Resources.Load(RootUIPrefabPath, typeof(GameObject)))) as GameObject;
            if (_uiRoot == null)
            {
                Logger.Warning(LogTagDef.UI, "Load UIRoot({0}) failed", RootUIPrefabPath);
                return;
            }

            _uiRoot.name = "UIRoot";
            // Keeps the root across scene loads, so only Deactivate removes it.
            Object.DontDestroyOnLoad(_uiRoot);

            var uiCameraGo = GameObject.Find("UIRoot/UICamera2D");
            // Stores the UI camera on GameApp for other code to use.
            Singleton<GameApp>.Instance().UICamera = uiCameraGo.GetComponent<Camera>();
        }

        /// <summary>
        /// 创建永久面板
        /// </summary>
        private async UniTaskVoid CreatePermanentPanels()
        {
            // Each panel is awaited before the next one starts. Created panels are hidden at once,
            // and a result that is not an IUIPanel is skipped, leaving that type without an entry.
            foreach (var panelType in _permanentPanelTypes)
            {
                if (await View.CreateTopView(panelType, _cts.Token, null) is IUIPanel panel)
                {
                    panel.SetVisible(false);
                    _permanentPanels[panelType] = panel;
                }
            }
        }

        private void RemovePermanentPanels()
        {
            foreach (var kv in _permanentPanels)
            {
                // Null entries are skipped.
                kv.Value?.Recycle();
            }

            _permanentPanels.Clear();
        }

        #region View管理

        public RectTransform GetCanvasByViewLevel(string viewLevel)
        {
            // Unknown levels yield null, which UIPanel treats as having no canvas to place into.
            if (!_canvasMap.TryGetValue(viewLevel, out var ret))
            {
                return null;
            }

            return ret;
        }

        // LoadingPanel
        public void ShowLoadingPanel(bool isLogin = false)
        {
            (ShowPermanentPanel(typeof(LoadingPanel)) as LoadingPanel)?.SetIsLogin(isLogin);
        }
        public void HideLoadingPanel()
        {
            HidePermanentPanel(typeof(LoadingPanel));
        }

        public void ShowWaitingPanel()
        {
            if (!_waitingEnable)
            {
                return;
            }

            ShowPermanentPanel(typeof(WaitingPanel));
        }
        public void HideWaitingPanel()
        {
            HidePermanentPanel(typeof(WaitingPanel));
        }
        public void SetWaitingEnable(bool enable)
        {
            _waitingEnable = enable;
        }

        private IUIPanel ShowPermanentPanel(Type type)
        {
            // Returns null while the panel is still being created or when the type is not
            // permanent; callers such as ShowLoadingPanel use ?. for this.
            if (!_permanentPanels.ContainsKey(type))
            {
                Logger.Debug(LogTagDef.UI, "ShowPermanentPanel No panel {0}", type);
                return null;
            }

            var panel = _permanentPanels[type];
            if (panel == null)
            {
                Logger.Warning(LogTagDef.UI, "ShowPermanentPanel panel {0} is null", type);
                return null;
            }

            panel.SetVisible(true);
            return panel;
        }

        /// <summary>
        /// Follows the same lookup rules as ShowPermanentPanel but returns nothing.
        /// </summary>
        private void HidePermanentPanel(Type type)
        {
            if (!_permanentPanels.ContainsKey(type))
            {
                Logger.Debug(LogTagDef.UI, "HidePermanentPanel No panel {0}", type);
                return;
            }

            var panel = _permanentPanels[type];
            if (panel == null)
            {
                Logger.Warning(LogTagDef.UI, "HidePermanentPanel panel {0} is null", type);
                return;
            }

            panel.SetVisible(false);
        }

        /// <summary>
        /// NotificationPanel
        /// </summary>
        public void AddTextNotification(string msg)
        {
            var type = typeof(NotificationPanel);
            if (!_permanentPanels.ContainsKey(type))
            {
                Logger.Warning(LogTagDef.UI, "No notification panel");
                return;
            }

            var panel = _permanentPanels[type] as NotificationPanel;
            if (panel == null)
            {
                return;
            }
            // The panel is made visible on every call, before the message is queued.
            panel.SetVisible(true);
            panel.AddTextNotification(msg);
        }
        public void AddTextNotificationId(string localizeId)
        {
            // Looks up the localized text for the id and shows it through AddTextNotification; the
            // overload below also formats it with args.
            var msg = LocalizationUtils.GetLocalizedText(localizeId);
            AddTextNotification(msg);
        }
        public void AddTextNotificationId(string localizeId, params object[] args)
        {
            var msg = LocalizationUtils.GetLocalizedText(localizeId, args);
            AddTextNotification(msg);
        }

        /// <summary>
        /// NotificationGoodsTip
        /// </summary>
        public async UniTask AddNotification(NotificationContext context)
        {
            var type = typeof(NotificationGoodsTipPanel);
            if (!_permanentPanels.ContainsKey(type))
            {
                Logger.Warning(LogTagDef.UI, "No notification panel");
                return;
            }

            var panel = _permanentPanels[type] as NotificationGoodsTipPanel;
            if (panel == null)
            {
                return;
            }
            panel.SetVisible(true);
            // The caller resumes only when the panel's own AddNotification completes.
            await panel.AddNotification(context);
        }
          
        
        /// <summary>
        /// Always completes with true. The layer is hidden first; a keep-alive layer then stays
        /// hidden in _layerCache, and any other layer is recycled.
        /// </summary>
        private UniTask<bool> LeaveActiveLayer()
        {
            if (_activeLayer == null)
            {
                return UniTask.FromResult(true);
            }

            _activeLayer.SetVisible(false);
            if (_activeLayer.GetViewAttribute().GetKeepAlive())
            {
                _activeLayer.SetVisible(false);
            }
            else
            {
                _activeLayer.Recycle();
            }

            _activeLayer = null;

            return UniTask.FromResult(true);
        }

        private async UniTask<bool> EnterNextLayer(Type type, object context = null)
        {
            // A cached layer is reused as it is, so the context only reaches a newly created
            // layer.
            if (!_layerCache.TryGetValue(type, out var layer))
            {
                layer = await View.CreateTopView(type, _cts.Token, context) as UILayer;
            }

            // On failure _activeLayer stays null, since LeaveActiveLayer already cleared it.
            if (layer == null)
            {
                Logger.Warning(LogTagDef.UI, "Create layer {0} failed", type);
                return false;
            }

            // Only keep-alive layers are cached; others are created again on every change.
            if (layer.GetViewAttribute().GetKeepAlive() && !_layerCache.ContainsKey(type))
            {
                _layerCache[type] = layer;
            }

            _activeLayer = layer;
            _activeLayer.SetVisible(true);

            return true;
        }

        public UniTask<bool> ChangeLayer<T>(object context = null)
        {
            return ChangeLayer(typeof(T), context);
        }

        public async UniTask<bool> ChangeLayer(Type type, object context = null)
        {
            // Example: from keep-alive layer A, ChangeLayer(B) hides A, keeps it in the cache and
            // creates B. A later ChangeLayer(A) recycles B, unless B is keep-alive, and shows the
            // cached A again.
            var ret = await LeaveActiveLayer();
            if (ret)
            {
                ret = await EnterNextLayer(type, context);
            }

            return ret;
        }

        private bool ActiveLayerCheck()
        {
            if (_activeLayer != null)
            {
                return true;
            }

            Logger.Warning(LogTagDef.UI, "No activeLayer now, maybe something error");
            return false;
        }

        public int GetInLayerUICount()
        {
            // Returns 0 when no layer is active.
            return _activeLayer == null ? 0 : _activeLayer.GetInLayerUICount();
        }
        
        #endregion
    }
}
