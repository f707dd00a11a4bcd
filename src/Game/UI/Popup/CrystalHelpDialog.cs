/*
 * A help dialog for the goods entity passed on open, with two ways to close. The close button
 * plays the panel close animation once, guarded by _isClickClose. A click on the root recycles at
 * once.
 */
using System;
using Cysharp.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Activity;
using Hotfix.Generate;
using vFrame.UI;
using static Hotfix.Common.Constant.ViewDef;
using UIPanel = Hotfix.Engine.UI.UIPanel;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/CrystalHelpDialog.prefab")]
    [UIView(UIDepth.Dialog)]
    public class CrystalHelpDialog : UIPanel
    {
        private GoodsEntity _expEntity;
        private bool _isClickClose;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);

            _expEntity = context as GoodsEntity;
            
            await Refresh();

            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);


            return true;
        }

        [ComponentEvent("SafeArea/ImageBG/ImageCloseBg/ButtonClose", ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            // The flag stays set, so clicks during the close animation are ignored.
            if (_isClickClose || GameObject == null)
            {
                return;
            }
            _isClickClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
        
        [ComponentEvent("/", ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public void OnBackgroundClick()
        {
            // This path has no animation and no guard, so the panel is recycled immediately.
            Recycle();
        }
    }
}
