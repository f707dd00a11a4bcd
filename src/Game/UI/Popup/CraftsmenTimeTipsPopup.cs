/*
 * A tip popup placed next to a goods entity in the scene, showing craftsmen progress both as a
 * fill bar and as formatted time text. OnOpen stores the entity, and OnRefresh draws it. Clicking
 * the background hides the tip and asks listeners to update that entity's goods view, and the help
 * button opens the worker help panel on top.
 */
namespace Hotfix.Game.UI.Popup
{
    using Cysharp.Threading.Tasks;
    using UnityEngine;
    using UnityEngine.UI;
    using Engine.Base.Components;
    using Engine.Views.Attributes;
    using Engine.Views;
    using Entities;
    using vFrame.Core.Events;
    using vFrame.Core.Singletons;
    using vFrame.UI;
    using Hotfix.Common.Constant;
    using Hotfix.Common.Utils;
    using global::Game;
    using global::Game.Constant;
    using Game.UI.Worker;

    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/CraftsmenTimeTipsPopup.prefab")]
    public class CraftsmenTimeTipsPopup : UIObject
    {
        private GoodsEntity _goodsEntity;

        [Component("PanelBG")]
        public Transform PanelBg;

        [Component("PanelBG/ImageFillBG/Image/ImageFill")]
        public UIImage ImageFill;

        [Component("PanelBG/ImageTimeBG/TextTime")]
        public UIText TextTime;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _goodsEntity = context as GoodsEntity;
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            UpdateView();
            return true;
        }

        /// <summary>
        /// One progress value drives both the fill ratio against the configured total and the time
        /// text, so here it is formatted as a time amount.
        /// </summary>
        private void UpdateView()
        {
            int totalProgress = FunctionUtils.GetIntValue(26);
            int progress = _goodsEntity.GetIntProperty((int)GoodsProperty.CraftsmenProgress);
            ImageFill.fillAmount = (float) progress / totalProgress;
            TextTime.text = TimeFormatUtils.TimeStampFormat(progress);
        }

        [ComponentEvent("/")]
        public void OnBackgroundClick()
        {
            // Hides rather than recycles the popup, then dispatches the entity id so its goods
            // view updates.
            SetVisible(false);
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.SingleGoodsViewUpdate, _goodsEntity.EntityId);
        }

        /// <summary>
        /// Projects the world point through the scene camera into this view's local space, offsets
        /// the panel from that point, then sends the in-screen check event for the panel.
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

        [ComponentEvent("PanelBG/ButtonHelp")]
        public async UniTaskVoid OnHelpClick()
        {
            // Opening the help panel leaves this tip open beneath it.
            await CreateTopView<WorkerHelpPanel>(GetDestroyCancellationToken());
        }
    }
}
