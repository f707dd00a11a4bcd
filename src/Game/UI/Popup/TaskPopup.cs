/*
 * Theme-task marker. OnOpen takes the task id from an int context and shows a red point when
 * ThemeTaskModule reports an available task for it. ChangeThemeTaskState events keep the red point
 * current. A click opens ThemeIslandDialog as a top view with the same task id.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.UI.ThemeIsland;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;
using UnityEngine;
using UnityEngine.UI;
using Image = vFrame.UI.UIImage;
using Text = vFrame.UI.UIText;
using Hotfix.Engine.UI.Attributes;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/TaskPopup.prefab")]
    public class TaskPopup : UIObject
    {
        private ThemeTaskModule _themeTaskModule = GetModule<ThemeTaskModule>();
        private int _taskId;
        [GameObject("RedPoint")]
        public GameObject RedPoint;

        protected override async UniTask<bool> OnOpen(object context)
        {
            // This is an unboxing cast, so the context must be a boxed int; anything else throws
            // before base.OnOpen runs.
            _taskId = (int)context;
            await base.OnOpen(context);
            SetRedPoint();
            return true;
        }

        private void SetRedPoint()
        {
            // Runs on open and on every ChangeThemeTaskState event, whatever the event's payload.
            var hasFinishTasks = _themeTaskModule.CheckHasAvailableTask(_taskId);
            RedPoint.SetActive(hasFinishTasks);
        }

        [ComponentEvent("PanelBG", ViewDef.ViewEventType.ButtonClick, 0, 0, false, SoundIdDef.UIClick)]
        public async UniTaskVoid OnClick()
        {
            // The dialog is tied to this popup's destroy token and receives the task id as its
            // context.
            await CreateTopView<ThemeIslandDialog>(GetDestroyCancellationToken(), _taskId);
        }
        
        [Event(EventIdDef.ChangeThemeTaskState)]
        public void OnChangeThemeTaskState(IEvent e)
        {
            SetRedPoint();
        }
    }
}
