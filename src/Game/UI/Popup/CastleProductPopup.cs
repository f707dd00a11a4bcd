/*
 * Lets the player start production on a castle goods entity by paying physical energy. The cost
 * comes from the castle config row for the entity's config id and castle level, and the label
 * shows it in red when the player cannot afford it. On open, the label is drawn first, and then a
 * short player may be shown a power gift. Pressing send either routes a short player to a shop or
 * gift window, or runs the callback supplied through SetProductCallBack and hides the popup;
 * without a callback, the press only hides it.
 */
namespace Hotfix.Game.UI.Popup
{
    using System;
    using Cysharp.Threading.Tasks;
    using UnityEngine;
    using UnityEngine.UI;
    using Engine.Base.Components;
    using Engine.Views.Attributes;
    using Engine.Views;
    using Entities;
    using Modules.Scene;
    using Modules.TimeLimitGift;
    using Modules.ManualShop;
    using Modules.Utils;
    using vFrame.Core.Events;
    using vFrame.Core.Singletons;
    using vFrame.UI;
    using XlsxConvert.Auto.ResourcesConf;
    using Hotfix.Common.Constant;
    using global::Game;
    using global::Game.Constant;
    using Game.UI.Castle;
    using Game.UI.ManualShop;
    using Game.UI.TimeLimitGift;
    using Modules.Guide;

    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/CastleProductPopup.prefab")]
    public class CastleProductPopup : UIObject
    {
        private readonly DailyGiftModule _dailyGiftModule = GetModule<DailyGiftModule>();

        private readonly ManualShopModule _manualShopModule = GetModule<ManualShopModule>();

        private readonly TimeLimitGiftModule _timeLimitGiftModule = GetModule<TimeLimitGiftModule>();

        private readonly GuideTipsArrowModule _guideTipsArrowModule = GetModule<GuideTipsArrowModule>();

        private GoodsEntity _entity;

        [Component("PanelBG/ButtonSend/TextPayPhysical")]
        public UIText TextPayPhysical;

        [Component("PanelBG")]
        public Transform PanelBg;

        /// <summary>
        /// Action run when production is confirmed; it is set from outside and started without
        /// being awaited.
        /// </summary>
        private System.Func<UniTaskVoid> _productCallBack;

        /// <summary>
        /// Refresh runs before MarkNoPhysical, so the cost label is already in place before
        /// MarkNoPhysical may await a gift window.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _entity = context as GoodsEntity;
            await Refresh();
            await MarkNoPhysical();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            UpdateView();
            return true;
        }

        /// <summary>
        /// Passes 1 as the fallback castle level; when no config row matches, the label keeps its
        /// previous text.
        /// </summary>
        private void UpdateView()
        {
            int castleLevel = _entity.GetIntProperty((int) GoodsProperty.CastleLevel, 1);
            ResourcesConf_Castleproduce_Record config = CastleUtils.GetCastleLevelConfig(
                _entity.GetIntProperty((int)GoodsProperty.ConfigId),
                castleLevel);
            if (config == null)
            {
                return;
            }
            string color = GetModule<SceneModule>().HaveEnoughPhysical(config.Consume) ? "FFFFFF" : "FF0000";
            TextPayPhysical.text = $"<color=#{color}>{config.Consume}</color>";
        }

        [ComponentEvent("PanelBG/ButtonSend")]
        public async UniTaskVoid OnBtnProductClick()
        {
            int castleLevel = _entity.GetIntProperty((int) GoodsProperty.CastleLevel, 1);
            ResourcesConf_Castleproduce_Record config = CastleUtils.GetCastleLevelConfig(
                _entity.GetIntProperty((int)GoodsProperty.ConfigId),
                castleLevel);
            if (config == null)
            {
                return;
            }
            bool enough = GetModule<SceneModule>().HaveEnoughPhysical(config.Consume);
            // A short player goes to the manual shop while free gifts remain or the relevant guide
            // tip is not done. Otherwise the daily gift window is chosen when it is available and
            // due, and the manual shop when it is not. The popup stays open in every one of these
            // cases.
            if (!enough)
            {
                if (_manualShopModule.GetFreeGiftNum() > 0 || !_guideTipsArrowModule.IsArrowTipsDone(GuideTipsId.SecondPhysicalNoEnough))
                {
                    await CreateTopView<ManualShopPanel>(GetDestroyCancellationToken());
                }
                else
                {
                    if (_dailyGiftModule.DailyGiftAvailable() && _dailyGiftModule.DailyGiftNeedShow())
                    {
                        await CreateTopView<DailyGiftWindow>(GetDestroyCancellationToken());
                    }
                    else
                    {
                        await CreateTopView<ManualShopPanel>(GetDestroyCancellationToken());
                    }
                }
                return;
            }
            // The callback is started but not awaited, and the popup hides immediately.
            _productCallBack?.Invoke();
            SetVisible(false);
        }

        [ComponentEvent("/")]
        public void OnBackgroudClick()
        {
            // Tells listeners to update this entity's goods view, then recycles the popup instead
            // of just hiding it.
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.SingleGoodsViewUpdate, _entity.EntityId);
            Recycle();
        }

        public void SetProductCallBack(System.Func<UniTaskVoid> func)
        {
            _productCallBack = func;
        }

        /// <summary>
        /// Converts the world position to screen space with the scene camera and then into this
        /// view's local space, places the panel at that point plus the offset, and sends the
        /// in-screen check event for the panel.
        /// </summary>
        public override void SetPanelPosition(Vector3 wp, Vector2 offset)
        {
            GameApp gameApp = Singleton<GameApp>.Instance();
            Vector3 screenPoint = gameApp.SceneCamera.WorldToScreenPoint(wp);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(Transform as RectTransform, screenPoint,
                gameApp.SceneCamera, out var pos);
            PanelBg.localPosition = pos + offset;
            SendCheckUIInScreenEvent(PanelBg as RectTransform);
        }

        /// <summary>
        /// Opens the power gift only when the player lacks the physical cost and the guide module
        /// accepts the not-enough response; a missing config row or enough physical returns at
        /// once.
        /// </summary>
        public async UniTask MarkNoPhysical()
        {
            int castleLevel = _entity.GetIntProperty((int) GoodsProperty.CastleLevel, 1);
            ResourcesConf_Castleproduce_Record config = CastleUtils.GetCastleLevelConfig(
                _entity.GetIntProperty((int)GoodsProperty.ConfigId),
                castleLevel);
            if (config == null)
            {
                return;
            }
            if (GetModule<SceneModule>().HaveEnoughPhysical(config.Consume))
            {
                return;
            }
            GuideTipsArrowModule guideTipsArrowModule = GetModule<GuideTipsArrowModule>();
            if (!guideTipsArrowModule.OnResponseTime(GuideTipsResponseTime.PhysicalNoEnough))
            {
                return;
            }
            await _timeLimitGiftModule.OpenPowerGift();
        }

        /// <summary>
        /// Recolors the cost label whenever resources change, since affordability may have changed
        /// with them.
        /// </summary>
        [Event(EventIdDef.ResourcesAddRefresh)]
        public void OnResourcesRefresh(IEvent e)
        {
           UpdateView();
        }
    }
}
