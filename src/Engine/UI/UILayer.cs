/*
 * A screen-level panel that, while open, tracks in-layer panels created or recycled anywhere by
 * listening to the global panel events, keeping them in a stack with the newest last. After each
 * change it recomputes which panels stay shown: the topmost full-screen panel and everything above
 * it, with the layer itself hidden when such a panel covers it. It also counts in-layer and
 * full-screen panels and broadcasts changes in those counts. Its background music starts on open
 * and stops on close.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Extensions.Attribute;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;

namespace Hotfix.Engine.UI
{
    public class UILayer : UIPanel
    {
        /// <summary>
        /// Level names, for views that write their level as [UIView(UILayer.Dialog)].
        /// </summary>
        public const string Window = UIDef.UILevel.Window;
        public const string Dialog = UIDef.UILevel.Dialog;
        public const string Notification = UIDef.UILevel.Notification;

        /// <summary>
        /// Event ids sent through the GameApp dispatcher, so listeners elsewhere must use the same
        /// numbers. The open event fires when the full-screen count goes from 0 to 1, and the close
        /// event fires when it returns to 0.
        /// </summary>
        private const int FullScreenUIOpenEvent = 1003;
        private const int FullScreenUICloseEvent = 1004;
        private const int UILayerInternalUIChangeEvent = 1005;

        /// <summary>
        /// Tracked panels in creation order; the last entry is the top of the stack.
        /// </summary>
        private readonly List<UIPanel> _panels = new List<UIPanel>();
        /// <summary>
        /// Listener handles from RegisterLayerEvents, kept so UnregisterLayerEvents can remove
        /// exactly those listeners.
        /// </summary>
        private readonly List<uint> _handles = new List<uint>();
        private int _inLayerUICount = 0;
        private int _fullScreenUICount = 0;
        private readonly int _bgmCfgId; // 关联的bgm，从GetCustomAttribute获取
        private int _bgmAudioId; // 当前播放实例ID，用于停止

        protected UILayer()
        {
            var backgroundMusicAttribute = GetType().GetCustomAttributeEx<BackgroundMusicAttribute>(false);
            if (backgroundMusicAttribute != null)
            {
                // Without the attribute the id stays 0 and OnOpen plays no music.
                _bgmCfgId = backgroundMusicAttribute.GetConfigId();
            }
        }

        protected override UniTask<bool> OnOpen(object context)
        {
            // Listeners are registered on open, so only panels created while the layer is open are
            // tracked.
            RegisterLayerEvents();
            if (_bgmCfgId > 0)
            {
                _bgmAudioId = PlayMusicById(_bgmCfgId);
            }

            return UniTask.FromResult(true);
        }

        protected override bool OnClose()
        {
            // Unregistering first matters: recycling the panels below dispatches the recycled
            // event, and with the listener still attached OnRecyclePanel would remove entries from
            // _panels during this loop.
            UnregisterLayerEvents();
            if (_bgmAudioId > 0)
            {
                StopMusic(_bgmAudioId);
            }

            _bgmAudioId = 0;
            for (var i = _panels.Count - 1; i >= 0; --i)
            {
                _panels[i].Recycle();
            }
            _panels.Clear();
            var eventDispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            // Counters are reset, and a final event is sent only if they were non-zero, so
            // listeners see the in-layer count return to 0 and a full-screen close for this
            // layer's panels.
            if (_inLayerUICount > 0)
            {
                _inLayerUICount = 0;
                eventDispatcher.DispatchEvent(UILayerInternalUIChangeEvent, _inLayerUICount);
            }
            if (_fullScreenUICount > 0)
            {
                _fullScreenUICount = 0;
                eventDispatcher.DispatchEvent(FullScreenUICloseEvent);
            }

            return true;
        }

        protected override bool OnShow()
        {
            for (var i = 0; i < _panels.Count; i++)
            {
                _panels[i].SetVisible(true);
            }

            return true;
        }

        protected override bool OnHide()
        {
            for (var i = _panels.Count - 1; i >= 0; --i)
            {
                _panels[i].SetVisible(false);
            }

            return true;
        }

        private void RegisterLayerEvents()
        {
            var eventDispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            _handles.Add(eventDispatcher.AddEventListener(OnCreatePanel, UIPanelCreatedEvent));
            _handles.Add(eventDispatcher.AddEventListener(OnRecyclePanel, UIPanelRecycledEvent));
        }

        private void UnregisterLayerEvents()
        {
            var eventDispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            for (var i = 0; i < _handles.Count; i++)
            {
                eventDispatcher.RemoveEventListener(_handles[i]);
            }

            _handles.Clear();
        }

        private void UpdateVisible()
        {
            var fullScreen = true;
            // Walks from the top of the stack. Panels are shown down to and including the first
            // full-screen panel met, and everything below it is temporarily hidden. Moving each
            // shown panel to first sibling in top-down order leaves the top panel last among its
            // siblings, so it draws over the rest.
            for (var i = _panels.Count - 1; i >= 0; --i)
            {
                var panel = _panels[i];
                if (fullScreen)
                {
                    panel.RecoverFromTempHide();
                    panel.SetAsFirstSibling();
                }
                else
                {
                    panel.TempHide();
                }
                if (panel.GetViewAttribute().GetFullScreen())
                {
                    fullScreen = false;
                }
            }
            // Example: the stack [A full, B, C full, D] shows C and D, temp-hides B and A, and
            // temp-hides the layer because C is full-screen. With no full-screen panel, every
            // panel and the layer stay shown.
            if (fullScreen)
            {
                RecoverFromTempHide();
            }
            else
            {
                TempHide();
            }
        }

        /// <summary>
        /// Searches from the top, where recently created panels sit; a null panel is never found.
        /// </summary>
        private bool FindInStack(UIPanel panel)
        {
            if (panel == null)
            {
                return false;
            }

            for (var i = _panels.Count - 1; i >= 0; --i)
            {
                if (_panels[i] == panel)
                {
                    return true;
                }
            }

            return false;
        }

        private bool RemoveInStack(UIPanel panel)
        {
            if (panel == null)
            {
                return false;
            }

            for (var i = _panels.Count - 1; i >= 0; --i)
            {
                if (_panels[i] != panel)
                {
                    continue;
                }
                // Only the topmost matching entry is removed.
                _panels.RemoveAt(i);
                return true;
            }

            return false;
        }

        private void OnCreatePanel(IEvent e)
        {
            Logger.Debug(LogTagDef.UI, "UILayer {0} OnCreatePanel", GetType());
            if (!(e.GetContext() is UIPanel panel))
            {
                return;
            }

            var uiViewAttribute = panel.GetViewAttribute();

            // Panels of other UI levels are ignored, so they affect neither the stack nor the
            // counters.
            if (!UIDef.UILevel.IsInLayer(uiViewAttribute.GetUILevel()))
            {
                return;
            }

            _panels.Add(panel);
            UpdateVisible();

            var eventDispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            if (uiViewAttribute.IsInlayerUI())
            {
                _inLayerUICount++;
                eventDispatcher.DispatchEvent(UILayerInternalUIChangeEvent, _inLayerUICount);
            }

            if (uiViewAttribute.GetFullScreen())
            {
                ++_fullScreenUICount;
                // The open event fires only for the first full-screen panel, not for each one.
                if (_fullScreenUICount == 1)
                {
                    eventDispatcher.DispatchEvent(FullScreenUIOpenEvent);
                }
            }
        }

        private void OnRecyclePanel(IEvent e)
        {
            Logger.Debug(LogTagDef.UI, "UILayer {0} OnRecyclePanel", GetType());
            if (!(e.GetContext() is UIPanel panel))
            {
                return;
            }

            // Untracked panels are skipped, so the counters only drop for panels that raised them.
            if (!FindInStack(panel))
            {
                return;
            }

            RemoveInStack(panel);
            UpdateVisible();

            var uiViewAttribute = panel.GetViewAttribute();
            var eventDispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            if (uiViewAttribute.IsInlayerUI())
            {
                _inLayerUICount--;
                // Clamped so the count never goes below 0.
                _inLayerUICount = System.Math.Max(0, _inLayerUICount);
                eventDispatcher.DispatchEvent(UILayerInternalUIChangeEvent, _inLayerUICount);
            }

            if (uiViewAttribute.GetFullScreen())
            {
                _fullScreenUICount--;
                _fullScreenUICount = System.Math.Max(0, _fullScreenUICount);
                // The close event fires once the last full-screen panel is gone.
                if (_fullScreenUICount == 0)
                {
                    eventDispatcher.DispatchEvent(FullScreenUICloseEvent);
                }
            }
        }

        /// <summary>
        /// Read by UIManager.GetInLayerUICount for the active layer.
        /// </summary>
        public int GetInLayerUICount()
        {
            return _inLayerUICount;
        }
    }
}
