using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Hotfix.Game.UI.RechargeShop;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
using Game;
using XlsxConvert.Auto.ViceIsland;

namespace Hotfix.Game.UI.Exhibition
{
    /// <summary>
    /// 展览大厅道具弹窗
    /// </summary>
    [Asset(Path.ExhibitionUITable + "ExhibitionProductDialog.prefab")]
    [UIView(UILayer.Dialog)]
    public class ExhibitionProductDialog : UIPanel
    {
        /// <summary>
        /// Modules are resolved once when the dialog instance is created.
        /// </summary>
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        
        //产品专属
        [Component(Path.SafeArea + "ImageBG/ImageTitle/TextTitle")]
        public UIText TextTitle;
        //产品信息
        [Component(Path.SafeArea + "ImageBG/ImageInfoContent/ImageExp/TextLevel")]
        public UIText TextLevel;
        //奖励
        [SubView(Path.SafeArea + "ImageBG/ImageInfoContent/HorizontalScrollView/Viewport/Content")]
        public UILayoutGroup<ExhibitionRewardItem> Content;
        [Component(Path.SafeArea + "ImageBG/PanelButtons/ButtonReward/TextValue")]
        public UIText TextValue;
        [Component(Path.SafeArea + "ImageBG/PanelButtons/ButtonReward/ImageTimeBg/TextTime")]
        public UIText TextTime;
        //按钮显示
        [Component(Path.SafeArea + "ImageBG/PanelButtons")]
        public RectTransform PanelButtons;
        [GameObject(Path.SafeArea + "ImageBG/PanelButtons/ButtonAdvance")]
        public GameObject ButtonAdvance;
        [Component(Path.SafeArea + "ImageBG/PanelButtons/ButtonAdvance/Text")]
        public UIText TextAdvance;
        //奖励掉落
        [Component(Path.SafeArea + "ImageBG/ImageInfoContent/ImageExp/ImageReduce")]
        public Transform ImageReduce;
        [Component(Path.SafeArea + "ImageBG/ImageInfoContent/ImageExp/ImageReduce/TextReduceTime")]
        public UIText TextReduceTime;

        //产品信息
        private GoodsEntity _entity;

        //物品
        private List<ExhibitionHallAddGoodsContext> _rewards;

        private Timer _timer;

        private bool _isClickAd = false;
        private bool _isClose = false;
        private int _adSpeedUp;
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _entity = context as GoodsEntity;
            // Must be registered before Refresh so the reward tiles built in UpdateView get their
            // data.
            Content.SetItemEnabledAction(OnItemEnabled);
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
            // A null entity leaves the dialog showing whatever the prefab holds and starts no
            // timer.
            if (_entity == null)
            {
                return;
            }
            //按钮处理
            //广告按钮
            bool isCanShow = AdvertisingUtils.CanShowAdvertising(AdvertisingType.ExhibitionAd, _playerModule.UID) && GetCountDownTime() >= FunctionUtils.GetIntValue(FunctionId.ExhibitionAdvEndless);
            ButtonAdvance.SetActive(isCanShow);
            // Rebuilds the button row at once so the layout closes the gap left by the toggled ad
            // button in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(PanelButtons);

            int piD = _entity.GetIntProperty((int)GoodsPropertyType.PiD);
            var goodsName = GoodsUtils.GetGoodsName(piD);
            //title
            TextTitle.text = goodsName;
            //物品显示
            var level = _entity.GetIntProperty((int)GoodsPropertyType.ExhibitionLevel);
            var levelRecord = ExhibitionHallUtils.GetExhibitionLevelRecord(piD, level);
            _rewards = ExhibitionHallUtils.ParseCastleLevelRewardItems(piD, level);
            TextLevel.SetLocalizeId("ID_EXHIBITION_LEVEL", level, levelRecord.StageMax);
            // Items are cleared before the count is set so tiles from an earlier refresh do not
            // keep stale rewards.
            Content.ClearItems();
            Content.ItemCount = _rewards.Count;
            Content.ForceRebuildItems();
            // Time saved compared with level 1. For example, if level 1 has an interval of 3600
            // and this level 3000, the badge reads "-10 min" (in whatever time unit TimeUtils
            // uses).
            var rewardTime = ExhibitionHallUtils.GetExhibitionLevelRecord(piD, 1).IntervalTime - levelRecord.IntervalTime;
            ImageReduce.gameObject.SetActive(rewardTime > 0);
            // The text is set even when the badge is hidden, and a zero or negative value then
            // goes unseen.
            TextReduceTime.text = "-"+FormatString(rewardTime);
            //倒计时显示
            StartTimer();
        }
        
