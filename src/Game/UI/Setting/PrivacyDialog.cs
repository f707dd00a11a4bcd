/*
 * Shows a title and scrollable body taken from a DialogContext. The dialog closes with the shared
 * panel-close animation when the background or the close button is tapped, and a guard flag lets
 * the close run at most once.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Scenes.Board;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.Setting
{
    [Asset(@"Assets/Bundles/UI/UIView/Setting/Prefabs/PrivacyDialog.prefab")]
    public class PrivacyDialog : UIItem
    {
        #region Path

        [Component("SafeArea/PanelBG/TextTitle")]
        public UIText TextTitle;

        [Component("SafeArea/PanelBG/ScrollContent/Viewport/Content/Text")]
        public UIText TextContent;


        #endregion

        private bool _isClickClose;

        protected override UniTask<bool> OnOpen(object context)
        {
            // The context must be a DialogContext; with 'as', any other type gives null and the
            // next line throws.
            var dialogContext = context as DialogContext;
            TextTitle.text = dialogContext.Title;
            TextContent.text = dialogContext.Content;
            return base.OnOpen(context);
        }

        [ComponentEvent("/")]
        [ComponentEvent("SafeArea/PanelBG/ButtonClose")]
        public async UniTaskVoid OnButtonCloseClick()
        {
            // Ignores taps once closing has started or once the GameObject is gone, so Recycle is
            // reached at most once.
            if (_isClickClose || GameObject == null)
                return;

            _isClickClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
    }
}
