/*
 * Shows a help text passed as the open context, lifts itself by half its height after a forced
 * layout pass, and recycles itself 2500 milliseconds later. The delay is tied to the view's
 * destroy cancellation token. A context that is not a string makes the open fail.
 */
using Hotfix.Common.Constant;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views.Attributes;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/HelpPopup.prefab")]
    public class TimeCountdownProHelpPopup : UIItem
    {
        [Component("Text")]
        public UIText TextTip;
        [Component("/")]
        public RectTransform Rect;

        protected override UniTask<bool> OnOpen(object context)
        {
            if (context is not string text)
            {
                Debug.LogError("TimeCountdownProHelpPopup invalid context!");
                return UniTask.FromResult(false);
            }
            TextTip.text = text;
            ResetPosition();
            DelayRecycle().Forget();
            return base.OnOpen(context);
        }
        
        private void ResetPosition()
        {
            // Rebuilding first makes sizeDelta match the new text; for a height of 80 the anchored
            // y becomes 40.
            LayoutRebuilder.ForceRebuildLayoutImmediate(Rect);
            var position = Rect.anchoredPosition;
            position.y = Rect.sizeDelta.y * 0.5f;
            Rect.anchoredPosition = position;
        }
        
        private async UniTaskVoid DelayRecycle()
        {
            await UniTask.Delay(2500, cancellationToken: GetDestroyCancellationToken());
            Recycle();
        }
    }
}
