/*
 * A popup window with an icon image that can only be closed. Clicking the root, the close button
 * or the cancel button recycles the panel. The opening step just passes through to the base panel.
 */
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Game.Common;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using vFrame.Core.Singletons;
using vFrame.UI;
using XlsxConvert.Auto.LevelConf;

namespace Hotfix.Game.UI.Home
{
    [Asset("Assets/Bundles/UI/UIView/Home/Prefabs/ShovelDialog.prefab", false)]
    [UIView("Window", false, false)]
    public class ShovelDialog : UIPanel
    {
        [Component("SafeArea/PanelBG/PanelContent/ImageIcon")]
        public UIImage ImageIcon;

        protected override UniTask<bool> OnOpen(object context)
        {
            return base.OnOpen(context);
        }

        [ComponentEvent("", ViewDef.ViewEventType.ButtonClick)]
        public void OnBtnShovelClick()
        {
        }
        
        /// <summary>
        /// The three attributes bind the root, the close button and the cancel button to the same
        /// handler.
        /// </summary>
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick)]
        [ComponentEvent("SafeArea/PanelBG/ButtonClose", ViewDef.ViewEventType.ButtonClick)]
        [ComponentEvent("SafeArea/PanelBG/ButtonCancel", ViewDef.ViewEventType.ButtonClick)]
        public void OnBtnCloseClick()
        {
            Recycle();
        }
    }
}
