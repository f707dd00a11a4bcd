/*
 * Shows an activity info panel that can be dismissed from the background, the content button or
 * the close button. All three share one handler, which plays the hide clip to completion and then
 * hides the panel without recycling it.
 */
namespace Hotfix.Game.UI.Activity
{
    using Cysharp.Threading.Tasks;
    using Hotfix.Common.Constant;
    using Hotfix.Engine.Base.Extensions.UnityEngine;
    using Hotfix.Engine.UI;
    using Hotfix.Engine.UI.Attributes;
    using Hotfix.Engine.Views.Attributes;
    using UnityEngine;

    [Asset("Assets/Bundles/UI/UIView/Activity/Prefabs/ActivityTipPanel.prefab", false)]
    public class ActivityTipPanel : UIItem
    {
        /// <summary>
        /// 动画
        /// </summary>
        [Component("/")]
        public Animation Ani;

        /// <summary>
        /// 点击状态
        /// </summary>
        private bool _isClick;

        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ImageBG/ImageContent/Button", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ImageBG/ButtonCloseBG/ButtonClose", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            // _isClick blocks repeated taps while the hide clip runs, and it is cleared once the
            // panel is hidden.
            if (_isClick)
            {
                return;
            }

            _isClick = true;
            // The wait on the hide clip is tied to the panel's destroy token.
            await Ani.PlayUntilFinished("TongYongXiaoShi", GetDestroyCancellationToken());
            SetVisible(false);
            _isClick = false;
        }
    }
}
