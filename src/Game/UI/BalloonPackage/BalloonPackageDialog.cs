/*
 * Opened with a boxed int goods id, the dialog shows that goods' icon and price, then relies on
 * the caller to supply buy and cancel callbacks through SetMakeSureAndCancelCallBack. The buy
 * button awaits the buy callback and closes only when it returns true, while the close button runs
 * the cancel callback and always closes. Both paths end in ClosePanel, whose flag lets the close
 * animation and Recycle run once per panel.
 */
using System;
using Cysharp.Threading.Tasks;
using Game.Utils;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Activity;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.BalloonPackage
{
    /// <summary>
    /// Confirmation dialog that buys a balloon package, priced in diamonds or, during the currency
    /// converter activity, in coins.
    /// </summary>
    [Asset("Assets/Bundles/UI/UIView/BalloonPackage/Prefabs/BalloonPackageDialog.prefab")]
    [UIView("Window", false)]
    public class BalloonPackageDialog : UIPanel
    {
        private int _goodsId;

        private Func<int, UniTask<bool>> _buyAction;
        private Action _cancelAction;
        private bool _isClickClose;

        private readonly ActivityModule _actModule = GetModule<ActivityModule>();
        /// <summary>
        /// Holds the opposite of the currency whose icon was last loaded; UpdateView reloads
        /// ImageResIcon only when this equals the current currency.
        /// </summary>
        private bool _isDiamond = true;

        [Component("SafeArea/ImageBG/ImageIcon")]
        public UIImage ImageIcon;

        [Component("SafeArea/ImageBG/ButtonBuy/TextNumber")]
        public UIText TextNumber;

        [Component("SafeArea/ImageBG/ButtonBuy/Image")]
        public UIImage ImageResIcon;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // The context must be a boxed int; any other type makes the cast throw.
            _goodsId = (int)context;
            await Refresh();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            var path = GoodsUtils.GetGoodsResourcesPath(_goodsId);
            ImageIcon.sprite = LoadAsset<Sprite>(path);

            var goodsConfig = GoodsUtils.GetGoodsConfig(_goodsId);
            bool isDiamond = !_actModule.HasValidActivity(ActivityType.CurrencyConverter, false);
            // In coins the shown price is BuyQuantity multiplied by DiamondToCoinNum. In diamonds
            // it is BuyQuantity unchanged.
            TextNumber.text = ((goodsConfig.BuyQuantity *
                                (isDiamond ? 1 : ActivityModule.DiamondToCoinNum)))
                .ToString();
            // Skips the icon reload when the current currency differs from _isDiamond. Trace:
            // _isDiamond starts true; a first refresh in diamonds finds them equal, loads the
            // diamond icon and flips the field to false, so a later diamond refresh returns here.
            if (isDiamond && !_isDiamond || !isDiamond && _isDiamond)
            {
                return;
            }

            _isDiamond = !isDiamond;
            ImageResIcon.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/",
                ResourceDef.ResourceIcons[isDiamond ? ResourceType.Diamond : ResourceType.Coin]));
        }

        public void SetMakeSureAndCancelCallBack(Action cancelAction, Func<int, UniTask<bool>> buyAction)
        {
            _buyAction = buyAction;
            _cancelAction = cancelAction;
        }

        [ComponentEvent("SafeArea/ImageBG/ButtonBuy", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnBuyClick()
        {
            var success = false;
            if (_buyAction != null)
            {
                // With no callback set, or one that returns false, the dialog stays open so the
                // player can buy again or close.
                success = await _buyAction.Invoke(_goodsId);
            }

            if (success)
            {
                await ClosePanel();
            }
        }

        [ComponentEvent("SafeArea/ImageBG/ImageTitleBG/ButtonClose", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            _cancelAction?.Invoke();
            await ClosePanel();
        }

        private async UniTask ClosePanel()
        {
            // The flag is set before the animation is awaited, so a second click during the close
            // animation returns here instead of recycling twice.
            if (_isClickClose || GameObject == null)
            {
                return;
            }

            _isClickClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken(), 0);
            Recycle();
        }
    }
}
