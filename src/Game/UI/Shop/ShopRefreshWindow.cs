/*
 * Confirmation popup for refreshing the shop that shows the refresh cost. Its confirm button hides
 * the popup and dispatches a refresh-click event, or, when the shop module reports that no refresh
 * is possible, dispatches an event to show the recharge panel instead.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Shop;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;
using Game;
using Game.Constant;

namespace Hotfix.Game.UI.Shop
{
    [Asset("Assets/Bundles/UI/UIView/Shop/Prefabs/ShopRefreshPanel.prefab")]
    public class ShopRefreshWindow : UIItem
    {
        private readonly ShopModule _shopModule = View.GetModule<ShopModule>();
        [Component("SafeArea/ImageBG/ImageContent/Button/Content/CostNum")]
        public UIText CostNUm;
        [Component("/")]
        public Animation Ani;

        public override UniTask<bool> Open(object? context = null)
        {
            ShopModule shopModule = View.GetModule<ShopModule>();
            // The cost is written once per Open, so a cost change while the popup is open shows
            // only on the next Open.
            CostNUm.text = shopModule.RefreshCost.ToString();
            return base.Open(context);
        }

        /// <summary>
        /// Plays the named close clip to its end, awaited on the view's destroy token, and then
        /// only hides the view rather than destroying it.
        /// </summary>
        public async UniTaskVoid HideSelf()
        {
            await Ani.PlayUntilFinished("TongYongXiaoShi", GetDestroyCancellationToken());

            // 播放完毕后执行关闭逻辑
            SetVisible(false);
        }
        private void CloseSelf()
        {
            HideSelf().Forget();
        }

        [ComponentEvent("SafeArea/ImageBG/ButtonCloseBG/ButtonClose", ViewEventType.ButtonClick, 0U, 0U, false, SoundIdDef.UIClick)]
        public void OnBtnCloseClick()
        {
            // The close and cancel buttons both just hide the popup.
            CloseSelf();
        }



        [ComponentEvent("SafeArea/ImageBG/ImageContent/Cancel", ViewEventType.ButtonClick, 0U, 0U, false, SoundIdDef.UIClick)]
        public void OnBtnCancelClick()
        {
            CloseSelf();
        }



        [ComponentEvent("SafeArea/ImageBG/ImageContent/Button", ViewEventType.ButtonClick, 0U, 0U, false, SoundIdDef.UIClick)]
        public void RefreshBtn()
        {
            // When refreshing is not possible the popup stays open and only the recharge event is
            // sent.
            if (_shopModule.CouldRefresh())
            {
                HideSelf().Forget();
                // The refresh itself is left to listeners of RefreshShopClick; the event carries
                // no context.
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.RefreshShopClick, null);
            }
            else
            {
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ShowRechargePanel, null);
            }
        }

        /// <summary>
        /// Clicks on the root are bound to this handler, which does nothing.
        /// </summary>
        [ComponentEvent("/", ViewEventType.ButtonClick)]
        public void ClickInner1()
        {

        }
    }
}
