/*
 * Shows a panel for one goods entity passed as the open context, offering a rewarded ad to fetch
 * it at once or a way to close. OnOpen loads the goods image. For players who bought ad removal,
 * it also swaps the ad button's image. A successful ad counts the play, hands the entity to the
 * goods module and closes the panel. The ad path and both close bindings end in ClosePanel, which
 * plays the close animation and recycles the panel at most once.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Player;
using vFrame.UI;

using UnityEngine;

namespace Hotfix.Game.UI.CompleteImmediately
{
    [Asset("Assets/Bundles/UI/UIView/CompleteImmediately/Prefabs/FetchImmediately.prefab")]
    [UIView("Window")]
    public class FetchImmediately : UIPanel
    {
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        /// <summary>
        /// Set on the first ad click, before the ad is awaited, so further clicks while the ad is
        /// running return at once.
        /// </summary>
        private bool _isClickAd;
        /// <summary>
        /// Latched by ClosePanel so the close animation and Recycle run at most once, even if an ad
        /// success and a close click both arrive.
        /// </summary>
        private bool _isClickClose;
        private GoodsEntity _entity;
        private const string CostItemImageNoAds = "Assets/Bundles/UI/UICommon/Textures/NOAds.png";

        #region Components

        [Component("SafeArea/ImageBG/ImageContent/Image/ImageGoods")]
        public UIImage ImageGoods;

        [Component("SafeArea/ImageBG/ButtonAdvance/Image")]
        public UIImage ButtonAdvanceImage;

        #endregion

        #region Functions

        protected override async UniTask<bool> OnOpen(object context)
        {
            // The context is expected to be the GoodsEntity to fetch; it is kept so OnAdvanceClick
            // can pass it to the goods module.
            _entity = context as GoodsEntity;
            var imgPath = GoodsUtils.GetGoodsResourcesPath(_entity.GetIntProperty(GoodsDataName.imgId));
            ImageGoods.sprite = await LoadAssetAsync<Sprite>(imgPath);
            if (_playerModule.HasBuyNoAds(out _))
            {
                ButtonAdvanceImage.sprite = await LoadAssetAsync<Sprite>(CostItemImageNoAds);
            }

            // The base open runs only after both sprites are assigned, and its result becomes this
            // method's result.
            return await base.OnOpen(context);
        }

        [ComponentEvent("SafeArea/ImageBG/ButtonAdvance", ViewEventType.ButtonClick, true, SoundIdDef.UIClick)]
        public async UniTaskVoid OnAdvanceClick()
        {
            if (_isClickAd) return;
            _isClickAd = true;
            // The ad type is recorded on the player module before the rewarded ad is requested.
            _playerModule.AdType = AdvertisingType.GoodsAd;
            var res = await HotfixApp.Instance().GetAdManager().ShowRewardedAd(GetDestroyCancellationToken());
            // Any non-success result shows a notice that tells "no ad available" apart from other
            // failures, and the goods are not fetched.
            if (res != AdResult.Success)
            {
                if (res == AdResult.NoAd)
                {
                    HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_NOAD");
                }
                else
                {
                    HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_FAILURE");
                }
                return;
            }
            // Only after a successful ad is the play counted and the entity handed to the goods
            // module, and then the panel closes.
            _playerModule.AddPlayAdCount(1);
            _goodsModule.FetchAdGoods(_entity);
            await ClosePanel();
        }

        /// <summary>
        /// Bound both to the root object and to the close button, so a click on either closes the
        /// panel.
        /// </summary>
        [ComponentEvent("/", ViewEventType.ButtonClick, true, SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ImageBG/ButtonClose", ViewEventType.ButtonClick, true, SoundIdDef.UIClick)]
        public async UniTaskVoid OnCloseClick()
        {
            await ClosePanel();
        }

        private async UniTask ClosePanel()
        {
            // Returns if a close is already under way or the panel's GameObject is gone; the flag
            // is set before the animation is awaited, so a second call during it does nothing.
            if (_isClickClose || GameObject == null)
                return;
            _isClickClose = true;
            // The animation is tied to the panel's destroy token, and Recycle follows once it
            // completes.
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }

        #endregion
    }
}
