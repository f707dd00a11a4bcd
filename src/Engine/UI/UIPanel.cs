/*
 * Panel base whose visibility combines the Visible flag with a temporary-hide flag that UILayer
 * sets for covered panels. Showing and hiding move the transform between its UI level's canvas and
 * the inactive "Cache" canvas held by the UI manager. Creation and recycling are announced through
 * the global dispatcher so the open UILayer can track the panel.
 */
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Engine.UI
{
    [ViewLevel(ViewDef.ViewLevel.TopView)]
    public class UIPanel : UIView, IUIPanel
    {
        /// <summary>
        /// Ids that UILayer listens for, with the panel itself as the event context.
        /// </summary>
        protected const int UIPanelCreatedEvent = 1001;
        protected const int UIPanelRecycledEvent = 1002;

        private bool _tempHide;

        private bool __UpdateVisible(bool visible, bool tempHide)
        {
            // Effective visibility is visible and not temporarily hidden. Both flags are stored,
            // but the transform moves only when the effective value changes.
            var oldVisible = Visible && !_tempHide;
            var newVisible = visible && !tempHide;
            Visible = visible;
            _tempHide = tempHide;
            if (oldVisible == newVisible)
            {
                return false;
            }

            // Example: temp-hiding a shown panel changes it from true to false and moves it to the
            // cache. Hiding it while temp-hidden changes nothing, and recovering it afterwards
            // still leaves it cached because Visible is false. Returns false when nothing moved or
            // placing failed.
            return !oldVisible ? PlaceToCanvas() : PlaceToCache();
        }

        public void TempHide()
        {
            // Keeps Visible as it is, so a later DoShow or DoHide still respects the temporary
            // hide.
            __UpdateVisible(Visible, true);
        }

        public void RecoverFromTempHide()
        {
            __UpdateVisible(Visible, false);
        }

        public bool PlaceToCanvas()
        {
            var uiViewAttribute = GetViewAttribute();
            // Without a UIViewAttribute, or without a canvas for its level, the panel is left
            // under its current parent.
            if (uiViewAttribute == null)
            {
                return false;
            }
            var canvas = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetUIManager().GetCanvasByViewLevel(uiViewAttribute.GetUILevel());
            if (canvas == null)
            {
                return false;
            }
            SetParent(canvas);
            return true;
        }

        public bool PlaceToCache()
        {
            var ret = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetUIManager().GetCanvasByViewLevel("Cache");
            // Unity's bool conversion treats both a null and a destroyed transform as missing.
            if (!ret)
            {
                Logger.Warning(LogTagDef.UI, "View {0} There is no UICache", GetType());
                return false;
            }
            
            SetParent(ret);
            return true;
        }

        public void SetAsFirstSibling()
        {
            if (Transform)
            {
                Transform.SetAsFirstSibling();
            }
        }
        #region 继承

        protected override bool DoShow()
        {
            Logger.Debug(LogTagDef.UI, "View {0} DoShow", GetType());
            // 设置父节点
            return __UpdateVisible(true, _tempHide);
        }
        
        protected override bool DoHide()
        {
            Logger.Debug(LogTagDef.UI, "View {0} DoHide", GetType());
            return __UpdateVisible(false, _tempHide);
        }

        /// <summary>
        /// New panels start under their level's canvas, or with no parent when the type has no
        /// UIViewAttribute.
        /// </summary>
        protected override Transform GetTopViewInitialParent()
        {
            var attribute = GetViewAttribute();
            return attribute == null ? null : Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetUIManager().GetCanvasByViewLevel(attribute.GetUILevel());
        }

        protected override void AfterCreated()
        {
            base.AfterCreated();
            // Sent after the base setup, so listeners receive a fully created panel.
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(UIPanelCreatedEvent, this);
        }

        protected override void BeforeRecycle()
        {
            base.BeforeRecycle();
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(UIPanelRecycledEvent, this);
        }

        #endregion
    }
}
