/*
 * Draws one selectable avatar icon in the icon picker. Open takes the icon's list index as its
 * context. SetLockedState and SetClickListener are set by the owning dialog. A click on a locked
 * icon shows a tip. A click on an unlocked icon that is not already selected marks it selected and
 * passes itself and its index to the listener, which clears the previous selection.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using System;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
namespace Hotfix.Game.UI.Setting
{
    public class ButtonUserIcon : UIItem
    {
        [Component("/")] public UIButton ButtonSelected;
        [Component("Mask/Icon")] public UIImage Icon;
        [GameObject("Locked")] public GameObject Locked;
        
        private Func<ButtonUserIcon, int, UniTask> _clickFunc;
        private int _iconIndex;
        private bool _isLocked;
        
        public override UniTask<bool> Open(object context = null)
        {
            // The context must be a boxed int, and it becomes the index reported on click.
            _iconIndex = (int)context;
            return base.Open(context);
        }

        public async UniTask RefreshIcon(string iconPath)
        {
            // A blank path leaves the current sprite in place.
            if (string.IsNullOrWhiteSpace(iconPath))
            {
                return;
            }
            Icon.sprite = await LoadAssetAsync<Sprite>(iconPath);
        }
        
        public void SetLockedState(bool isLocked)
        {
            _isLocked = isLocked;
            Locked.SetActive(isLocked);
        }

        public void SetClickListener(Func<ButtonUserIcon, int, UniTask> func)
        {
            _clickFunc = func;
        }
        
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, SoundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnIconClick()
        {
            if (_isLocked)
            {
                // A locked icon shows a short tip and never changes the selection or calls the
                // listener.
                await View.CreateTopView<TipDialog>(GetDestroyCancellationToken(), (object)LocalizationUtils.GetLocalizedText("ID_SETTING_ICON_LOCKED"));
                return;
            }
            // Clicking the icon that is already selected does nothing.
            if (ButtonSelected.Selected)
            {
                return;
            }
            // The icon selects itself before the listener runs. The listener only has to deselect
            // the previous icon.
            ChangeSelected(true);
            if (_clickFunc == null)
            {
                return;
            }
            await _clickFunc(this, _iconIndex);
        }

        public void ChangeSelected(bool isSelected)
        {
            ButtonSelected.Selected = isSelected;
        }
    }
}
