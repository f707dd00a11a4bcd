/*
 * Shows a short text tip that closes itself. OnOpen sets the text from a string context and starts
 * an 1800 ms timer, and after that the panel recycles. The timer uses the destroy token, so
 * destroying the panel first cancels it. Two public methods let a caller show the title effect,
 * one of them also playing the activation animation.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.Setting
{
    [Asset("Assets/Bundles/UI/UIView/Setting/Prefabs/TipDialog.prefab")]
    [UIView("Dialog")]
    public class TipDialog : UIPanel
    {
        [Component("SafeArea/PanelBG/TextContent")] public UIText TextContent;
        [Component("/")] public Animation Ani;
        [GameObject("EFF_TouXianJiHuo")] public GameObject EffTitleActivateObj;
        protected override UniTask<bool> OnOpen(object context)
        {
            EffTitleActivateObj.SetActive(false);
            // The context must be a string; it is cast directly.
            TextContent.text = (string) context;
            // The timer is started without being awaited, so opening finishes at once and the tip
            // stays up for 1800 ms.
            CloseSelf().Forget();
            return base.OnOpen(context);
        }

        public void PlayTitleWearAni()
        {            
            EffTitleActivateObj.SetActive(true);
        }
        
        public void PlayTitleActivateAni()
        {
            // Resetting first makes the activation animation play from its start, even if it was
            // playing before.
            Ani.Reset();
            Ani.Play("TouXianJiHuo");
            EffTitleActivateObj.SetActive(true);
        }
        
        private async UniTaskVoid CloseSelf()
        {
            await UniTask.Delay(1800,cancellationToken: GetDestroyCancellationToken());
            Recycle();
        }
    }
}
