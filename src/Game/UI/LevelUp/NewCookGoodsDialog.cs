/*
 * Shows a dialog that uses the default panel opening, always reports a successful open, and
 * recycles itself when its Image child is clicked.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using vFrame.UI;
using static Hotfix.Common.Constant.ViewDef;

namespace Hotfix.Game.UI.LevelUp
{
    [Asset("Assets/Bundles/UI/UIView/LevelUp/Prefabs/NewCookGoodsDialog.prefab")]
    
    [UIView("Dialog")]
    public class NewCookGoodsDialog : UIPanel
    {
        [GameObject("SafeArea/CookGoods")]
        public GameObject CookGoods;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            return true;
        }

        [ComponentEvent("Image", ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public void OnCloseClick()
        {
            Recycle();
        }
    }
}