        /// <summary>
        /// Shows only the largest whole unit, so 90000 with a Day of 86400 reads as one day and the
        /// remainder is dropped.
        /// </summary>
        private string FormatString(long leftTime)
        {
            string overTime = "";
            if (leftTime >= TimeUtils.Day)
            {
                overTime = LocalizationUtils.GetLocalizedText("ID_EXHIBITION_DAY",(int)(leftTime / TimeUtils.Day));
            }
            else if(leftTime >= TimeUtils.Hour)
            {
                overTime = LocalizationUtils.GetLocalizedText("ID_EXHIBITION_HOUR",(int)(leftTime / TimeUtils.Hour));
            }
            else if(leftTime >= TimeUtils.Minute)
            {
                overTime = LocalizationUtils.GetLocalizedText("ID_EXHIBITION_Min",(int)(leftTime / TimeUtils.Minute));
            }
            else
            {
                overTime = LocalizationUtils.GetLocalizedText("ID_EXHIBITION_SECOND",leftTime);
            }
            return overTime;
        }

        private long GetCountDownTime()
        {
            long timeStamp = _entity.GetLongProperty((int)GoodsPropertyType.ExhibitionCreateTime);
            int needTime = _entity.GetIntProperty((int)GoodsPropertyType.ExhibitFinishTime);
            long curTime = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            // Can go negative once the finish time has passed, and callers treat a value of zero
            // or less as finished.
            return timeStamp + needTime - curTime;
        }
        
        /// <summary>
        /// Tiles are opened with the entity before SetData, and the reward is looked up by layout
        /// index, so _rewards must match ItemCount.
        /// </summary>
        private async UniTaskVoid OnItemEnabled(ExhibitionRewardItem item, int index)
        {
            await item.Open(_entity);
            var context = _rewards[index];
            item.SetData(context);
            await item.Refresh();
        }

        private void StartTimer()
        {
            long timeStamp = _entity.GetLongProperty((int)GoodsPropertyType.ExhibitionCreateTime);
            int needTime = _entity.GetIntProperty((int)GoodsPropertyType.ExhibitFinishTime);
            long curTime = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            // An exhibit that has already finished closes the dialog instead of starting a
            // countdown.
            if (curTime >= timeStamp + needTime)
            {
                this.Recycle();
            }
            else
            {
                // Runs once at once so the labels are filled before the first tick. Any earlier
                // timer is cancelled before a new one is registered, so refreshes do not stack
                // timers.
                UpdateTime();
                _timer?.Cancel();
                _timer = Timer.Register(1, UpdateTime);
            }
        }

        private void UpdateTime()
        {
            long timeStamp = _entity.GetLongProperty((int)GoodsPropertyType.ExhibitionCreateTime);
            int needTime = _entity.GetIntProperty((int)GoodsPropertyType.ExhibitFinishTime);
            //now
            var now = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            if (now >= timeStamp + needTime)
            {
                _timer?.Cancel();
                this.Recycle();
                return;
            }
            var diffTime = timeStamp + needTime - now;
            // The diamond price is recomputed each tick, so it falls as the time runs down.
            var diamondValue = GoodsUtils.ExchangeTimeToDiamond(diffTime);
            
            TextValue.text = diamondValue.ToString(); 
            TextTime.text = TimeFormatUtils.TimeStampFormat(diffTime);
            _adSpeedUp = AdvertisingUtils.CalculateSpeedUp(diffTime);
            // If the ad speed-up covers the whole remaining time, the label offers to finish at
            // once instead of a minute reduction.
            TextAdvance.text = diffTime > _adSpeedUp ? LocalizationUtils.GetLocalizedText("ID_BUTTON_SUODUANSHIJIAN", _adSpeedUp / TimeUtils.Minute) : LocalizationUtils.GetLocalizedText("ID_BUTTON_LIJIWANCHENG") ;
        }

