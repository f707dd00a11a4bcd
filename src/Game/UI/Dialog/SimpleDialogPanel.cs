/*
 * Shows a two-button dialog whose labels come from a DialogContext and whose behaviour the caller
 * sets through setters: a listener for each button, close animation, red button visibility, and
 * closing on a tap of the root. All three click handlers share _isClick, so only one close can
 * start at a time. A listener that returns false keeps the dialog open and clears _isClick so the
 * user can click again. CloseSelf optionally awaits the panel close animation before recycling.
 */
using System;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.Views.Components;
using Hotfix.Game.Scenes.Board;
using UnityEngine;
using vFrame.Core.Loggers;
using vFrame.UI;
using GameObject = UnityEngine.GameObject;

namespace Hotfix.Game.UI.Dialog
{
    [Asset(Constant.AssetPathUI + "UICommon/Dialogs/Prefabs/SimpleDialog.prefab")]
    [Sound(SoundIdDef.UIOpen, SoundIdDef.UIClose)]
    [UIView("Dialog", false, false)]
    public class SimpleDialogPanel : UIPanel
    {
        [Component("SafeArea/PanelBG/TextTitle")]
        public UIText Title;

        [Component("SafeArea/PanelBG/TextContent")]
        public UIText Content;

        [Component("SafeArea/PanelBG/GroupButton/ButtonRed/Text")]
        public UIText RedButtonText;

        [Component("SafeArea/PanelBG/GroupButton/ButtonGreen/Text")]
        public UIText GreenButtonText;

        [GameObject("SafeArea/PanelBG/GroupButton/ButtonRed")]
        public GameObject RedObj;

        #region Field

        /// <summary>
        /// When true, the close animation is awaited before the panel is recycled.
        /// </summary>
        private bool _playCloseAni;
        /// <summary>
        /// Shared by all three click handlers; stays true once a close has started, so further
        /// clicks are ignored.
        /// </summary>
        private bool _isClick;
        /// <summary>
        /// False by default, so taps on the root are ignored unless the caller enables them.
        /// </summary>
        private bool _isOutOfTouchClosure;
        private Func<bool> _redButtonClick;

        private Func<bool> _greenButtonClick;

        #endregion

        protected override UniTask<bool> OnOpen(object context)
        {
            var dialogContext = context as DialogContext;
            Title.text = dialogContext.Title;
            Content.text = dialogContext.Content;
            RedButtonText.text = dialogContext.RedBtnText;
            GreenButtonText.text = dialogContext.GreenBtnText;
            return base.OnOpen(context);
        }

        public void SetRedButtonClickListener(Func<bool> action)
        {
            _redButtonClick = action;
        }

        public void SetGreenButtonClickListener(Func<bool> action)
        {
            _greenButtonClick = action;
        }

        public void SetCloseAnimation(bool isPlay)
        {
            _playCloseAni = isPlay;
        }

        public void SetRedButtonShow(bool isShow)
        {
            // Only hides the red button; the close button is still bound to OnRedButtonClick and
            // runs the red listener.
            RedObj.SetActive(isShow);
        }

        public void SetOutOfTouchClosure(bool isClose)
        {
            _isOutOfTouchClosure = isClose;
        }

        #region ButtonClick

        /// <summary>
        /// The red button and the close button share this handler and the red listener.
        /// </summary>
        [ComponentEvent("SafeArea/PanelBG/GroupButton/ButtonRed", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UICancel)]
        [ComponentEvent("SafeArea/PanelBG/ButtonClose", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UICancel)]
        public async UniTaskVoid OnRedButtonClick()
        {
            if (_isClick) return;
            _isClick = true;
            // A missing listener closes the dialog; a listener returning false keeps it open and
            // releases the click lock.
            if (_redButtonClick == null || _redButtonClick.Invoke())
            {
                await CloseSelf();
            }
            else
            {
                _isClick = false;
            }
        }

        [ComponentEvent("SafeArea/PanelBG/GroupButton/ButtonGreen", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIConfirm)]
        public async UniTaskVoid OnGreenButtonClick()
        {
            if (_isClick) return;
            _isClick = true;
            if (_greenButtonClick == null || _greenButtonClick.Invoke())
            {
                await CloseSelf();
            }
            else
            {
                _isClick = false;
            }
        }

        /// <summary>
        /// The path "/" binds the panel root, so this handles taps outside the buttons.
        /// </summary>
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonCloseClick()
        {
            // Returns when root taps are disabled or a close is already running; no listener is
            // called on this path.
            if (!_isOutOfTouchClosure || _isClick) return;
            _isClick = true;
            await CloseSelf();
        }

        #endregion

        private async UniTask CloseSelf()
        {
            if (_playCloseAni)
            {
                // The destroy token ties the animation wait to the panel's lifetime.
                await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            }
            Recycle();
        }
    }
}
