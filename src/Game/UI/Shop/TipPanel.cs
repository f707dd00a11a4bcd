/*
 * Shop tip popup that shows localized text for a shop item and hides itself with a close animation
 * when its green or close button is pressed.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Shop;
using Hotfix.Game.Modules.Travel;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;

namespace Hotfix.Game.UI.Shop
{
    [Asset("Assets/Bundles/UI/UIView/Shop/Prefabs/ShopTipPanel.prefab")]
    public class TipPanel : UIItem
    {
        [Component("SafeArea/ImageBG/TextContent")]
        public UIText Content;
        [Component("/")]
        public Animation Ani;
        /// <summary>
        /// Must be called to fill the text. A StateType at its default value shows LockDescId
        /// formatted with the last two digits of LimitArea, so 1203 gives 3. Every other state
        /// shows the localized Desc, or empty text when Desc is null or empty.
        /// </summary>
        public void InitInfo(ShopItemObj info)
        {
            if (info.StateType == default)
            {
                Content.text = LocalizationUtils.GetLocalizedText(info.LockDescId, info.LimitArea % 100);
            }
            else if (info.StateType == ShopItemStateType.NumLocked)
            {
                Content.text = string.IsNullOrEmpty(info.Desc) ? "" : LocalizationUtils.GetLocalizedText(info.Desc);
            }
            else
            {
                Content.text = string.IsNullOrEmpty(info.Desc) ? "" : LocalizationUtils.GetLocalizedText(info.Desc);
            }
        }

        [ComponentEvent("SafeArea/ImageBG/ButtonGreen", ViewEventType.ButtonClick, 0U, 0U, false, SoundIdDef.UIClick)]
        public void OnGreenButtonClick()
        {
            // The green and close buttons both only hide the popup.
            CloseSelf();

        }
        private void CloseSelf()
        {
            HideSelf().Forget();

        }

        /// <summary>
        /// Waits for the named close clip on the view's destroy token, then hides the view without
        /// destroying it, so it can be shown again.
        /// </summary>
        public async UniTaskVoid HideSelf()
        {
            await Ani.PlayUntilFinished("TongYongXiaoShi", GetDestroyCancellationToken());

            // 播放完毕后执行关闭逻辑
            SetVisible(false);
        }
        [ComponentEvent("SafeArea/ImageBG/ButtonCloseBG/ButtonClose", ViewEventType.ButtonClick, 0U, 0U, false, SoundIdDef.UIClick)]
        public void OnBtnCloseClick()
        {
            CloseSelf();
        }



        /// <summary>
        /// Root clicks are bound here and run no logic.
        /// </summary>
        [ComponentEvent("/", ViewEventType.ButtonClick)]
        public void ClickInner1()
        {

        }
    }
}
