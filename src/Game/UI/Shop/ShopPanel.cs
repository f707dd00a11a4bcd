/*
 * Runs the shop window. On open it builds one tab per shop type that the current scene offers,
 * lists the selected tab's items through a recycled layout, counts down to the next automatic
 * refresh and shows an ad button whose reward calls RefreshAddSpeed. Tab index i always stands for
 * ShopType i + 1: ChangePage stores the chosen index, and RefreshItem turns it into the page type
 * that ItemEnabled reads when each item is bound. Purchases, tips, refreshes and recharge requests
 * arrive as dispatched events. The detail, confirm and refresh dialogs are created lazily as sub
 * views, reused, and recycled in OnClose. A shop activity that is open in scene 1 and inside its
 * time window marks items as active and grants power on purchases.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Shop;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common;
using Hotfix.Game.UI.Common.Badge;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Hotfix.Game.UI.RechargeShop;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;
using Image = UnityEngine.UI.Image;

namespace Hotfix.Game.UI.Shop
{
    [Asset("Assets/Bundles/UI/UIView/Shop/Prefabs/ShopPanel.prefab")]
    [UIView(UILayer = "Window")]
    public partial class ShopPanel : UIPanel
    {
        /// <summary>
        /// Sprite swapped onto the ad button in OnOpen once the player owns the no-ads purchase.
        /// </summary>
        private const string CostItemImageNoAds = "Assets/Bundles/UI/UICommon/Textures/NOAds.png";
        private readonly ShopModule _shopModule = GetModule<ShopModule>();
        private readonly ActivityModule _activityModule = GetModule<ActivityModule>();
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        private readonly IConfigReader _reader = vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetConfigReader();
        /// <summary>
        /// Static, so it is read once per type load; it is passed to RefreshAddSpeed after a
        /// completed rewarded ad.
        /// </summary>
        private static readonly int AdSpeedUp = FunctionUtils.GetIntValue(53);

        /// <summary>
        /// Static scene module whose CurrentSceneId indexes MainShopDic wherever the shop data is
        /// read.
        /// </summary>
        private static readonly SceneModule CurSceneModule = GetModule<SceneModule>();

        [Component("SafeArea/ImageBG/TabsAbility/TabUIButtonGroup")]
        public UIButtonGroup ButtonGroup; //按钮组
        [GameObject("SafeArea/ImageBG/TabsAbility/TabUIButtonGroup/Button${range}", 1, 5)]
        public List<GameObject> ButtonObjs; //页签按钮

        [Component("SafeArea/BubblePos")]
        public RectTransform BubblePos; //采集气泡目的tf

        [SubView("SafeArea/ImageBG/PageContainer/ShopPage/Scroll View/Viewport/ObjectGroup", 0, 0)]
        public UILayoutGroup<ShopItem> ItemLayout;

        [Component("SafeArea/ImageBG/PageContainer/ShopPage/Tip/TipContent/TimeContent/Text")]
        public UIText Time; //刷新倒计时ui

        [Component("SafeArea/ImageBG/PageContainer/ShopPage/Tip/TipContent/RefreshButton/Content/CostNum")]
        public UIText RefreshCost; //按钮花费

        [GameObject("SafeArea/ImageBG/PageContainer/ShopPage/Tip/TipContent/ButtonAdvance")]
        public GameObject ButtonAdvance;

        [Component("SafeArea/ImageBG/PageContainer/ShopPage/Tip/TipContent/ButtonAdvance/Image")]
        public UIImage ButtonAdvanceImage;

        [Component("SafeArea/ImageBG/PageContainer/ShopPage/")]
        public Animation PageAni;

        [Component("/")]
        public Animation Ani;

        [GameObject("SafeArea/ImageBG/PageContainer/ShopPage/CoinTip")]
        public GameObject CoinTip;

        [GameObject("SafeArea/ImageBG/PageContainer/ShopPage/Tip")]
        public GameObject Tip;

        [GameObject("SafeArea/ImageBG/PageContainer/ShopPage/ScrollMask")]
        public GameObject ScrollMask;

        [Component("SafeArea/ImageBG/PageContainer/ShopPage/Scroll View")]
        public UIScrollRect ScrollRect;


        [SubView("SafeArea/PanelTop/ResourcesDiamond",0,0,false,ResourceType.Diamond)]
        public CoinAddCommon DiamondResources;

        [SubView("SafeArea/PanelTop/ResourcesGold", 0, 0, false, ResourceType.Gold)]
        public CoinAddCommon CoinResources;

        [SubView("SafeArea/PanelTop/ResourcesTicketLow", 0, 0, false, ResourceType.TicketLow)]
        public CoinAddCommon TicketLowResources;

        [SubView("SafeArea/PanelTop/ResourcesTicketMiddle", 0, 0, false, ResourceType.TicketMiddle)]
        public CoinAddCommon TicketMiddleResources;

        [SubView("SafeArea/PanelTop/ResourcesTicketHigh", 0, 0, false, ResourceType.TicketHigh)]
        public CoinAddCommon TicketHighResources;

        [GameObject("SafeArea/PanelTop/ResourcesGold/Progress/Icon")] //金币数值位置
        public GameObject CoinPos;

        [GameObject("SafeArea/PanelTop/ResourcesDiamond/Progress/Icon")] //钻石数值位置
        public GameObject DiamondPos;

        [SubView("SafeArea/ImageBG/TabsAbility/TabUIButtonGroup/Button${range}/Badge", 1, 5)]
        public List<BadgeViewV1> Badges;

        [Component("SafeArea/ImageBG/TabsAbility/TabUIButtonGroup/Button4")]
        public Transform ButtonSpecial;

        /// <summary>
        /// Current page as a ShopType value, equal to tab index + 1. It is static, so every
        /// ShopPanel instance shares it. RefreshItem writes it and ItemEnabled reads it, so items
        /// must be bound only after RefreshItem has run.
        /// </summary>
        private static int _curPageIndex;

        /// <summary>
        /// Shop types the current scene offers, in the key order of MainShopDic. Init fills it, and
        /// the tab, badge and default-index logic read it.
        /// </summary>
        private readonly List<ShopType> _pages = new List<ShopType>();
        private Timer _timer;
        private ActivityObj _activityObj;
        /// <summary>
        /// Selected tab index. OnClose sets it to -1, and the refresh handlers reuse it to redraw
        /// the same tab.
        /// </summary>
        private int _currentTabIndex;
        /// <summary>
        /// Set by the first close request, so later taps on the close button, the backdrop or a
        /// bubble do nothing while the close animation runs.
        /// </summary>
        private bool _isClose;
        /// <summary>
        /// Set when an ad is requested, so repeated taps cannot start a second rewarded ad.
        /// </summary>
        private bool _isClickAd;

        private TipPanel _tipPanel;
        private TreasureBoxSpecialTipPanel _specialTipPanel;
        private ConfirmWindow _confirmWindow;
        private ShopRefreshWindow _shopRefreshWindow;
        private RechargeShopPanel _rechargeShopPanel;

        /// <summary>
        /// The base open runs first, then Init wires up the tabs and timer. The no-ads check only
        /// changes the ad button's sprite; whether the button is visible is decided separately in
        /// UpdateAdvance.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            Init();
            RegisterGuideElement();
            
            bool hasBuy = _playerModule.HasBuyNoAds(out _);
            if (hasBuy)
            {
                ButtonAdvanceImage.sprite = await LoadAssetAsync<Sprite>(CostItemImageNoAds);
            }
            return true;
        }

        /// <summary>
        /// Cancels the countdown and recycles each sub dialog created so far. The fields are nulled
        /// so the next open creates fresh dialogs through the Show methods.
        /// </summary>
        protected override bool OnClose()
        {
            RemoveTimer();
            _tipPanel?.Recycle();
            _tipPanel = null;
            _specialTipPanel?.Recycle();
            _specialTipPanel = null;
            _confirmWindow?.Recycle();
            _confirmWindow = null;
            _shopRefreshWindow?.Recycle();
            _shopRefreshWindow = null;
            
            // -1 marks that no tab is selected until the next ChangePage.
            _currentTabIndex = -1;
            ButtonGroup.ClearButtonList();
            UnRegisterGuideElement();
            return base.OnClose();
        }

        private void Init()
        {
            // CheckUnlock runs before the page list is read. The selection listener and the
            // item-enabled callback are attached before any tab is selected. _pages is filled
            // before InitPage and SetBadgeContexts, which both read it.
            _shopModule.CheckUnlock();
            ButtonGroup.onSelectedChanged.AddListener(ChangePage);
            ItemLayout.SetItemEnabledAction(ItemEnabled);
            RefreshCost.text = _shopModule.RefreshCost.ToString();
            UpdateAdvance();
            _pages.Clear();
            foreach (var pageKey in _shopModule.MainShopDic[CurSceneModule.CurrentSceneId].Keys)
            {
                _pages.Add(pageKey);

            }
            TimeStart();
            InitPage();
            SetBadgeContexts();
            InitActivityObj();
        }

        private void UpdateAdvance()
        {
            // The button shows only when the ad is allowed for this player and at least the amount
            // configured under key 54 remains on the refresh countdown. For example, 300 remaining
            // against a configured 600 hides it.
            bool inTime = AdvertisingUtils.CanShowAdvertising(AdvertisingType.ShopAd, _playerModule.UID);
            bool inTotalTime = GetCountDownTime() >= FunctionUtils.GetIntValue(54);
            bool active = inTime && inTotalTime;
            ButtonAdvance.SetActive(active);
        }

        private long GetCountDownTime()
        {
            // The result can be negative once the end time has passed; unlike SetTime, this does
            // not clamp to zero.
            long serverStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            return _shopModule.EndRefreshTime - serverStamp;
        }
        
        private void InitActivityObj()
        {
            // Only the first Shop-type activity that the dictionary enumeration yields is
            // examined. The loop stops there even if ResetActivityObj rejects it.
            foreach (var actObj in _activityModule.ActDic.Values)
            {
                if (actObj.ActType == ActivityType.Shop)
                {
                    ResetActivityObj(actObj);
                    break;
                }
            }
        }

        private void ResetActivityObj(ActivityObj actObj)
        {
            // A non-shop activity leaves the current _activityObj untouched, while a rejected shop
            // activity clears it.
            if (actObj.ActType != ActivityType.Shop)
            {
                return;
            }

            if (actObj.State != ActivityStateType.Open)
            {
                _activityObj = null;
                return;
            }

            // Scene 1 must be both among the activity's scenes and the current scene.
            if (!actObj.SceneIds.Contains(1) || _sceneModule.CurrentSceneId != 1)
            {
                _activityObj = null;
                return;
            }

            long serverTime = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();

            // Local checks only the close time. Sever and SeverNoLimit need OpenTime <= now <
            // CloseTime: with open 100 and close 200, now 150 keeps the activity and now 200
            // clears it. Any other class is kept without a time check.
            switch (actObj.ActClass)
            {
                case ActivityClass.Local:
                {
                    if (serverTime < actObj.CloseTime)
                    {
                        _activityObj = actObj;
                        return;
                    }
                    break;
                }
                case ActivityClass.Sever:
                {
                    if (serverTime >= actObj.OpenTime && serverTime < actObj.CloseTime)
                    {
                        _activityObj = actObj;
                        return;
                    }
                    break;
                }
                case ActivityClass.SeverNoLimit:
                {
                    if (serverTime >= actObj.OpenTime && serverTime < actObj.CloseTime)
                    {
                        _activityObj = actObj;
                        return;
                    }
                    break;
                }
                default:
                {
                    _activityObj = actObj;
                    return;
                }
            }

            // Reached only when one of the time checks failed.
            _activityObj = null;
        }

        /// <summary>
        /// 初始化页签状态
        /// </summary>
        private void InitPage()
        {
            // Tab i stands for ShopType i + 1. For example, pages of types 1 and 3 show tabs 0 and
            // 2 and hide the rest. A scene with a single page hides every tab.
            for (var i = 0; i < ButtonObjs.Count; i++)
            {
                var type = (ShopType)(i + 1);
                ButtonObjs[i].SetActive(_pages.Count > 1 && _pages.Contains(type));
            }
        }

        private void SetBadgeContexts()
        {
            int sceneId = GetModule<SceneModule>().CurrentSceneId;
            // Badge i follows the same i + 1 mapping, and badges for absent pages get no new
            // context. The id combines the tab prefix, scene id and type, so each scene keeps
            // separate badges.
            for (int i = 0; i < Badges.Count; i++)
            {
                BadgeViewV1 badge = Badges[i];
                var type = (ShopType)(i + 1);
                if (_pages.Contains(type))
                {
                    string badgeId = BadgeUtils.CombineBadgeId<int, ShopType>("ShopWindowTab", sceneId, type);
                    badge.SetContext((BadgeViewContext)badgeId);
                }
            }
        }


        private void RefreshPage(int index)
        {
            // Callers pass a tab index, not a ShopType. The tip area is switched first, then the
            // items are rebuilt.
            TipChange(index);
            RefreshItem(index);
        }

        private async UniTask RefreshAnimationPlay()
        {
            // ScrollMask is shown while the refresh animation plays, so taps land on its empty
            // click handler rather than on the items. The destroy token ends the wait if the panel
            // is destroyed mid-animation.
            ScrollMask.SetActive(true);
            await PageAni.PlayUntilFinished("ShangDianShuaXin",GetDestroyCancellationToken());
            ScrollMask.SetActive(false);
        }

        /// <summary>
        /// 页签描述弹窗
        /// </summary>
        /// <param name="index"></param>
        private void TipChange(int index)
        {
            // Tab 0 shows CoinTip instead of the refresh tip. SetTime writes the countdown only
            // while Tip is active in the hierarchy, so the label is not updated on that tab.
            if (index == 0)
            {
                Tip.SetActive(false);
                CoinTip.SetActive(true);
            }
            else
            {
                Tip.SetActive(true);
                CoinTip.SetActive(false);
            }
        }

        private async UniTaskVoid ItemEnabled(ShopItem item, int index)
        {
            // The layout calls this for each item it binds. index is the item's position in the
            // page's list, and the page comes from the static _curPageIndex. Guide registration,
            // effect reset and the activity flag wait until Open has finished.
            int sceneId = CurSceneModule.CurrentSceneId;
            await item.Open(_shopModule.MainShopDic[sceneId][(ShopType) _curPageIndex][index]);
            item.RegisterGuideItems();
            item.ResetEffect(index);
            item.SetActivityState(_activityObj != null && _activityObj.State == ActivityStateType.Open);
        }

        private void SetSelectPageIndex(int index)
        {
            // The index is stored first so that the refresh handlers can redraw this tab later.
            _currentTabIndex = index;
            ButtonGroup.SelectedIndex = index;
        }

        public void ChangePage(int index)
        {
            // The page is rebuilt before the selection is stored, and the scroll is reset to its
            // left edge so a new page starts at its first item.
            RefreshPage(index);
            ScrollRect.horizontalNormalizedPosition = 0;
            SetSelectPageIndex(index);
        }

        private void PlayCoinEffect(int num)
        {
            // Coins fly from the confirm window's purchase button to the gold counter, so the
            // confirm window must already exist.
            var context = new CustomUIPlayEffectEventContext(_confirmWindow.PurchaseButton.transform.position,
                CoinPos.transform.position);
            context.ResourcesContexts.Add(new ResourcesContext(ResourceType.Gold, num));
            vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.CustomUIPlayEffect, context);
        }

        /// <summary>
        /// Item按钮点击购买反馈事件
        /// </summary>
        /// <param name="itemContext"></param>
        private void PurchaseSuccess(ShopItemContext itemContext)
        {
            // The current tab is redrawn and the confirm dialog hidden before any effect plays.
            var shopItemObj = itemContext.ShopItemObj;
            var dispatcher = vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher();
            RefreshShopItem();
            _confirmWindow?.HideSelf().Forget();

            //自动播购买奖励动效
            if (shopItemObj.CommodityType != default(ShopItemType))
            {
                
                // Items with a commodity type send a material bubble toward BubblePos; exchange
                // items also fly Gap coins. Items with the default type only fly GetNumOnce coins.
                if (shopItemObj.IsExchange)
                {
                    PlayCoinEffect(shopItemObj.Gap); 
                }
                dispatcher.DispatchEvent(EventIdDef.UIMaterialAdd,
                    new UIMaterialAddEventContext(itemContext.IconPosition, BubblePos.transform.position,
                        shopItemObj.Path, BubbleFromPart.Common));
            }
            else
            {
                PlayCoinEffect(shopItemObj.GetNumOnce);  
            }

            // Power is granted only while a held shop activity is in the Open state.
            if (_activityObj == null || _activityObj.State != ActivityStateType.Open)
            {
                return;
            }

            //获取能量
            int power = shopItemObj.Energy;
            var context = new UIPlayEffectEventContext(itemContext.IconPosition);
            context.ResourcesContexts.Add(new ResourcesContext(ResourceType.Power, power));
            // Power is added to the scene resources directly, alongside the effect dispatched from
            // the item icon.
            _sceneModule.AddSceneResources(ResourceType.Power, power, 800);
            dispatcher.DispatchEvent(EventIdDef.UIPlayEffect, context);
        }

        /// <summary>
        /// 注册引导元素
        /// </summary>
        private void RegisterGuideElement()
        {
            // Exposes tab button 4 to the guide system under the key that UnRegisterGuideElement
            // removes in OnClose.
            GetModule<GuideModule>().RegisterElement("TabButtonSpecial", ButtonSpecial.transform);
        }

        private void UnRegisterGuideElement()
        {
            GetModule<GuideModule>().UnRegisterElement("TabButtonSpecial");
        }

         /// <summary>
        /// 获得开启时的默认index，最小值
        /// </summary>
        /// <returns></returns>
        public int FindDefaultIndex(ShopType filterType = ShopType.Coin)
        {
            // A single page returns its own tab index, even if its type equals filterType.
            // Otherwise the smallest tab index not of filterType wins: pages of types 1, 3 and 4,
            // with filterType of type 1, give 2. If every page is filtered out, the result stays
            // int.MaxValue.
            if (_pages.Count == 1)
            {
                return (int)_pages[0] - 1;
            }
            int result = int.MaxValue;
            foreach (var page in _pages)
            {
                if (page == filterType)
                {
                    continue;
                }
                var currentType = (int)page - 1;
                if (currentType < result)
                {
                    result = currentType;
                }
            }
            return result;
        }

        /// <summary>
        /// 开始倒计时
        /// </summary>
        private void TimeStart()
        {
            // Any earlier timer is cancelled, and the text is drawn immediately so the label is
            // correct before the first callback one second later.
            _timer?.Cancel();
            SetTime();
            _timer = AttachTimer(1f, SetTime);
        }

        /// <summary>
        /// 设置倒计时显示文字
        /// </summary>
        private void SetTime()
        {
            // The remaining time is clamped to 0, so the label never shows a negative countdown
            // after the end time passes.
            var dt = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            long gap = _shopModule.EndRefreshTime - dt;
            if (gap < 0)
            {
                gap = 0;
            }

            if (Tip.activeInHierarchy)
            {
                Time.text = TimeFormatUtils.TimeStampFormat(gap);
            }
        }

        /// <summary>
        /// 移除定时器
        /// </summary>
        private void RemoveTimer()
        {
            // Timer.Cancel is skipped when no timer was ever started.
            if (_timer == null)
            {
                return;
            }

            Timer.Cancel(_timer);
        }

        private void RefreshShopItem()
        {
            RefreshPage(_currentTabIndex);
        }

        private async UniTaskVoid RefreshClick()
        {
            await ShowRefreshWindow();
        }

        private void RefreshItem(int index)
        {
            // Tab index to ShopType: index 0 becomes page 1. ItemCount is set from that page's
            // list before ForceRebuildItems, so the rebuilt items are bound through ItemEnabled
            // with the new page.
            _curPageIndex = index + 1;
            int sceneId = CurSceneModule.CurrentSceneId;
            ItemLayout.ItemCount = _shopModule.MainShopDic[sceneId][(ShopType)_curPageIndex].Count;
            ItemLayout.ForceRebuildItems();
        }
        

        #region 子窗口管理


        /// <summary>
        /// 展示详情弹框
        /// </summary>
        private async UniTask ShowTipWindow(ShopItemObj info)
        {
            // Created once as a sub view of this panel and then reused. The null checks after the
            // await cover a creation that returned null.
            if (_tipPanel == null)
            {
                _tipPanel = await CreateSubView<TipPanel>(Transform);
            }

            _tipPanel?.InitInfo(info);
            _tipPanel?.SetVisible(true);
        }
        
        /// <summary>
        /// 展示刷新弹框
        /// </summary>
        private async UniTask ShowRefreshWindow()
        {
            if (_shopRefreshWindow == null)
            {
                // Same lazy create-and-reuse pattern as the tip window.
                _shopRefreshWindow = await CreateSubView<ShopRefreshWindow>(Transform);
            }

            _shopRefreshWindow?.SetVisible(true);
        }

        /// <summary>
        /// 展示详情弹框
        /// </summary>
        private async UniTask ShowSpecialTipWindow(ShopItemObj info)
        {
            if (_specialTipPanel == null)
            {
                _specialTipPanel = await CreateSubView<TreasureBoxSpecialTipPanel>(Transform);
            }

            // An empty item name stays empty rather than going through the localisation lookup.
            string itemName = string.IsNullOrEmpty(info.ItemName) ? "" : LocalizationUtils.GetLocalizedText(info.ItemName);
            _specialTipPanel?.InitInfo(itemName, info.RewardItem);
            _specialTipPanel?.SetVisible(true);
        }


        /// <summary>
        /// 展示购买收费购买弹框
        /// </summary>
        private async UniTask ShowConfirmWindow(ShopItemObj info, Vector3 iconPosition)
        {
            if (_confirmWindow == null)
            {
                // Created on first use. Later calls only re-initialise it with the new item and
                // icon position.
                _confirmWindow = await CreateSubView<ConfirmWindow>(Transform);
            }

            _confirmWindow?.InitInfo(info, iconPosition);
            _confirmWindow?.SetVisible(true);
        }

        private async UniTaskVoid ShowRechargePanel()
        {
            // Config key 2003 gates the recharge panel. When it is 1, the panel opens on top, this
            // panel's dialogs are hidden and its close animation plays without recycling.
            // Otherwise a text notification is shown.
            if (FunctionUtils.GetIntValue(2003) == 1)
            {
                var recharge = await CreateTopView<RechargeShopPanel>(GetDestroyCancellationToken());
                _rechargeShopPanel = recharge;
                CloseSubWindow();
                Ani.Play("ShangDianGuanBi");
            }
            else
            {
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_200096");
            }
        }

        private void CloseSubWindow()
        {
            _tipPanel?.HideSelf().Forget();
            _specialTipPanel?.HideSelf().Forget();
            _confirmWindow?.HideSelf().Forget();
            _shopRefreshWindow?.HideSelf().Forget();
        }

        private void CloseRechargePanel()
        {
            // Plays ShangDianTanChu only when a recharge panel opened from here exists and is
            // visible.
            if (_rechargeShopPanel != null && _rechargeShopPanel.IsVisible())
            {
                Ani.Play("ShangDianTanChu");
            }
        }

        #endregion

        #region Event

        [Event(EventIdDef.ActivityRefresh)]
        public void OnActivityRefresh(IEvent e)
        {
            // Events whose context is not an int id are ignored.
            if (!(e.GetContext() is int id))
            {
                return;
            }

            // ResetActivityObj ignores non-shop activities. The rebuild lets bound items re-read
            // the activity flag in ItemEnabled.
            ResetActivityObj(_activityModule.ActDic[id]);
            ItemLayout.ForceRebuildItems();
        }

        /// <summary>
        /// 展示详情弹框
        /// </summary>
        /// <param name="e"></param>
        [Event(EventIdDef.ShowTipInfo)]
        public async UniTaskVoid ShowTip(IEvent e)
        {
            // Treasure bags, boxes and free gifts in the Normal or NumLocked state get the special
            // tip. Every other item, including those types in other states, gets the plain tip.
            var info = (ShopItemObj)e.GetContext();
            //改变为宝箱宝袋，优先级高
            if ((info.StateType == ShopItemStateType.Normal || info.StateType == ShopItemStateType.NumLocked)
                && (info.CommodityType == ShopItemType.TreasureBag
                || info.CommodityType == ShopItemType.TreasureBox
                || info.CommodityType == ShopItemType.FreeGift))
            {
                await ShowSpecialTipWindow(info);
            }
            else
            {
                await ShowTipWindow(info);
            }
        }

        /// <summary>
        /// 监听展开充值界面
        /// </summary>
        /// <param name="e"></param>
        [Event(EventIdDef.ShowRechargePanel)]
        public void ShowRechargePanelEvent(IEvent e)
        {
            ShowRechargePanel().Forget();
        }
        
        /// <summary>
        /// 关闭充值界面
        /// </summary>
        /// <param name="e"></param>
        [Event(EventIdDef.CloseSpecialPanel)]
        public void CloseRechargePanelEvent(IEvent e)
        {
            CloseRechargePanel();
        }

        /// <summary>
        /// Item按钮点击购买
        /// </summary>
        /// <param name="e"></param>
        [Event(EventIdDef.ShopItemPurchase)]
        public void OnPurchaseClick(IEvent e)
        {
            // Exchange items pass the extra true flag to Purchase. PurchaseSuccess runs right
            // after Purchase returns, without reading any result from it.
            ShopItemContext context = e.GetContext() as ShopItemContext;
            if (context.ShopItemObj.IsExchange)
            {
                _shopModule.Purchase(context.ShopItemObj.ShopId, BubblePos.position, EventIdDef.UIMaterialAddComplete, true);   
            }
            else
            {
                _shopModule.Purchase(context.ShopItemObj.ShopId, BubblePos.position, EventIdDef.UIMaterialAddComplete);
            }
            PurchaseSuccess(context);
        }

        /// <summary>
        /// 收费购买
        /// </summary>
        /// <param name="e"></param>
        [Event(EventIdDef.ShowConfirmWindow)]
        public async UniTaskVoid ShowConfirmPurchase(IEvent e)
        {
            ShopItemContext context = e.GetContext() as ShopItemContext;
            await ShowConfirmWindow(context.ShopItemObj, context.IconPosition);
        }
        

        /// <summary>
        /// 自动刷新时间结束
        /// </summary>
        /// <param name="e"></param>
        [Event(EventIdDef.RefreshShopTimeEnd)]
        public async UniTaskVoid OnShopTimeEnd(IEvent e)
        {
            // The refresh animation starts without being awaited. After 0.73 seconds the current
            // tab is redrawn, so the items change while the animation is still running.
            RefreshAnimationPlay().Forget();
            await UniTask.Delay(TimeSpan.FromSeconds(0.73f), false, PlayerLoopTiming.Update, GetDestroyCancellationToken());
            RefreshPage(_currentTabIndex);
        }

        /// <summary>
        /// 点击刷新倒计时刷新商店
        /// </summary>
        /// <param name="e"></param>
        [Event(EventIdDef.RefreshShopClick)]
        public async UniTaskVoid RefreshShopClick(IEvent e)
        {
            // Same sequence as OnShopTimeEnd, preceded by asking the shop module to refresh.
            _shopModule.RefreshShop(true);
            RefreshAnimationPlay().Forget();
            await UniTask.Delay(TimeSpan.FromSeconds(0.73f), false, PlayerLoopTiming.Update, GetDestroyCancellationToken());
            RefreshPage(_currentTabIndex);
        }

        /// <summary>
        /// 点击commontip之外
        /// </summary>
        /// <param name="e"></param>
        [Event(EventIdDef.OnUiBubbleClick)]
        public void ClickBubble(IEvent e)
        {
            _ = OnBtnCloseClick();
        }

        #endregion
        



        #region UGUI事件

        /// <summary>
        /// Taps on the root close the panel. The empty, silent handlers on the background, title
        /// and scroll mask give those areas click handlers of their own.
        /// </summary>
        [ComponentEvent("/")]
        public void ClickOutside()
        {
            _ = OnBtnCloseClick();
        }

        [ComponentEvent("SafeArea/ImageBG/ButtonCloseBG/ButtonClose")]
        public async UniTaskVoid OnBtnCloseClick()
        {
            // Bubbles are sent to the scene and the purchase state is reset before the close
            // animation. The panel recycles itself once the animation finishes.
            if (_isClose)
            {
                return;
            }
            _isClose = true;
            _shopModule.BubbleToScene();
            _shopModule.ResetPurchase();
            await Ani.PlayUntilFinished("ShangDianGuanBi", GetDestroyCancellationToken());
            Recycle();
        }

        [ComponentEvent("SafeArea/ImageBG", ViewDef.ViewEventType.ButtonClick, 0, 0, false, SoundIdDef.None)]
        public void ClickInner1()
        {
        }
        
        [ComponentEvent("SafeArea/TitleBG", ViewDef.ViewEventType.ButtonClick, 0, 0, false, SoundIdDef.None)]
        public void ClickInner2()
        {
        }
        
        [ComponentEvent("SafeArea/ImageBG/PageContainer/ShopPage/ScrollMask", ViewDef.ViewEventType.ButtonClick, 0, 0, false, SoundIdDef.None)]
        public void ClickInner3()
        {
        }

        [ComponentEvent("SafeArea/PanelTop/ResourcesGold/Progress/Add")]
        public void OnBtnGoldClick()
        {
            // The gold add button jumps to tab 0, which is ShopType 1 and shows the coin tip.
            ChangePage(0);
        }

        [ComponentEvent("SafeArea/ImageBG/PageContainer/ShopPage/Tip/TipContent/RefreshButton")]
        public void RefreshClickBtn()
        {
            // When the shop cannot refresh, the recharge route is taken instead, which may end in
            // a notification.
            if (_shopModule.CouldRefresh())
            {
                _ = RefreshClick();
            }
            else
            {
                _ = ShowRechargePanel();
            }
        }

        /// <summary>
        /// 看广告重置时间
        /// </summary>
        [ComponentEvent("SafeArea/ImageBG/PageContainer/ShopPage/Tip/TipContent/ButtonAdvance")]
        public async UniTaskVoid OnBtnAdvanceClick()
        {
            if (_isClickAd)
            {
                return;
            }

            _isClickAd = true;
            _playerModule.AdType = AdvertisingType.ShopAd;
            int adResult = await HotfixApp.Instance().GetAdManager().ShowRewardedAd(GetDestroyCancellationToken());
            // Result 0 applies the reward: the refresh speed-up, the ad count and the ad
            // bookkeeping, after which UpdateAdvance may hide the button. Result 2 shows the no-ad
            // notice; any other result shows the failure notice.
            if (adResult == 0)
            {
                _shopModule.RefreshAddSpeed(AdSpeedUp);
                _playerModule.AddPlayAdCount(1);
                AdvertisingUtils.PlayRewardAdFinish(AdvertisingType.ShopAd, _playerModule.UID);
                UpdateAdvance(); 
                return;
            }
            if (adResult == 2)
            {
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_NOAD");
                return;
            }
            HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_FAILURE");
        }
        #endregion

    }
}
