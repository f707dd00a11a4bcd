/*
 * Shows the buy dialog for the TimeLimitGiftObj passed as its open context. The goto button looks
 * up that gift's PayConf Gift record by GiftId and opens its AddrLink through Application.OpenURL.
 * Nothing happens when there is no record or the link is empty. The close button plays the shared
 * "TongYongXiaoShi" animation, waits one second and recycles the dialog.
 */
using Game.Utils;
using Hotfix.Engine.Base;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.TimeLimitGift;
using UnityEngine;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.UI.Attributes;
using vFrame.Core.Singletons;
using XlsxConvert.Auto;
using PayConf = XlsxConvert.Auto.PayConf;

namespace Hotfix.Game.UI.TimeLimitGift
{
    [Asset("Assets/Bundles/UI/UIView/TimeLimitGift/Prefabs/GiftBuyDialog.prefab", false)]
    [UIView("Dialog", false, false)]
    public class GiftBuyDialog : UIPanel
    {
        private bool _isClickClose;
        private TimeLimitGiftObj _data;

        protected override async UniTask<bool> OnOpen(object context)
        {
            // _data is stored before the base open so OnButtonGotoClick can read _data.GiftId
            // later.
            _data = (TimeLimitGiftObj) context;
            
            await base.OnOpen(context);
            // The result of the base open is ignored; opening always reports true.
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

            // The flag stays set, so a second click during the 1-second close delay does nothing.
            _isClickClose = true;
            CloseSelf().Forget();
        }
        
        private async UniTaskVoid CloseSelf()
        {
            AnimationUtils.ResetThenPlayByName(Transform, "TongYongXiaoShi",true);
            // Recycle follows a fixed 1000 ms wait, not the animation's actual end, so the
            // animation must finish within that time to be seen in full.
            await UniTask.Delay(1000);
            Recycle();
        }
              
        [ComponentEvent("SafeArea/ImageBG/ButtonGoto", ViewDef.ViewEventType.ButtonClick,
        SoundId = SoundIdDef.UIClick)]
        public void OnButtonGotoClick()
        {
            // The record is read on every click, so changes in the config are picked up without
            // reopening the dialog.
            var record = Singleton<global::Game.GameApp>.Instance().GetConfigReader().GetRecord<PayConf.PayConf_Gift_Record>("GiftId",_data.GiftId);
            if(record != null && !string.IsNullOrEmpty(record.AddrLink))
            {
                Application.OpenURL(record.AddrLink);
            }
        }
    }
}
