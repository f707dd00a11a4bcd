/*
 * Info panel shown over a one-off gift window. Each of its buttons hides it with the disappear
 * animation instead of destroying it, so the owner can show it again with SetVisible(true). The
 * button at ImageContent/Right also broadcasts CloseGiftInfoPanel, with no context, before hiding.
 */
using Game;
using vFrame.Core.Singletons;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common;
using UnityEngine;
using Object = UnityEngine.Object;
using vFrame.UI;

namespace Hotfix.Game.UI.TimeLimitGift
{
    [Asset("Assets/Bundles/UI/UIView/TimeLimitGift/Prefabs/TimeLimitGiftInfoPanel.prefab")]

    public class TimtLimitGiftInfoPanel : UIItem
    {
        #region Component

        [Component("/")]
        public Animation Ani;  

        public async UniTaskVoid HideSelf()
        {
            // Visibility is switched off only after the animation ends; the wait is tied to the
            // view's destroy token.
            await Ani.PlayUntilFinished("TongYongXiaoShi", GetDestroyCancellationToken());
            SetVisible(false);
        }
        private void CloseSelf()
        {
            HideSelf().Forget();
        }
        
        [ComponentEvent("SafeArea/ImageBG/ButtonCloseBG/ButtonClose", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        public void OnBtnCloseClick()
        {
            CloseSelf();
        }

        [ComponentEvent("SafeArea/ImageBG/ImageContent/Button", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        public void OnBtnCancelClick()
        {
            CloseSelf();
        }

        [ComponentEvent("SafeArea/ImageBG/ImageContent/Right", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        public void RefreshBtn()
        {
            // The event is dispatched before the hide animation starts, so listeners run while the
            // panel is still visible.
            vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.CloseGiftInfoPanel, null);
            CloseSelf();
        }


        /// <summary>
        /// Root clicks are bound with no sound and no action.
        /// </summary>
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.None)]
        public void ClickInner1()
        {

        }


        #endregion
    } // End Class
} // End Namespace
