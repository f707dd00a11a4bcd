/*
 * Shows a dialog whose tip text names a goods item looked up from a configured integer value. Any
 * of three buttons closes it. Opening triggers a refresh, which rebuilds the text. Closing
 * notifies an optional listener, plays the close animation and then recycles the panel.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using System;

namespace Hotfix.Game.UI.Exhibition
{
    [UIView(UIDialogGroupName.Dialog)]
    [Asset("Assets/Bundles/UI/UIView/Exhibition/Prefabs/ArtGoodsMaintainTipsDialog.prefab")]
    public class ArtGoodsMaintainTipsDialog : UIPanel
    {
        [Component("SafeArea/ImageBG/TextMergeTips")]
        public vFrame.UI.UIText TextMergeTips;

        /// <summary>
        /// Set on the first close click, so the listener, the animation and the recycle run once
        /// even if the backdrop, OK and Close buttons are pressed together or repeatedly.
        /// </summary>
        private bool _isClose;
        private Action _closeAction;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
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
            var goodsName = GoodsUtils.GetGoodsName(FunctionUtils.GetIntValue(1004));
            TextMergeTips.SetLocalizeId("ID_ART_MAINTAIN_TIPS", goodsName);
        }

        public void SetCloseListener(Action closeAction)
        {
            _closeAction = closeAction;
        }

        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick)]
        [ComponentEvent("SafeArea/ImageBG/ButtonOk", ViewDef.ViewEventType.ButtonClick)]
        [ComponentEvent("SafeArea/ImageBG/ButtonClose", ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnButtonCloseClick()
        {
            if (_isClose)
            {
                return;
            }

            _isClose = true;

            // The listener fires before the animation starts, so callers can react without waiting
            // for the panel to disappear.
            _closeAction?.Invoke();
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();

        }
    }
}
