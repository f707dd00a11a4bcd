/*
 * A window panel that recycles itself whenever its root is clicked; opening and refreshing are
 * passed on to the base panel.
 */
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Npc;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.UI;

namespace Hotfix.Game.UI.Worker
{
    [Asset("Assets/Bundles/UI/UIView/Worker/Prefabs/WorkerHelpPanel.prefab")]
    [UIView("Window")]
    public class WorkerHelpPanel : UIPanel
    {
        /// <summary>
        /// Reports success whatever the base open returns.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            return true;
        }

        /// <summary>
        /// Runs the base refresh first and UpdateView after it, and reports success whatever the
        /// base refresh returns.
        /// </summary>
        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            UpdateView();
            return true;
        }
        
        private void UpdateView()
        {
            
        }

        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick,
            0, 0, false, SoundIdDef.UIClick)]
        public void OnBackgroundClick()
        {
            Recycle();
        }
    }
}
