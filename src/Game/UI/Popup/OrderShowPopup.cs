/*
 * Order marker above a goods entity that carries an order id. It shows whether the order is being
 * made or is complete, the recipe icon, and a badge keyed to that order. OnOpen stores the
 * GoodsEntity context before calling base.OnOpen. On each refresh, OnRefresh sets the badge
 * context, updates the view and replays the animation. A click completes a finished order directly
 * once the scene level is past a configured unlock level; otherwise it selects the order and opens
 * TheOrderPanel.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Order;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.UI.Common.Badge;
using Hotfix.Game.UI.Order;
using UnityEngine;
using UnityEngine.UI;
using Image = vFrame.UI.UIImage;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/OrderShowPopup.prefab")]
    public class OrderShowPopup : UIObject
    {
        private readonly OrderModule _orderModule = GetModule<OrderModule>();
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();

        private GoodsEntity _entity;

        [Component("PanelBG")]
        public Image PanelBg;

        [Component("PanelBG/Image")]
        public Image PanelArrow;

        [Component("PanelBG/ImageIcon")]
        public Image ImageIcon;

        [Component("PanelBG/ImageComplete")]
        public Image ImageComplete;

        [Component("PanelBG/ImageMaking")]
        public Image ImageMaking;

        [SubView("PanelBG/Badge")]
        public BadgeViewV1 Badge;

        protected override async UniTask<bool> OnOpen(object context)
        {
            // The entity is stored before the base call, so it is already available to anything
            // that call triggers.
            _entity = context as GoodsEntity;
            return await base.OnOpen(context);
        }

        protected override UniTask<bool> OnRefresh(object context = null)
        {
            SetBadgeContexts();
            UpdateView();
            // Replays the popup animation on every refresh, not only when the popup opens.
            AnimationUtils.ResetAndPlay(Transform, true);
            return base.OnRefresh(context);
        }

        private void SetBadgeContexts()
        {
            // A default of -1 means the entity has no order, so the badge keeps whatever context
            // it had.
            var orderId = _entity.GetIntProperty(GoodsProto.GOODS_ORDERID, -1);
            if (orderId < 0) return;
            // The badge id combines the "OrderListItem" key with this order id.
            var factoryEntityId = BadgeUtils.CombineBadgeId("OrderListItem",orderId);
            Badge.SetContext(factoryEntityId);
        }
        
        private void UpdateView()
        {
            var orderId = _entity.GetIntProperty(GoodsProto.GOODS_ORDERID, -1);
            if (orderId < 0)
            {
                return;
            }

            var order = _orderModule.GetOrderById(orderId);
            // An order id that the module does not know leaves the images in their previous state.
            if (order == null)
            {
                return;
            }

            var orderState = _orderModule.GetOrderState(orderId);
            // Complete shows the complete image, and Making shows the making image and hides the
            // recipe icon. Any other state shows only the icon.
            ImageComplete.gameObject.SetActive(orderState == OrderState.Complete);
            ImageMaking.gameObject.SetActive(orderState == OrderState.Making);
            ImageIcon.transform.gameObject.SetActive(!(orderState == OrderState.Making));

            // A non-positive recipe keeps the previous sprite. This icon is loaded synchronously,
            // unlike the async loads in the other popups here.
            if (order.Recipe <= 0)
            {
                return;
            }

            var path = GoodsUtils.GetGoodsResourcesPath(order.Recipe);
            var sprite = LoadAsset<Sprite>(path);
            ImageIcon.sprite = sprite;
        }

        [ComponentEvent("PanelBG", ViewDef.ViewEventType.ButtonClick, 0, 0, false, SoundIdDef.UIClick)]
        public async UniTaskVoid OnPanelClick()
        {
            var orderId = _entity.GetIntProperty(GoodsProto.GOODS_ORDERID, -1);
            if (orderId < 0)
            {
                return;
            }

            var orderState = _orderModule.GetOrderState(orderId);
            // Reads the config value for id 2025. The direct path needs CurrentLevel strictly
            // greater than it, so at an equal level a complete order still opens the panel.
            var orderUnlockLevel = FunctionUtils.GetIntValue(2025);
            if (_sceneModule.CurrentLevel > orderUnlockLevel && orderState == OrderState.Complete)
            {
                _orderModule.CookingComplete(orderId, true, 1);
            }
            else
            {
                _orderModule.SetCurrentSelectOrder(orderId);
                // The panel is created as a top view tied to this popup's destroy token.
                await CreateTopView<TheOrderPanel>(GetDestroyCancellationToken());
            }
        }
    }
}
