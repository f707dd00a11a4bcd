/*
 * Shows a window that offers a rewarded ad in exchange for a bottle and lists the diamond and gold
 * amounts from a configured reward string. OnOpen runs the base open first and fills the two
 * amount texts from that string. For players who bought ad removal, it also swaps the ad button's
 * image. A successful ad counts the play, asks the ad bottle module to deliver the bottle starting
 * from the ad button's world position, and closes the window. Close clicks go straight to
 * ClosePanel, which runs the close animation and Recycle at most once.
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
using Hotfix.Game.Modules.Ad;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Player;
using vFrame.UI;


using UnityEngine;

namespace Hotfix.Game.UI.CompleteImmediately
{
    [UIView("Window")]
    [Asset("Assets/Bundles/UI/UIView/CompleteImmediately/Prefabs/FetchImmediatelyV1.prefab")]
    public class FetchImmediatelyV1 : UIPanel
    {
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        private readonly AdBottleModule _adBottleModule = GetModule<AdBottleModule>();
        /// <summary>
        /// Set before the ad is awaited so repeated clicks on the ad button return at once.
        /// </summary>
        private bool _isClickAd;
        /// <summary>
        /// Latched by ClosePanel so the animation and Recycle are not repeated when a close click
        /// and an ad success overlap.
        /// </summary>
        private bool _isClickClose;
        
        private const string CostItemImageNoAds = "Assets/Bundles/UI/UICommon/Textures/NOAds.png";

        #region Components

        /// <summary>
        /// Its world position is handed to the bottle module as the starting point when the bottle
        /// is received.
        /// </summary>
        [Component("SafeArea/ImageBG/ButtonAdvance")]
        public Transform ButtonAdvance;
        [Component("SafeArea/ImageBG/ButtonAdvance/Image")]
        public UIImage ButtonAdvanceImage;
        [Component("SafeArea/ImageBG/ImageContent/TextDiamond")]
        public UIText TextDiamond;
        [Component("SafeArea/ImageBG/ImageContent/TextGold")]
        public UIText TextGold;
        #endregion

        #region Functions
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // The string holds entries separated by '|', each parsed by RewardUtils into a type
            // and a count; the remaining parsed value is discarded.
            var str = FunctionUtils.GetStringValue(78);
            foreach (var reward in str.Split('|'))
            {
                RewardUtils.ParseItemString(reward, out var type, out var count, out _);
                // Only diamond and gold entries set a text, and any other type is skipped. If a
                // type appears more than once, the last count wins, and a text with no matching
                // entry keeps its prefab value.
                switch ((RewardTypeDef)type)
                {
                    case RewardTypeDef.Diamond:
                        TextDiamond.text = count.ToString();
                        break; 
                    case RewardTypeDef.Gold:
                        TextGold.text = count.ToString();
                        break;  
                }
            }
            if (_playerModule.HasBuyNoAds(out _))
            {
                ButtonAdvanceImage.sprite = await LoadAssetAsync<Sprite>(CostItemImageNoAds);
            }
            // The base open result is not used; true is returned once the texts and sprite are
            // set.
            return  true;
        }

        [ComponentEvent("SafeArea/ImageBG/ButtonAdvance", ViewEventType.ButtonClick, true, SoundIdDef.UIClick)]
        public async UniTaskVoid OnAdvanceClick()
        {
            if (_isClickAd) return;
            _isClickAd = true;
            // The ad type is set to the bottle kind on the player module before the rewarded ad is
            // requested.
            _playerModule.AdType = AdvertisingType.BottleAd;
            var res = await HotfixApp.Instance().GetAdManager().ShowRewardedAd(GetDestroyCancellationToken());
            // A non-success result shows either the "no ad" or the general failure notice, and no
            // bottle is received.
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

            // Only a successful ad counts one ad play and triggers the bottle delivery, after
            // which the window closes.
            _playerModule.AddPlayAdCount(1);
            _adBottleModule.ReceiveBottle(ButtonAdvance.position);
            await ClosePanel();
        }
        
        /// <summary>
        /// Bound both to the root object and to the close button, so a click on either closes the
        /// window.
        /// </summary>
        [ComponentEvent("/", ViewEventType.ButtonClick, true, SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ImageBG/ButtonClose", ViewEventType.ButtonClick, true, SoundIdDef.UIClick)]
        public async UniTaskVoid OnCloseClick()
        {
            await ClosePanel();
        }

        private async UniTask ClosePanel()
        {
            // Returns if a close is already running or the GameObject is gone; the flag is set
            // before the animation is awaited, so overlapping calls do nothing.
            if (_isClickClose || GameObject == null)
                return;
            _isClickClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
        #endregion
    }
}
