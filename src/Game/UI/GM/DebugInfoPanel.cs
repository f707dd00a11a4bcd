/*
 * Displays live debug text about the universal trigger module, rebuilt on a timer while the panel
 * is open. Opening attaches the timer and closing cancels it. Each tick clears a shared builder,
 * appends the running and waiting trigger dumps, and copies the result into the text component.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.UniversalTriggers;
using System.Text;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.GM
{
    [UIView(UIDialogGroupName.Notification)]
    [Asset("Assets/Bundles/UI/UIView/GM/Prefabs/DebugInfoPanel.prefab")]
    public class DebugInfoPanel : UIPanel
    {
        /// <summary>
        /// Reused across ticks and cleared at the start of each update, so the text does not
        /// accumulate.
        /// </summary>
        private readonly StringBuilder _sb = new StringBuilder();
        
        [Component("SafeArea/Scroll View/Viewport/TextContent")]
        public UIText TextContent;
        
        private Timer _timer;

        protected override UniTask<bool> OnOpen(object context)
        {
            var result = base.OnOpen(context);
            StartTimer();
            return result;
        }
        
        protected override bool OnClose()
        {
            StopTimer();
            return base.OnClose();
        }

        private void StartTimer()
        {
            _timer = AttachTimer(1, null, OnUpdate, true, false);
        }

        private void StopTimer()
        {
            _timer?.Cancel();
            // Nulled after cancelling, so a later StopTimer call skips Cancel.
            _timer = null;
        }

        private void OnUpdate(float obj)
        {
            _sb.Clear();
            CreateDebugInfo(_sb);
            TextContent.text = _sb.ToString();
        }

        private void CreateDebugInfo(StringBuilder sb)
        {
            LoadUTMDebugInfo(sb);
        }

        private void LoadUTMDebugInfo(StringBuilder sb)
        {
            sb.AppendLine($"UTM Debug Info: ");
            
            var utm = View.GetModule<UniversalTriggerModule>();

            sb.AppendLine($"  - Running Triggers:");
            var runningTriggers = utm.GetRunningTriggers();
            if (runningTriggers.Count > 0)
            {
                // Running triggers are listed from last to first, each labelled with its list
                // index, so three entries print as 2, 1, 0.
                for (var i = runningTriggers.Count - 1; i >= 0; i--)
                {
                    sb.AppendLine($"    {i}. {runningTriggers[i].Dump()}");
                }
            }
            else
            {
                sb.AppendLine($"    <None>");
            }
            
            sb.AppendLine($"  - Waiting Triggers:");
            var waitingTriggers = utm.GetWaitingTriggers();
            if (waitingTriggers.Count > 0)
            {
                // Waiting triggers keep list order and are numbered from 0. An empty list prints a
                // single None line instead.
                for (var i = 0; i < waitingTriggers.Count; i++)
                {
                    sb.AppendLine($"    {i}. {waitingTriggers[i].Dump()}");
                }
            }
            else
            {
                sb.AppendLine($"    <None>");
            }
        }
    }
}
