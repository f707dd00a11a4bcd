/*
 * MergeTipsContext pairs a goods id with the next goods id. SellTipDialog is a window prefab whose
 * root, close button and OK button all share one handler that plays the closing animation and then
 * recycles the dialog.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using vFrame.UI;

namespace Hotfix.Game.UI.Home
{
    #region Args
    /// <summary>
    /// Both ids are set only through the constructor.
    /// </summary>
    public class MergeTipsContext
    {
        public int GoodsId;
        public int NextGoodsId;

        public MergeTipsContext(int goodsId, int nextGoodsId)
        {
            GoodsId = goodsId;
            NextGoodsId = nextGoodsId;
        }
    }
    #endregion

    #region Model
    [Asset("Assets/Bundles/UI/UIView/Home/Prefabs/SellTipDialog.prefab")]
    [UIView("Window")]
    public class SellTipDialog : UIPanel
    {
        [Component("/")]
        public Animation Animation;

        #endregion

        #region UIEvent
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick)]
        [ComponentEvent("SafeArea/PanelBG/ButtonClose", ViewDef.ViewEventType.ButtonClick)]
        [ComponentEvent("SafeArea/PanelBG/ButtonOk", ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            // Recycle runs only after the awaited animation finishes, so the dialog stays on
            // screen while it plays.
            await Animation.PlayUntilFinished("TongYongXiaoShi", GetDestroyCancellationToken(),0);
            Recycle();
        }
        #endregion
    }
}
