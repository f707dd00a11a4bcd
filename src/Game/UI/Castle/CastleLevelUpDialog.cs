/*
 * Window for a castle that is counting down: it shows level stars, a score bar, level rewards, and
 * a countdown that can be skipped with currency or shortened by a rewarded ad. OnOpen stores the
 * castle entity, registers the reward list callback, computes the remaining time in SetData and
 * refreshes. UpdateView draws the stars, bar, rewards and role image, then starts a repeating
 * timer. Each UpdateTimer tick shows and decrements _countDownTime, recomputes the currency cost
 * and the ad speed-up, and recycles the panel once the count reaches zero. The currency and ad
 * buttons read that shared state, and OnClose cancels the timer.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.UI.Behaviours;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Utils;
using Hotfix.Game.UI.Common.ItemIcon;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Hotfix.Game.UI.Shop;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.Castle
{
    [Asset("Assets/Bundles/UI/UIView/Castle/Prefabs/CastleUpLevelDialog.prefab")]
    [UIView("Window")]
    public class CastleLevelUpDialog : UIPanel
    {
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        private readonly ActivityModule _actModule = GetModule<ActivityModule>();
        private GoodsEntity _castleEntity;
        /// <summary>
        /// Level reward entries shown in the reward list; SetData fills it for the castle's current
        /// level.
        /// </summary>
        private List<CastleAddGoodsContext> _addGoodsContexts;
        /// <summary>
        /// Remaining time. SetData computes it once from the server stamp; after that UpdateTimer
        /// decrements it instead of recomputing it.
        /// </summary>
        private long _countDownTime;
        /// <summary>
        /// Timer attached in StartTimer. It is cancelled on restart, when the countdown hits zero,
        /// and on close.
        /// </summary>
        private Timer _timer;
        private bool _isClickClose;
        /// <summary>
        /// Set on the first ad tap, so repeat taps are ignored while the ad is running.
        /// </summary>
        private bool _isClickAd;
        /// <summary>
        /// Amount an ad would cut from the countdown. It is recomputed every tick and used by
        /// OnBtnAdvanceClick.
        /// </summary>
        private int _adSpeedUp;
        private const string CostItemImageNoAds = "Assets/Bundles/UI/UICommon/Textures/NOAds.png";

        [Component("SafeArea/ImageBG/ImageTop/Stars/ImageStar${range}/ImageFill${range}", 1, 5)]
        public List<UIImage> ImageFills;

        [Component("SafeArea/ImageBG/ImageTop/ImageSlider/ImageFill")]
        public Transform ImageSliderFill;

        [Component("SafeArea/ImageBG/ImageTop/ImageSlider/TextScore")]
        public UIText TextScore;

        [SubView("SafeArea/ImageBG/ImageTop/ImageRewardContent/HorizontalScrollView/Viewport/Content")]
        public UILayoutGroup<CastleRewardShowItem> CastleRewardItemContent;

        [Component("SafeArea/ImageBG/PanelButtons/ButtonRefresh/TextPay")]
        public UIText TextPay;

        [Component("SafeArea/ImageBG/PanelButtons/ButtonRefresh/Image")]
        public UIImage ImageIcon;

        [Component("SafeArea/ImageBG/PanelButtons/ButtonRefresh/ImageCountdown/TextTime")]
        public UIText Time;

        [Component("SafeArea/ImageBG/ImageRole")]
        public UIImage ImageRole;

        [Component("SafeArea/ImageBG/PanelButtons")]
        public RectTransform PanelButtons;

        [GameObject("SafeArea/ImageBG/PanelButtons/ButtonAdvance")]
        public GameObject ButtonAdvance;

        [Component("SafeArea/ImageBG/PanelButtons/ButtonAdvance/Text")]
        public UIText TextAdvance;

        [Component("SafeArea/ImageBG/PanelButtons/ButtonAdvance/Image")]
        public UIImage ButtonAdvanceImage;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _castleEntity = context as GoodsEntity;
            CastleRewardItemContent.SetItemEnabledAction(OnCastleRewardItemEnabled);
            SetData();
            // When HasBuyNoAds is true, the ad button gets a different image, loaded before the
            // first refresh.
            if(_playerModule.HasBuyNoAds(out var noAds))
            {
                ButtonAdvanceImage.sprite = await LoadAssetAsync<Sprite>(CostItemImageNoAds);
            }
            await Refresh();
            return true;
        }

        private void SetData()
        {
            var level = _castleEntity.GetIntProperty((int) GoodsProp.CastleLevel, 1);
            var foundationId = _castleEntity.GetIntProperty((int) GoodsProp.GoodsId);
            _addGoodsContexts = CastleUtils.ParseCastleLevelRewardItems(foundationId, level);
            var startTimeStamp = _castleEntity.GetLongProperty((int) GoodsProp.BaseAddCountDownProduceStamp);
            var baseCountDownProduce =
                _castleEntity.GetIntProperty((int) GoodsProp.BaseAddCountDownProduce);
            var curServerStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            // Remaining = start stamp + produce duration − current server stamp. For example, 1000
            // + 600 − 1300 = 300.
            _countDownTime = (startTimeStamp + baseCountDownProduce) - curServerStamp;
            
        }


        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            // The ad button needs the ad to be allowed for this player and a freshly computed
            // remaining time of at least the SavetimeMin global value, so short remaining times
            // hide it.
            var showAdButton = AdvertisingUtils.CanShowAdvertising(AdvertisingType.CastleAd,_playerModule.UID) &&
                GetCountDownTime() >= FunctionUtils.GetIntValue((int) GlobalDef.SavetimeMin);
            
            ButtonAdvance.SetActive(showAdButton);
            // Rebuilt immediately so the other buttons reposition as soon as the ad button is
            // shown or hidden.
            LayoutRebuilder.ForceRebuildLayoutImmediate(PanelButtons);
            
            var level = _castleEntity.GetIntProperty((int) GoodsProp.CastleLevel, 1);
            var foundationId = _castleEntity.GetIntProperty((int) GoodsProp.GoodsId);
            var curStageBar = _castleEntity.GetIntProperty((int) GoodsProp.CastleLevelScore);
            var levelConfig = CastleUtils.GetCastleLevelConfig(foundationId, level);
            if (levelConfig == null)
            {
                return;
            }

            // Same star rule as the level help dialog: stars below the level are full, the star at
            // the level index shows score over Stageexe, and later stars are empty.
            for (int i = 0; i < levelConfig.StageMax; i++)
            {
                var image = ImageFills[i];
                if (i < level)
                {
                    image.fillAmount = 1;
                }
                else if (i == level)
                {
                    image.fillAmount = (float)curStageBar / levelConfig.Stageexe;
                }
                else
                {
                    image.fillAmount = 0;
                }
            }

            // The bar is 468 wide at full score and always 34 high. A score of 30 out of Stageexe
            // 60 gives width 234; at or above StageMax the bar is full regardless of score.
            if (ImageSliderFill is RectTransform rectTransform)
            {
                var power =  (float)curStageBar / levelConfig.Stageexe;
                var width = level >= levelConfig.StageMax ? 468 : 468 * power;
                rectTransform.sizeDelta = new Vector2(width , 34);
            }

            // Below the top level the score text shows current and required points; at the top
            // level it shows the fixed text Max.
            if (level < levelConfig.StageMax)
            {
                TextScore.SetLocalizeId("ID_CASTLE_SCORE",curStageBar,levelConfig.Stageexe);
            }
            else
            {
                TextScore.text = "Max";
            }

            CastleRewardItemContent.ClearItems();
            CastleRewardItemContent.ItemCount = _addGoodsContexts.Count;
            CastleRewardItemContent.ForceRebuildItems(false);
            
            // The role image path is the castle display record's Npc value appended to the common
            // Npc folder.
            var display = CastleUtils.GetCastleDisplayRecord(foundationId);
            var spritePath = "Assets/Bundles/UI/UICommon/Npc/" + display.Npc;
            var sprite = LoadAsset<Sprite>(spritePath);
            ImageRole.sprite = sprite;
            // Runs on every refresh; StartTimer cancels any existing timer before attaching a new
            // one.
            StartTimer();
        }

        /// <summary>
        /// Recomputes the remaining time from the entity and the current server stamp on each call,
        /// unlike _countDownTime, which only counts down locally.
        /// </summary>
        private long GetCountDownTime()
        {
            var timeStamp = _castleEntity.GetLongProperty((int) GoodsProp.BaseAddCountDownProduceStamp);
            var countDown = _castleEntity.GetIntProperty((int) GoodsProp.BaseAddCountDownProduce);
            var curStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            return (timeStamp + countDown) - curStamp;
        }

        private void StartTimer()
        {
            // If the time has already run out, no timer starts, so the panel stays open and the
            // time text is never set.
            if (_countDownTime <= 0)
            {
                return;
            }
            _timer?.Cancel();
            // Runs one tick immediately so the texts are filled before the first timer callback.
            UpdateTimer();
            _timer = AttachTimer(1, UpdateTimer);
        }

        /// <summary>
        /// Tracks which currency icon is showing. It starts as diamond, so the icon is reloaded
        /// only when the coin activity state stops matching it.
        /// </summary>
        private bool _isDiamond = true;
        private void UpdateTimer()
        {   
            // At zero the countdown is over: the timer stops and the panel recycles without the
            // close animation.
            if (_countDownTime <= 0)
            {
                _timer?.Cancel();
                Recycle();
                return;
            }

            // The time is shown before it is decremented, so a value of 3 displays 3, 2, 1, and
            // the tick after showing 1 closes the panel.
            Time.text = TimeFormatUtils.TimeStampFormat(_countDownTime);
            _countDownTime--;
            // The cost is based on the already decremented time. During the currency converter
            // activity it is multiplied by DiamondToCoinNum and paid in coin.
            var diamond = GoodsUtils.ExchangeTimeToDiamond(_countDownTime);
            var inCoinActivity = _actModule.HasValidActivity(ActivityType.CurrencyConverter, false);
            TextPay.text = (diamond * (inCoinActivity ? ActivityModule.DiamondToCoinNum : 1)).ToString();
            _adSpeedUp = AdvertisingUtils.CalculateSpeedUp(_countDownTime);
            // If more time remains than the ad speed-up, the text offers to shorten the wait by
            // _adSpeedUp / 60 whole minutes (900 gives 15). Otherwise it offers to finish at once.
            TextAdvance.text = _countDownTime > _adSpeedUp ? LocalizationUtils.GetLocalizedText("ID_BUTTON_SUODUANSHIJIAN" , _adSpeedUp / 60) : LocalizationUtils.GetLocalizedText("ID_BUTTON_LIJIWANCHENG") ;

            // Returns early when the current icon already matches the activity state.
            if ((inCoinActivity && !_isDiamond) || (!inCoinActivity && _isDiamond))
            {
                return;
            }

            _isDiamond = !inCoinActivity;
            var icon = ResourceDef.ResourceIcons[inCoinActivity ? ResourceType.Coin : ResourceType.Diamond];
            ImageIcon.sprite = LoadAsset<Sprite>(global::Game.Utils.PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/",icon));
        }

        private async UniTaskVoid OnCastleRewardItemEnabled(CastleRewardShowItem item, int index)
        {
            var context = _addGoodsContexts[index];
            await item.Open(context);
        }

        [ComponentEvent("Image", ViewEventType.ButtonClick, 0, 0, SoundIdDef.UIClose)]
        [ComponentEvent("SafeArea/ImageBG/ImageTitle/ButtonClose", ViewEventType.ButtonClick, 0, 0,
            SoundIdDef.UIClose)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            if (_isClickClose || GameObject == null)
            {
                return;
            }

            _isClickClose = true;
            await ClosePanel();
        }

        [ComponentEvent("SafeArea/ImageBG/ImageTop/ImageSlider/ButtonHowLevel", ViewEventType.ButtonClick, 0, 0,
            SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnHowToLevelClick()
        {
            await View.CreateTopView<CastleLevelHelpDialog>(GetDestroyCancellationToken(), _castleEntity);
        }

        [ComponentEvent("SafeArea/ImageBG/ImageTop/ImageRewardContent/ButtonAnim", ViewEventType.ButtonClick, 0, 0,
            SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnAnimClick()
        {
            await View.CreateTopView<CastleGodBeastDialog>(GetDestroyCancellationToken(), _castleEntity);
        }

        [ComponentEvent("SafeArea/ImageBG/PanelButtons/ButtonRefresh", ViewEventType.ButtonClick, 0, 0,
            SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnRefreshClick()
        {
            // The cost is recomputed at tap time from the current countdown, using the same rule
            // as UpdateTimer.
            var diamond = GoodsUtils.ExchangeTimeToDiamond(_countDownTime);
            var inCoinActivity = _actModule.HasValidActivity(ActivityType.CurrencyConverter, false);
            diamond *= inCoinActivity ? ActivityModule.DiamondToCoinNum : 1;
            var isNotEnoughCoin = inCoinActivity && _playerModule.Gold < diamond;
            var isNotEnoughDiamond = !inCoinActivity && _playerModule.Diamond < diamond;
            // Short on coin, it opens the shop on its first page. Short on diamonds, it opens the
            // recharge shop only when the ShopswitchAdvance value equals the open flag; otherwise
            // it shows a notice.
            if (isNotEnoughCoin)
            {
                var rechargeShopPanel = await View.CreateTopView<ShopPanel>(GetDestroyCancellationToken());
                rechargeShopPanel.ChangePage(0);
                return;
            }

            if (isNotEnoughDiamond)
            {
                vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetConfigReader();
                var open = FunctionUtils.GetIntValue((int) GlobalDef.ShopswitchAdvance);
                if (open == (int) GlobalDef.ShopswitchAdvanceOpen)
                {
                    await View.CreateTopView<UI.RechargeShop.RechargeShopPanel>(GetDestroyCancellationToken());
                }
                else
                {
                    Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_200096");
                }

                return;
            }

            // The panel recycles only when the module reports success. On false it stays open and
            // the timer keeps running.
            var res = _goodsModule.CastleAddSpeedWithCurrency(_castleEntity, _countDownTime);
            if (!res)
            {
                return;
            }

            Recycle();       
        }
        
        [ComponentEvent("SafeArea/ImageBG/PanelButtons/ButtonAdvance", ViewEventType.ButtonClick, 0, 0,
            SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnAdvanceClick()
        {
            if (_isClickAd)
            {
                return;
            }

            _isClickAd = true;
            _playerModule.AdType = AdvertisingType.CastleAd;
            var result = await Singleton<HotfixApp>.Instance().GetAdManager()
                .ShowRewardedAd(GetDestroyCancellationToken());
            // A result of 0 is success. A result of 2 shows the no-ad notice and any other value
            // shows the failure notice; in both cases the countdown is unchanged.
            if (result != 0)
            {
                if (result == 2)
                {
                    Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_NOAD");
                }
                else
                {
                    Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_FAILURE");
                }


                return;
            }
            
            // Applies the speed-up computed on the last tick, counts the ad, and records it for
            // the castle ad type. It then closes with the animation before showing the
            // acceleration notice.
            _goodsModule.CastleAddSpeed(_castleEntity, _adSpeedUp);
            _playerModule.AddPlayAdCount(1);
            AdvertisingUtils.PlayRewardAdFinish(AdvertisingType.CastleAd,_playerModule.UID);
            await ClosePanel();
            Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISE_ACCELERAT");

        }

        /// <summary>
        /// Close path with the animation. The timer-expiry path and the currency path call Recycle
        /// directly instead.
        /// </summary>
        private async UniTask ClosePanel()
        {
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }

        protected override bool OnClose()
        {
            // The base close runs first and its result is ignored. The timer is then cancelled so
            // UpdateTimer no longer runs.
            base.OnClose();
            _timer?.Cancel();
            _timer = null;
            return true;
        }
    }
}
