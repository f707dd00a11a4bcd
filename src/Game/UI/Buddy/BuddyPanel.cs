/*
 * Declares a window panel with a text field, the root Animation and click handlers. Clicks on the
 * root and on the close button both run CloseSelf, which plays a closing clip and then recycles
 * the panel. The _isClose flag shared by these handlers lets the close sequence run at most once
 * per instance.
 */
using UnityEngine;
using UGUI = UnityEngine.UI;
using Const = Hotfix.Common.Constant.Const;
using Cysharp.Threading.Tasks;
using Google.Protobuf;

using Hotfix.Common.Constant;

using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;


namespace Hotfix.Game.UI.Buddy
{
    [Asset("Assets/Bundles/UI/UIView/Shop/Prefabs/ShopPanel.prefab", false)]
    [UIView("Window", false, false)]
    public class BuddyPanel : UIPanel
    {
        [Component("SafeArea/ImageBG/InfoContent/Content/CostNum")]
        public vFrame.UI.UIText LeftNum;

        [Component("/")] public UnityEngine.Animation Ani;

        /// <summary>
        /// Set on the first close request and not cleared anywhere in this class, so every later
        /// close click on the same instance returns at once.
        /// </summary>
        private bool _isClose;
      
        // 刷新
        [ComponentEvent("SafeArea/ImageBG/RefreshButton", ViewEventType.ButtonClick,SoundIdDef.UIClick)]
        public void ClickRefresh()
        {
           
        }

        // 点背景
        [ComponentEvent("/", ViewEventType.ButtonClick,SoundIdDef.UIClick)]
        public void ClickOutside()
        {
            // Forget starts the close without awaiting it, because the click handler itself is
            // synchronous.
            CloseSelf().Forget();
        }

        // 点关闭
        [ComponentEvent("SafeArea/ImageBG/ButtonCloseBG/ButtonClose", ViewEventType.ButtonClick,SoundIdDef.UIClick)]
        public void OnBtnCloseClick()
        {
            CloseSelf().Forget();
        }

        private async UniTaskVoid CloseSelf()
        {
            if (_isClose)
            {
                return;
            }

            _isClose = true;
            // Recycle waits for the clip to finish, so the panel is not recycled mid-animation;
            // the wait is tied to the panel's destroy cancellation token.
            await Ani.PlayUntilFinished("ShangDianGuanBi",this.GetDestroyCancellationToken());

            Recycle();
        }
        
        //点中间部分
        [ComponentEvent("SafeArea/ImageBG",ViewEventType.ButtonClick,SoundIdDef.None)]
        public void ClickInner1()
        {
           
        }

        //点中间部分
        [ComponentEvent("SafeArea/ImageBG/Title",ViewEventType.ButtonClick,SoundIdDef.None)]
        public void ClickInner2()
        {
           
        }
    }
}
