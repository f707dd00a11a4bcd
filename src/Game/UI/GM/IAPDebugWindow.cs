/*
 * Shows IAP debugging tools: six test-step toggles, the IAP log file contents, and buttons to
 * reload or copy the log, clear local orders and close. On open it registers toggle listeners,
 * loads the log and selects the toggle that matches PayModule's current test case.
 */
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Pay;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.GM
{
    [UIView(UIDialogGroupName.Window, false, true)]
    [Asset("Assets/Bundles/UI/UIView/GM/Prefabs/IAPDebugWindow.prefab")]
    [Sound(SoundIdDef.UIOpen, SoundIdDef.UIClose)]
    public class IAPDebugWindow : UIPanel
    {
        [Component("SafeArea/TextSettings/ToggleGroup")]
        public UIToggleGroup ToggleGroup;

        [Component("SafeArea/TextSettings/ToggleGroup/ToggleStep${range}", 1, 6)]
        public List<UIToggle> ToggleSteps;

        [Component("SafeArea/ScrollViewLog/Viewport/Content")]
        public UIText LogContent;

        protected override UniTask<bool> OnOpen(object context)
        {
            // The base open task is started but not awaited before the toggles and log are set up,
            // and that same task is returned to the caller.
            var openTask = base.OnOpen(context);

            RegisterToggles();
            RefreshLogs();
            ReadDebugStep();

            return openTask;
        }
        
        private void RegisterToggles()
        {
            foreach (var toggle in ToggleSteps)
            {
                toggle.onValueChanged.AddListener(OnToggleValueChanged);
            }
        }

        private void OnToggleValueChanged(bool value)
        {
            UpdateDebugStep();
        }

        private void ReadDebugStep()
        {
            var currentTestCase = View.GetModule<PayModule>().GetTestCase();

            // Test cases are numbered from 1 while the toggle list starts at 0, so case 3 selects
            // ToggleSteps[2]. Zero, negative values or values above the toggle count leave every
            // toggle as it is.
            var index = currentTestCase - 1;
            if (index < 0 || index >= ToggleSteps.Count)
            {
                return;
            }

            ToggleSteps[index].isOn = true;
        }
        
        private void UpdateDebugStep()
        {
            // Takes the first active toggle in the group. If none is active, the method returns
            // early.
            var toggle = ToggleGroup.ActiveToggles().FirstOrDefault();
            if (!toggle)
            {
                return;
            }

            var index = ToggleSteps.IndexOf(toggle as UIToggle);
        }
        
        [ComponentEvent("SafeArea/ButtonRefreshLogs")]
        public void OnButtonRefreshLogsClick()
        {
            RefreshLogs();
        }
        
        [ComponentEvent("SafeArea/ButtonCopy")]
        public void OnButtonCopyClick()
        {
            // The displayed text goes to the system clipboard before the notification appears,
            // including any error message shown in place of the log.
            GUIUtility.systemCopyBuffer = LogContent.text;
            Singleton<HotfixApp>.Instance()
                .GetUIManager()
                .AddTextNotification("已复制到系统剪贴板");
        }
        
        [ComponentEvent("SafeArea/ButtonClose")]
        public void OnButtonCloseClick()
        {
            Recycle();
        }
        
        [ComponentEvent("SafeArea/ButtonClearOrders")]
        public void OnButtonClearLocalOrderClick()
        {
            var payModule = View.GetModule<PayModule>();
            payModule.ClearLocalOrders();
        }
        
        private void RefreshLogs()
        {
            try
            {
                // Each refresh reads the whole file at the path given by the app's IAP controller.
                var logs = File.ReadAllText(vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetIAPController().GetLogFilePath());
                LogContent.text = logs;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file, is shown in the log area with the exception
                // text instead of being thrown.
                LogContent.text = $"Read IAP logs failed. \n{ex}";
            }
        }
    }
}
