/*
 * Guide camera panel on the Guide layer that adds nothing on open and calls Recycle after every
 * base refresh.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using vFrame.Core.Singletons;

namespace Hotfix.Game.UI.Guide
{
    /// <summary>
    /// 引导镜头效果
    /// </summary>
    [Asset("Assets/Bundles/UI/UIView/Guide/Prefabs/GuideCameraPanel.prefab")]
    [UIView("Guide", false)]
    public class GuideCameraPanel : UIPanel
    {
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            return true;
        }
        
        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            // Recycle runs right after base.OnRefresh, each time the panel is refreshed.
            this.Recycle();
            return true;
        }
    }
}
