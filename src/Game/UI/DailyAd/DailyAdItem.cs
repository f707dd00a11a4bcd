/*
 * Shows one daily ad task row and lets the player watch a rewarded ad to advance it. OnOpen stores
 * the DailyAdData context and calls UpdateView. UpdateView refreshes the nested DailyAdGoodsItem
 * with the same data and swaps the button image for players who bought ad removal. It then toggles
 * the button, finished mark, block overlay and progress text by completion state. The button
 * handler checks the watch interval, shows the ad and, on success, reports progress for the task's
 * config id and counts the ad play.
 */
using System;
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
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Player;

using vFrame.UI;

using UnityEngine;

namespace Hotfix.Game.UI.DailyAd
{
    [Asset("Assets/Bundles/UI/UIView/DailyAd/Prefabs/DailyAdItem.prefab")]
    public class DailyAdItem : UIItem
    {
        private DailyAdData _data;
        private readonly DailyAdModule _dailyAdModule = GetModule<DailyAdModule>();
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        /// <summary>
        /// True while an ad request from this row is in progress; every return path after it is set
        /// clears it again.
        /// </summary>
        private bool _isClickAd;

        private const string CostItemImageNoAds = "Assets/Bundles/UI/UICommon/Textures/NOAds.png";

        #region GameObject

        [GameObject("ButtonToFinish")]
        public GameObject ButtonToFinish;

        [GameObject("ImageFinish")]
        public GameObject ImageFinish;

        [GameObject("ImageBlock")]
        public GameObject ImageBlock;

        #endregion

        #region Components

        [Component("ButtonToFinish/Image")]
        public UIImage ButtonToFinishImage;

        [Component("TextProgress")]
        public UIText TextProgress;

        #endregion

        #region SubViews

        [SubView("TaskInfo/GoodsItem")]
        public DailyAdGoodsItem DailyAdGoodsItem;

        #endregion

        #region Functions

        protected override async UniTask<bool> OnOpen(object context)
        {
            // The data is stored before the base open so that UpdateView can read it.
            _data = (DailyAdData)context;
            await base.OnOpen(context);
            await UpdateView();
            return true;
        }

        private async UniTask UpdateView()
        {
            // The nested goods cell receives the same DailyAdData, so its finished mark matches
            // this row's completion state.
            await DailyAdGoodsItem.Refresh(_data);
            if (_playerModule.HasBuyNoAds(out _))
            {
                var buttonToFinishImage = ButtonToFinishImage.GetComponent<UIImage>();
                var buttonToFinishSprite = await LoadAssetAsync<Sprite>(CostItemImageNoAds);
                buttonToFinishImage.sprite = buttonToFinishSprite;
            }

            // A completed task hides the button and shows both the finished mark and the block
            // overlay; an open task shows the reverse.
            if (_data.IsCompleted)
            {
                ButtonToFinish.SetActive(false);
                ImageFinish.SetActive(true);
                ImageBlock.SetActive(true);
            }
            else
            {
                ButtonToFinish.SetActive(true);
                ImageFinish.SetActive(false);
                ImageBlock.SetActive(false);
            }

            if (_data.IsCompleted)
            {
                TextProgress.gameObject.SetActive(false);
            }
            else
            {
                TextProgress.gameObject.SetActive(true);
                // Shows the completed count in red over the required frequency; for example, 2 of
                // 5 appears as a red 2 followed by "/5".
                TextProgress.text = $"<color=red>{_data.CompleteCount}</color>/{_data.Config.Frequency}";
            }
        }

        [ComponentEvent("ButtonToFinish", ViewEventType.ButtonClick, true, SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonToFinishClick()
        {
            if (_isClickAd) return;
            _isClickAd = true;
            // Players who bought ad removal skip the watch-interval check. Others who fail it get
            // a tip, and the flag is cleared so the button can be pressed again later.
            if (!_playerModule.HasBuyNoAds(out _) && !_dailyAdModule.CheckWatchInterval())
            {
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISE_TIPS");
                _isClickAd = false;
                return;
            }

            // The config id and the module are read before the await, so the progress update uses
            // the values held when the button was pressed.
            var cfgId = _data.Config.Id;
            var currModule = _dailyAdModule;
            // The ad type is recorded as the daily kind before the rewarded ad is requested.
            _playerModule.AdType = AdvertisingType.DailyAd;
            var res = await HotfixApp.Instance().GetAdManager().ShowRewardedAd(GetDestroyCancellationToken());
            // A non-success result shows the "no ad" or general failure notice, clears the flag
            // and leaves progress unchanged.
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

                _isClickAd = false;
                return;
            }

            // Only a successful ad reports progress for this config id and counts one ad play.
            currModule.UpdateProgress(cfgId);
            _playerModule.AddPlayAdCount(1);
            _isClickAd = false;
        }

        #endregion
    }
}