        protected override bool OnClose()
        {
            // Clears the list UpdateView filled, so OnClose before any refresh throws on a null
            // _rewards.
            _rewards.Clear();
            _timer?.Cancel();
            _timer = null;
            return base.OnClose();
        }
        
        [ComponentEvent(Path.SafeArea + "ImageBG/PanelButtons/ButtonReward")]
        public async UniTaskVoid OnButtonSpeed()
        {
            // Stops a second purchase after a successful one, because _isClose is set only once
            // the diamonds are spent.
            if (_isClose) return;
            //倒计时的钻石费用
            long timeStamp = _entity.GetLongProperty((int)GoodsPropertyType.ExhibitionCreateTime);
            int needTime = _entity.GetIntProperty((int)GoodsPropertyType.ExhibitFinishTime);
            long curTime = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var diamondValue = GoodsUtils.ExchangeTimeToDiamond(timeStamp + needTime - curTime);
            
            // The subtraction both checks and spends the diamonds, so a failure here means nothing
            // was deducted.
            if (!_playerModule.SubtractionPlayerResources(ResourceType.Diamond, diamondValue))
            {
                var cfgReader = vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetConfigReader();
                // A config value of 1 sends the player to the shop, and any other value only shows
                // a notice.
                if (FunctionUtils.GetIntValue(FunctionId.ExhibitionByDaimond) == 1)
                {
                    await View.CreateTopView<RechargeShopPanel>(GetDestroyCancellationToken());
                    return;
                }
                else
                {
                    Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_200096");
                    return;
                }
            }

            // Set only after payment succeeds, so a failed purchase leaves the dialog usable.
            _isClose = true;
            _timer?.Cancel();
            // Speed-up completes the exhibit through the goods module before the dialog is
            // recycled.
            _goodsModule.ExhibitionCreateGoods(_entity, isSpeed:true);
            this.Recycle();
        }

        [ComponentEvent(Path.SafeArea + "ImageBG/PanelButtons/ButtonAdvance")]
        public async UniTaskVoid OnBtnAdvanceClick()
        {
            // _isClickAd is never reset, so after any outcome, failure included, the ad button
            // stays inactive until the dialog is reopened.
            if (_isClickAd)
            {
                return;
            }
            _isClickAd = true;
            _playerModule.AdType = AdvertisingType.ExhibitionAd;
            var code = await Singleton<HotfixApp>.Instance().GetAdManager().ShowRewardedAd(GetDestroyCancellationToken());
            // Zero means the reward was earned. Code 2 shows the no-ad notice, and every other
            // code shows a generic failure.
            if (code != 0)
            {
                if (code == 2)
                {
                    Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_NOAD");
                }
                else
                {
                    Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_FAILURE");
                }

                return;
            }
            //广告加速
            _goodsModule.ExhibitionAddSpeed(_entity, _adSpeedUp);
            _playerModule.AddPlayAdCount(1);
            AdvertisingUtils.PlayRewardAdFinish(AdvertisingType.ExhibitionAd, _playerModule.UID);
            // The notice is raised after the close animation, so it is not hidden by this dialog.
            await ClosePanel();
            Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISE_ACCELERAT");
        }

        private async UniTask ClosePanel()
        {
            //流程
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken(), 0);
            Recycle();
        }
        
        [ComponentEvent(Path.SafeArea + "ImageBG/ButtonClose")]
        [ComponentEvent(Path.Instance,eventType:ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnButtonCloseClick()
        {
            if (_isClose) return;
            _isClose = true;
            //流程
            await ClosePanel();
        }

        [ComponentEvent(Path.SafeArea + "ImageBG/ImageInfoContent/ImageExp/ButtonTips")]
        public async UniTaskVoid OnButtonHelpClick()
        {
            // Opens the help dialog on top of this one without closing it, passing the same
            // entity.
            await View.CreateTopView<ExhibitionHelpLevelUpDialog>(GetDestroyCancellationToken(),_entity);
        }
    }
}
