/*
 * Purchase panel for one activity's growth fund. A function config value picks the real-money or
 * the diamond buy button, and both hide once the fund is bought. The money button is priced from
 * store product data or from the configured price. The spirit of all awards is totalled into the
 * description, and a horizontal list gets one award item per entry. Both buy handlers re-read the
 * gift record and rerun InitUI after a purchase (the money path only on success), so buttons and
 * items show the new ownership. Closing plays the shared close animation, invokes an optional
 * listener, then recycles.
 */
using System;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Core.Configs;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using Hotfix.Game.UI.Common;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Hotfix.Common;
using Hotfix.Game.Modules.Pay;
using Hotfix.Game.Modules.Pay.Shipping;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Shop;
using UnityEngine.UI;
using Game.Common;
using Game.Constant;
using Hotfix.Common.Constant;
using Logger = vFrame.Core.Loggers.Logger;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Notification;
using vFrame.Core.Singletons;
using vFrame.UI;
using XlsxConvert.Auto.PayConf;
using Action = System.Action;

namespace Hotfix.Game.UI.Activity
{
    [Asset("Assets/Bundles/UI/UIView/Activity/Prefabs/ActivityGrowFundPanel.prefab")]
    [UIView("Window")]
    public class ActivityGrowFundPanel : UIPanel
    {
        [Component("SafeArea/ImageBG/ImageIcon/DescText/Desc")]
        public UIText Desc;
        [SubView("SafeArea/ImageBG/HorizontalScrollView/Viewport/Content")]
        public UILayoutGroup<ActivityGrowFundAward> AwardContent;
        [Component("/")]
        public Animation Ani;
        [Component("SafeArea/ImageBG/ImageIcon/ButtonBuy/TextPrice")]
        public UIText TextPrice;
        [Component("SafeArea/ImageBG/ImageIcon/ButtonBuy_Coin/TextPrice")]
        public UIText TextPriceCoin;
        [Component("SafeArea/ImageBG/ImageIcon/ButtonBuy")]
        public RectTransform ButtonBuyMoney;
        [Component("SafeArea/ImageBG/ImageIcon/ButtonBuy_Coin")]
        public RectTransform ButtonBuyCoin;
        [Component("SafeArea/ImageBG/ImageIcon/ButtonHasBuy")]
        public RectTransform ButtonHasBuy;
        private readonly PayModule _payModule = View.GetModule<PayModule>();
        private readonly PlayerModule _playerModule = View.GetModule<PlayerModule>();
        private readonly ActivityModule _activityModule = View.GetModule<ActivityModule>();
        private readonly IConfigReader _reader = Singleton<GameApp>.Instance().GetConfigReader();
        /// <summary>
        /// Set while closing, so overlapping close clicks run CloseSelf only once.
        /// </summary>
        private bool _isClick;
        private ActivityObj _actObj;
        private static readonly ShopModule ShopModule = View.GetModule<ShopModule>();
        private static readonly ActivityModule ActModule = View.GetModule<ActivityModule>();
        /// <summary>
        /// 1 selects the real-money button; any other value selects the diamond button.
        /// </summary>
        private int _isMoneyBuy;
        private int _costDiamond;
        private int _giftId;
        private Action _closeAction;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            // The context is expected to be the ActivityObj; InitUI dereferences it at once.
            _actObj = context as ActivityObj;
            InitUI();
            return await base.OnOpen(context);
        }
        
