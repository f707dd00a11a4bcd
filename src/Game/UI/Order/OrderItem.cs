/*
 * Draws one entry of an order list. OnOpen takes the order id, fetches its OrderDetails and badge
 * context, and registers the reward-list callback. Each refresh first rebuilds the reward ids and
 * star row from the recipe config, then UpdateView sets the icon and picks normal or highlighted
 * background sprites. It also scales the entry up when it is the module's current order and shows
 * the clock or complete mark from the order state. Clicks are passed to an externally set callback
 * with the order id. A matching RecvOrder event adds the recipe goods' activity value at a point
 * near the stars.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Order;
using Hotfix.Game.UI.Common.Badge;
using Hotfix.Game.UI.Common.UILayoutGroup;
using vFrame.Core.Events;
using UIItem = Hotfix.Engine.UI.UIItem;
using Vector3 = UnityEngine.Vector3;
using Logger = vFrame.Core.Loggers.Logger;
using vFrame.Core.Loggers;
using Game.Constant;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Game.Modules.Activity;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
using Hotfix.Engine.UI;
using XlsxConvert.Auto.GoodsConf;

namespace Hotfix.Game.UI.Order
{
    [Asset("Assets/Bundles/UI/UIView/Order/Prefabs/OrderItem.prefab", true)]
    public class OrderItem : UIItem
    {
        private int _orderId;
        readonly OrderModule _orderModule = GetModule<OrderModule>();
        readonly ActivityModule _activityModule = GetModule<ActivityModule>();
        private OrderDetails _details;
        /// <summary>
        /// Set by the owner through SetOrderItemsClickCallBack; until then clicks do nothing.
        /// </summary>
        private Func<int, UniTaskVoid> _clickCallBack;
        private List<int> _rewardItems = new List<int>();

        /// <summary>
        /// Format pattern; the {0} slot takes the sprite file name chosen in UpdateView.
        /// </summary>
        private const string _dirPath = "Assets/Bundles/UI/UIView/Order/Textures/{0}";

        [SubView("ImageBG/RewardContent/Viewport/Content")]
        public UILayoutGroup<FoodRewardItem> RewardContent;
        [Component("ImageBG/Image")]
        public UIImage ImageIcon;
        [Component("ImageBG")]
        public UIImage ImageBg;
        [Component("ImageBG/ImageSelect")]
        public UIImage ImageSelect;
        [SubView("ImageBG/Badge")]
        public BadgeViewV1 Badge;
        [Component("ImageBG/ImageClock")]
        public Transform ImageClock;
        [Component("ImageBG/ImageComplete")]
        public Transform ImageComplete;
        [GameObject("ImageBG/StarContent")]
        public GameObject StarObj;
        [GameObject("ImageBG/StarContent/Image${range}",1,3)]
        public List<GameObject> StarObjs;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // SetData has to run first so that _orderId and _details exist before any refresh
            // rebuilds the rewards.
            SetData(context);
            RewardContent.SetItemEnabledAction(OnGoodsItemEnabled);
            return true;
        }

        void SetData(object context)
        {
            _orderId = (int)context;
            _details = _orderModule.GetOrderById(_orderId);
            SetBadgeContexts();
        }

        void SetBadgeContexts()
        {
            // The badge key combines the "OrderListItem" prefix with this order id, so each entry
            // gets its own badge.
            var badgeContext = BadgeUtils.CombineBadgeId<int>("OrderListItem", _orderId);
            Badge.SetContext(badgeContext);
        }
        
        protected override async UniTask<bool> OnRefresh(object context = null)
        {
           
            await base.OnRefresh(context);
            // Details are fetched only on open; an id the module does not know makes every refresh
            // a no-op.
            if (_details == null)
            {
                return true;
            }

            // Reward ids must be filled before UpdateView sets ItemCount and rebuilds, because
            // OnGoodsItemEnabled reads _rewardItems by index.
            GetRecipeRewardItems();
            UpdateView();
            return true;
        }

        void UpdateView()
        {
            // A non-positive recipe is logged and skips every visual update below.
            if (_details.Recipe <= 0)
            {
                Logger.Error(LogTagDef.UI, "OrderItem invalid OrderDetails!");
                return;
            }

            RewardContent.ItemCount = _rewardItems.Count;
            RewardContent.ForceRebuildItems(true);
            var goodsPath = GoodsUtils.GetGoodsResourcesPath(_details.Recipe);
            // An empty resource path returns here, so the background, selection, scale and state
            // markers are left as they were.
            if (string.IsNullOrEmpty(goodsPath))
            {
                return;
            }
            ImageIcon.sprite = LoadAsset<Sprite>(goodsPath);
            var isAdvance = OrderUtils.IsAdvanceRecipe(_details.Recipe);
            var isActivity = _activityModule.HasValidActivity(ActivityType.Order);
            // Advanced recipes and an active order activity both use the "-2"/"-4" sprite pair;
            // other orders use the plain pair.
            var bgStr = isAdvance || isActivity ? "OrderButton3-2.png" : "OrderButton3-1.png";
            var selectStr = isAdvance || isActivity ? "OrderButton3-4.png" : "OrderButton3.png";
            var bgSprite =   LoadAsset<Sprite>(string.Format(_dirPath, bgStr));
            var selectSprite = LoadAsset<Sprite>(string.Format(_dirPath, selectStr));
            ImageBg.sprite = bgSprite;
            ImageSelect.sprite = selectSprite;
            // The current order shows its selection frame at full scale, with stars at 0.5; other
            // orders drop to 0.85 scale with stars at 0.4.
            var isCurrent =_orderId == _orderModule.GetCurrentCreateOrder();
            ImageSelect.gameObject.SetActive(isCurrent);
            ImageBg.transform.localScale = isCurrent?  new Vector3(1,1,1):new Vector3(0.85f,0.85f,0.85f);
            StarObj.transform.localScale =  Vector3.one * (isCurrent ? 0.5f : 0.4f);
            var state = _orderModule.GetOrderState(_orderId);
            // The clock shows only while the order is Making and the check mark only when it is
            // Complete; other states show neither.
            ImageClock.gameObject.SetActive(state == OrderState.Making);
            ImageComplete.gameObject.SetActive(state == OrderState.Complete);
        }

        void GetRecipeRewardItems()
        {
            _rewardItems.Clear();
            if (_details==null)
            {
                return;
            }
            if (_details.Recipe<=0)
            {
                return;
            }
            var config = OrderUtils.GetRecipeConfig(_details.Recipe);
            var stringS = config.Exhibition.Split('|');
            foreach (var item in stringS)
            {
                // Entries are parsed as invariant-culture numbers and truncated to int, so
                // "1001.0" and "1,001" both give 1001. An entry that fails to parse is logged and
                // skipped, and the rest are kept.
                if (!double.TryParse(item, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var reward))
                {
                    Logger.Error(LogTagDef.Config,"Recipe Config Error,Please Check Recipe:{0}",_details.Recipe);
                    continue;
                }
                _rewardItems.Add((int)reward);
            }

            var count = config.Grade;
            // The star row is shown only while an order activity is valid; otherwise it is hidden
            // and the grade is not used.
            if (!_activityModule.HasValidActivity(ActivityType.Order))
            {
                StarObj.SetActive(false);
                return;
            }
            StarObj.SetActive(true);
            // The first Grade stars are turned on; with Grade 2 and three star objects, stars 1
            // and 2 show and star 3 is hidden.
            for (var i = 0; i < StarObjs.Count; i++)
            {
                StarObjs[i].SetActive(i < count);
            }

        }

        public void SetOrderItemsClickCallBack(Func<int, UniTaskVoid> callBack)
        {
            _clickCallBack = callBack;
        }

        async UniTaskVoid OnGoodsItemEnabled(FoodRewardItem panel, int index)
        {
            await panel.Open(_rewardItems[index]);
            await panel.Refresh();
        }

        /// <summary>
        /// Bound to the item's root object, so a click anywhere on it reports this order id.
        /// </summary>
        [ComponentEvent("/")]
        public void OrderClickCallBack()
        {
            _clickCallBack?.Invoke(_orderId);
        }
    
        [Event(EventIdDef.RecvOrder)]
        public void OnOrderRecv(IEvent e)
        {
            var orderDetails = e.GetContext() as OrderDetails;
            // The event goes to every OrderItem, so each one ignores orders other than its own.
            if (orderDetails.Id!=_details.Id)
            {
                return;
            }
            var goodsConfig = GoodsUtils.GetGoodsConfig(orderDetails.Recipe);
            // The activity value is added at a world point 2 units above the first star's
            // position.
            var starTrans = StarObjs[0].transform.position;
            starTrans.y += 2f;
            _orderModule.AddActivity(goodsConfig.Activevalue,starTrans);
        }
    }
}
