/*
 * A tip window that closes when the root, the close button or the OK button is clicked. Each of
 * these clicks plays the "TongYongXiaoShi" animation on the root to its end and only then recycles
 * the panel.
 */
using System;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Game.Common;
using Hotfix.Game.Modules.Setting;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;
using XlsxConvert.Auto.LevelConf;

namespace Hotfix.Game.UI.Home
{
    [Asset("Assets/Bundles/UI/UIView/Home/Prefabs/ShovelTipDialog.prefab", false)]
    [UIView("Window", false, false)]
    public class ShovelTipDialog : UIPanel
    {
        [Component("/")]
        public Animation Animation;

        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick)]
        [ComponentEvent("SafeArea/PanelBG/ButtonClose", ViewDef.ViewEventType.ButtonClick)]
        [ComponentEvent("SafeArea/PanelBG/ButtonOk", ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            // The await uses the dialog's destroy token, and Recycle runs only after this await
            // completes.
            await Animation.PlayUntilFinished("TongYongXiaoShi", GetDestroyCancellationToken());
            Recycle();
        }
    }
}
