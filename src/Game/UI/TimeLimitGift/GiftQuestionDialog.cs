/*
 * Shows a dialog whose title is the string passed as its open context. Its close button uses a
 * guarded close: it plays the shared "TongYongXiaoShi" animation, waits 1000 ms and then recycles
 * the dialog.
 */
using System;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.TimeLimitGift;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.UI.Attributes;

namespace Hotfix.Game.UI.TimeLimitGift
{
    [Asset("Assets/Bundles/UI/UIView/TimeLimitGift/Prefabs/GiftQuestionDialog.prefab", false)]
    [UIView("Dialog", false, false)]
    public class GiftQuestionDialog : UIPanel
    {
        private bool _isClickClose;
        private string _title;
        
        [Component("SafeArea/ImageBG/Title/TextTitle")]
        public UIText TextTitle;

        protected override async UniTask<bool> OnOpen(object context)
        {
            // A context that is not a string makes this cast throw.
            _title = (string)context;
            // The title is set before the base open, so the dialog is never shown with old text.
            TextTitle.text = _title;

            await base.OnOpen(context);
            return true;
        }
        
        [ComponentEvent("SafeArea/ImageBG/ButtonCloseBG/ButtonClose", ViewDef.ViewEventType.ButtonClick,
            SoundId = SoundIdDef.UIClick)]
        public void OnCloseClick()
        {
            if (_isClickClose)
            {
                return;
            }

            // This flag stays set, so it blocks repeated clicks during the animation.
            _isClickClose = true;
            CloseSelf().Forget();
        }
        
        private async UniTaskVoid CloseSelf()
        {
            AnimationUtils.ResetThenPlayByName(Transform, "TongYongXiaoShi",true);
            // Recycle follows a fixed delay, not the animation's end.
            await UniTask.Delay(1000);
            Recycle();
        }
    }
}
