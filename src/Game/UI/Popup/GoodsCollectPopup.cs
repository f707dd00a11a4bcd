/*
 * Shows a two-button dialog that both close it: each button plays the panel close animation and
 * then recycles the panel. _isClose lets only the first click act, so a second tap during the
 * animation does nothing. The green button also dispatches GoodsCollectOn with false, but only
 * while the setting module reports goods collection as on. SetCloseFunc stores a function for
 * later use.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Setting;
using System;
using UnityEngine;
using vFrame.Core.Singletons;
using vFrame.Core.Utils;
using vFrame.UI;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/GoodsCollectPopup.prefab")]
    [Sound(SoundIdDef.UIOpen, SoundIdDef.UIClose)]
    [UIView("Dialog")]
    public class GoodsCollectPopup : UIPanel
    {
        private readonly SettingModule _settingModule = GetModule<SettingModule>();
        private bool _isClose;
        private Func<int> _closeFunc;

        [Component("SafeArea/PanelBG/TextContent")]
        public UIText TextContent;

        [ComponentEvent("SafeArea/PanelBG/GroupButton/ButtonRed")]
        public async UniTaskVoid OnBtnCancelClick()
        {
            if (_isClose) return;
            // This is set before the await so that a second tap on either button returns early.
            _isClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }

        [ComponentEvent("SafeArea/PanelBG/GroupButton/ButtonGreen")]
        public async UniTaskVoid OnBtnUseClick()
        {
            if (_isClose) return;
            _isClose = true;

            // The event carries false and is sent only when the setting is currently on.
            if (_settingModule.IsGoodsCollectOn())
                GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GoodsCollectOn, false);
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }

        public void SetCloseFunc(Func<int> closeFunc)
        {
            _closeFunc = closeFunc;
        }
    }
}