        private bool InitUI()
        {
            _isMoneyBuy = FunctionUtils.GetIntValue(2018);
            if (_isMoneyBuy == 1)
            {
                ButtonBuyMoney.gameObject.SetActive(true);
                ButtonBuyCoin.gameObject.SetActive(false);
            }
            else
            {
                ButtonBuyMoney.gameObject.SetActive(false);
                ButtonBuyCoin.gameObject.SetActive(true);
            }
            
            // Ownership overrides the payment mode: both buy buttons hide and the has-bought
            // marker shows.
            if (_activityModule.CheckGrowFundHasBuy(_actObj.ActivityId))
            {
                ButtonHasBuy.gameObject.SetActive(true);
                ButtonBuyCoin.gameObject.SetActive(false);
                ButtonBuyMoney.gameObject.SetActive(false);
            }
            
            // The gift record is found by activity id. Without it, or when its GiftType is not 1,
            // the price, description and award list are left unset and false is returned.
            var record = _reader.GetRecord<PayConf_CommGift_Record>("ActId", _actObj.ActivityId);
            if (record == null)
            {
                Logger.Error(LogTagDef.Config, "Reader PayConf_CommGift Config Failed, actId:{0}", _actObj.ActivityId);
                return false;
            }
                
            if (record.GiftType != 1)
            {
                Logger.Error(LogTagDef.Config, "ShippingBuyLand GiftType Error, GiftType:{0}", 1);
                return false;
            }

            var product = _payModule.GetProductInfo(record.PayId);
            if (_isMoneyBuy == 1)
            {
                // Prefers the store's localized price string. If the product or its metadata is
                // missing, it falls back to the configured price divided by 100; for example, 499
                // becomes "$4.99".
                TextPrice.text = product?.metadata == null ? $"${record.Price / 100d:N2}" : product.metadata.localizedPriceString;
            }
            else
            {
                TextPriceCoin.text = string.Format("{0}", record.Diamond);
            }
            
            _costDiamond = record.Diamond;
            _giftId = record.GiftId;

            var spirit = 0;
            // Sums Spirit over every award, for example 100, 200 and 300 give 600, which fills the
            // description's placeholder.
            foreach (var v in _actObj.AwardList)
            {
                spirit += v.Spirit;
            }
            Desc.text = LocalizationUtils.GetLocalizedText(record.Desc, spirit);
            
            // The callback is set before ItemCount and the rebuild, so every item created is
            // opened with its index.
            AwardContent.SetItemEnabledAction(ItemEnabled);
            AwardContent.ItemCount = _actObj.AwardList.Count;
            Logger.Info("ItemCount: {0}", _actObj.AwardList.Count);
            AwardContent.ForceRebuildItems();
            return true;
        }
        
        private async UniTaskVoid ItemEnabled(ActivityGrowFundAward item, int index)
        {
            // Each item is opened with a tuple of the activity id and its list index.
            await item.Open(new Tuple<int,int>(_actObj.ActivityId, index));
        }
        
        public void PlayAnimation(bool isShow)
        {
            // Public, so callers can show or hide the panel by clip name: true plays
            // TongYongTanChu, false plays TongYongXiaoShi.
            Ani.Play(isShow ? "TongYongTanChu" : "TongYongXiaoShi");
        }
        
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, 
            soundId: SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ImageBG/ButtonCloseBG/ButtonClose", 
            ViewDef.ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        [ComponentEvent("/", 
            ViewDef.ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            // Ignores clicks while a close is running; the flag clears once CloseSelf has
            // finished.
            if (_isClick)
            {
                return;
            }

            _isClick = true;
            await CloseSelf();
            _isClick = false;
        }
        
        [ComponentEvent("SafeArea/ImageBG/ImageIcon/ButtonBuy", 
            ViewDef.ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonBuyClick()
        {
            var record = _reader.GetRecord<PayConf_CommGift_Record>("ActId", _actObj.ActivityId);
            if (record == null)
            {
                Logger.Error(LogTagDef.Config, "Reader PayConf_CommGift Config Failed, actId:{0}", _actObj.ActivityId);
                return;
            }
                
            if (record.GiftType != 1)
            {
                Logger.Error(LogTagDef.Config, "ShippingBuyLand GiftType Error, GiftType:{0}", 1);
                return;
            }
            
            // Real-money path: buys the gift id through the pay module with the default-UI
            // shipping data, and rebuilds the UI only if the purchase reports success.
            var success = await View.GetModule<PayModule>().Purchase(EmShopType.Emonthbonus, record.GiftId, ShippingExtraData.ToDefaultUI);
            if (success)
                InitUI();
        }
        
        [ComponentEvent("SafeArea/ImageBG/ImageIcon/ButtonBuy_Coin", 
            ViewDef.ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public void OnButtonBuyCoinClick()
        {
            var record = _reader.GetRecord<PayConf_CommGift_Record>("ActId", _actObj.ActivityId);
            if (record == null)
            {
                Logger.Error(LogTagDef.Config, "OnButtonBuyCoinClick Reader PayConf_CommGift Config Failed, actId:{0}", _actObj.ActivityId);
                return;
            }
                
            if (record.GiftType != 1)
            {
                Logger.Error(LogTagDef.Config, "OnButtonBuyCoinClick GiftType Error, GiftType:{0}", 1);
                return;
            }

            // Diamond path: passes the configured diamond cost to the activity module, then
            // rebuilds at once without waiting, so the shown ownership is whatever
            // CheckGrowFundHasBuy reports at that moment.
            _activityModule.PurchaseGrowFund(_actObj.ActivityId, record.Diamond);
            InitUI();
        }
        
        public void SetCloseListener(Action closeAction)
        {
            _closeAction = closeAction;
        }

        private async UniTask CloseSelf()
        {
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            // The listener runs after the animation and before Recycle.
            _closeAction?.Invoke();
            Recycle();
        }
        
        protected virtual void OnOpen()
        {
        }
    }
}
