/*
 * Scene view for the craftsmen building. While the day's production time is below a configured
 * full value, a refresh shows a progress slider popup. A click shows a time tips popup that may
 * auto-open its help. The help auto-opens only when the day's time property is 60 or less and the
 * stored day-of-month differs from today's. CraftsmenWorkingStart hides the content and forces
 * both popups hidden until CraftsmenWorkingComplete restores them and refreshes.
 */
using System;
using Cysharp.Threading.Tasks;
using Game.Common;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.UI.Popup;
using UnityEngine;
using vFrame.Core.Events;
using Vector3 = UnityEngine.Vector3;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.Objects.Goods
{
    public class CraftsmenGoods : GoodsView
    {
        #region 变量声明

        private CraftsmenSliderPopup _craftsmenSlider;
        private CraftsmenTimeTipsPopup _craftsmenTimeTips;
        private bool _forceToHide;
        private const string PrefKeyCraftsmenPopup = "craftsmen_popup";
        #endregion
        
        #region 界面回调
        public override async UniTask OnClick()
        {
            await base.OnClick();

            if (Entity.State == GoodsState.Unactivated)
            {
                return;
            }
            DateTime date = HotfixApp.Instance().GetNetworkManager().GetGameServerDateTime();
            // Only the day-of-month number is compared; for example, stored 14 and today 14 means
            // no auto help, even when the time is 60 or less.
            bool popup = Entity.GetIntProperty(CraftsmanHomePage.DayShengProduceTime) <= 60 && PlayerPrefsUtils.GetInt(PrefKeyCraftsmenPopup, 0) != date.Day;
            // Written on every click, whether or not the help opened, so later clicks the same day
            // skip it.
            PlayerPrefsUtils.SetInt(PrefKeyCraftsmenPopup, date.Day);
            PlayerPrefsUtils.Save();
            Logger.Error("time: {0}, pop: {1}, need: {2}", Entity.GetIntProperty(CraftsmanHomePage.DayShengProduceTime),PlayerPrefsUtils.GetInt(PrefKeyCraftsmenPopup,0),popup);
            _craftsmenSlider?.SetVisible(false);
            await OpenTimeTipsPopup(popup);
        }
        
        #endregion
        #region 刷新显示

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            return true;
        }
        
        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            await UpdateView();
            
            return true;
        }

        private async UniTask UpdateView()
        {
            // Once the time reaches the configured full value, no slider is opened or refreshed.
            if(CraftsmenTimeIsFull()) return;
            await OpenTimeSliderPopup();
        }
        private bool CraftsmenTimeIsFull()
        {
            int time = Entity.GetIntProperty(CraftsmanHomePage.DayShengProduceTime);
            // The full-day threshold comes from function config, not from the entity.
            int oneDayTime = FunctionUtils.GetIntValue(26);
            return time >= oneDayTime;
        }
        
        private async UniTask OpenTimeSliderPopup()
        {
            if (null == _craftsmenSlider)
            {
                var view = await CreateSubView<CraftsmenSliderPopup>(UIObject, Entity);
                _craftsmenSlider = view;
            }
            // Visibility follows _forceToHide, so refreshes during work keep the slider hidden.
            _craftsmenSlider.SetVisible(!_forceToHide);
            await _craftsmenSlider.Refresh();

            Vector3 parentPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            _craftsmenSlider.SetPanelPosition(parentPosition, GoodsDef.PopupOffset);
        }

        private async UniTask OpenTimeTipsPopup(bool needPopup)
        {
            if (null == _craftsmenTimeTips)
            {
                // Unlike the slider, the tips popup is parented to the higher UI object.
                var view =  await CreateSubView<CraftsmenTimeTipsPopup>(UIObjectHigh, Entity);
                _craftsmenTimeTips = view;
            }
            

            _craftsmenTimeTips.SetVisible(!_forceToHide);
            await _craftsmenTimeTips.Refresh();

            Vector3 parentPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            _craftsmenTimeTips.SetPanelPosition(parentPosition, GoodsDef.PopupOffset);
            if (needPopup)
            {
                // The help is opened fire-and-forget, after the popup has been positioned.
                _craftsmenTimeTips.OnHelpClick().Forget();
            }
        }
        
        protected override bool OnClose()
        {
            // The base close runs first and its result is ignored; this always returns true.
            base.OnClose();
            if (null != _craftsmenSlider)
            {
                _craftsmenSlider.Recycle();
            }
            _craftsmenSlider = null;
            if (null != _craftsmenTimeTips)
            {
                _craftsmenTimeTips.Recycle();
            }
            _craftsmenTimeTips = null;
            
            return true;
        }

        protected override void HideUI()
        {
            _craftsmenSlider?.SetVisible(false);
            _craftsmenTimeTips?.SetVisible(false);
        }
        #endregion
        public override async UniTask MovingComplete()
        {
            await base.MovingComplete();

            await UpdateView();
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }

        public void CraftsmenWorkingStart()
        {
            this.GoodsContent.SetVisible(false);
            // The flag is set before HideUI, so any refresh during work keeps both popups hidden.
            _forceToHide = true;
            HideUI();
        }

        public async UniTask CraftsmenWorkingComplete()
        {
            this.GoodsContent?.SetVisible(false);
            // The content stays hidden for 500 ms; destroying the view cancels the wait and skips
            // the steps after it.
            await UniTask.Delay(500, cancellationToken: GetDestroyCancellationToken());
            this.GoodsContent?.SetVisible(true);
            // The flag is cleared before the refresh, so the popups can show again.
            _forceToHide = false;
            await Refresh();
        }
    }
}
