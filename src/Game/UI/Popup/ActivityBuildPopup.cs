/*
 * Shows the popup for starting a timed activity build on a goods entity, with a countdown and a
 * cost label. OnOpen takes the entity from the context, starts the countdown from its build-time
 * property and reads its activity cost. The cost label turns red when physical is short, and is
 * recoloured whenever power is added. Pressing the panel or the send button either opens a shop or
 * daily-gift view when physical is short, or starts the build, notifies listeners and recycles the
 * popup. A background click only re-shows the entity's view and recycles.
 */
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Components.Attributes;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.ManualShop;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.TimeLimitGift;
using Hotfix.Game.UI.ManualShop;
using Hotfix.Game.UI.TimeLimitGift;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;
using UnityEngine;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/ActivityBuildPopup.prefab")]
    public class ActivityBuildPopup : UIObject
    {
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private readonly DailyGiftModule _dailyGiftModule = GetModule<DailyGiftModule>();
        private readonly ManualShopModule _manualShopModule = GetModule<ManualShopModule>();
        private readonly GuideTipsArrowModule _guideTipsArrowModule = GetModule<GuideTipsArrowModule>();

        [Component("PanelBG")]
        public Transform PanelBg;

        private int _cost;
        private GoodsEntity _entity;
        private System.Func<UniTaskVoid> _sendCallBack;
        
        [SubView("PanelBG/TimeCountdown")]
        public TimeCountdownItem Countdown;
        
        [Component("PanelBG/ButtonSend/TextCount")]
        public UIText TextCount;
	
        private void UpdateTextCount()
        {
            // White when the scene module reports enough physical for _cost, red otherwise; e.g. a
            // cost of 5 with too little physical renders "<color=#FF0000>5</color>".
            var color = _sceneModule.HaveEnoughPhysical(_cost) ? "FFFFFF" : "FF0000";
            TextCount.text = $"<color=#{color}>{_cost}</color>";
        }

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // The context must be a GoodsEntity, because `as` yields null for any other type and
            // every later use of _entity reads from it.
            _entity = context as GoodsEntity;
            var countdown = _entity.GetIntProperty((int)ENTITY_PROP.PROP_BUILD_TIME);
            Countdown.InitTime(countdown);
            // _cost is set before UpdateTextCount, so the first label already shows the entity's
            // real cost.
            _cost = _entity.GetIntProperty((int)ENTITY_PROP.PROP_ACTIVITY_COST);
            UpdateTextCount();
            return true;
        }

        [Event(EventIdDef.ResourcesAddRefresh)]
        public void OnResourcesRefresh(IEvent e)
        {
            // Events can arrive after the popup's GameObject is gone; the label is only touched
            // while it exists.
            if (GameObject == null) return;
            var context = e.GetContext() as ResourceAddedEventContext;
            // Only power additions change the label colour; other resource types and other context
            // types are ignored.
            if (context == null || context.ResourceType != ResourceType.Power) return;
            UpdateTextCount();
        }
        
	
        [ComponentEvent("PanelBG", ViewDef.ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        [ComponentEvent("PanelBG/ButtonSend", ViewDef.ViewEventType.ButtonClick,soundId:SoundIdDef.UIClick)]
        public async UniTaskVoid OnSendClick()
        {
            // When physical is short nothing is built and the popup stays open; one top view opens
            // instead, chosen by the checks below in order.
            if (!_sceneModule.HaveEnoughPhysical(_cost))
            {
                // The shop wins first when free gifts remain or the guide tip for the second
                // physical shortage has not been completed.
                if (_manualShopModule.GetFreeGiftNum() > 0 || !_guideTipsArrowModule.IsArrowTipsDone(GuideTipsId.SecondPhysicalNoEnough))
                {
                    await View.CreateTopView<ManualShopPanel>(GetDestroyCancellationToken());
                    return;
                }

                // The daily gift window opens only when it is both available and due to show;
                // otherwise the shop is the fallback.
                if (_dailyGiftModule.DailyGiftAvailable() && _dailyGiftModule.DailyGiftNeedShow())
                {
                    await View.CreateTopView<DailyGiftWindow>(GetDestroyCancellationToken());
                    return;
                }
                await View.CreateTopView<ManualShopPanel>(GetDestroyCancellationToken());
                return;
            }
            // Build path: start the build, run the optional callback, play the build sound,
            // dispatch ActivityBuildStart and ShowView with the entity id, and recycle only after
            // every use of _entity.
            _goodsModule.StartActivityBuild(_entity);
            _sendCallBack?.Invoke();
            PlaySoundById(SoundIdDef.Building);
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ActivityBuildStart, _entity.EntityId);
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ShowView, _entity.EntityId);
            Recycle();
        }
        
        /// <summary>
        /// A click on the root object closes the popup without building, but still dispatches
        /// ShowView for the entity.
        /// </summary>
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick,soundId:SoundIdDef.UIClick)]
        public void OnBackgroundClick()
        {
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ShowView, _entity.EntityId);
            Recycle();
        }

        /// <summary>
        /// Maps the world point to a screen point with the scene camera, then into this view's
        /// local rect space, adds the offset to place PanelBG, and finally asks for an in-screen
        /// check on the panel.
        /// </summary>
        public override void 	SetPanelPosition(Vector3 wp, Vector2 offset)
        {
            var app = GameApp.Instance();
            var screenPos = app.SceneCamera.WorldToScreenPoint(wp);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(Transform as RectTransform, screenPos, app.SceneCamera, out var result);
            PanelBg.localPosition = result + offset;
            SendCheckUIInScreenEvent(PanelBg as RectTransform);
        }

        /// <summary>
        /// The callback is optional; it runs only after a successful StartActivityBuild, never when
        /// physical is short.
        /// </summary>
        public void SetSendClickCallBack(System.Func<UniTaskVoid> callBack)
        {
            _sendCallBack = callBack;
        }
    }
}
