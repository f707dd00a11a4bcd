/*
 * Guide step that arms the step's finish condition, opens the hollow guide popup and waits for the
 * condition's task. Once that task completes, the base finish hook runs and the popup is recycled.
 */
using System;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Guide.FinishCondition.Imps;
using Hotfix.Game.UI;
using Hotfix.Game.UI.Guide;
using vFrame.Core.Base;
using vFrame.Core.Loggers;
using XlsxConvert.Auto.GuideConf;

namespace Hotfix.Game.Modules.Guide.Step.Imps
{
    /// <summary>
    /// 拖动合成指引
    /// </summary>
    public class DragGoodsMergeStep : GuideStep
    {
        private GuideHollowPopup _guideHollowPopup;
        
        public DragGoodsMergeStep(int groupId, int stepId) : base(groupId, stepId)
        {
        }

        public override async UniTask StartGuideStep()
        {
            GuidePrepare();

            var finishCondition = GuideFinishConditionFactory
                .CreateGuideFinishCondition(GuideGroupId, GuideStepId, _token);
            // The condition is used without a null check, so this step type needs a config record
            // whose finish condition type the factory maps.
            finishCondition.SetupFinishCondition();

            await CreateGuideView();

            await finishCondition.WaitForStepFinish();
            
            FinishGuideStep();
        }

        public override void FinishGuideStep()
        {
            GuideStepFinish();
            _guideHollowPopup?.Recycle();
        }

        
        private async UniTask CreateGuideView()
        {
            await OpenHollowPopup();
        }

        /// <summary>
        /// 创建点击任意滚动引导面板
        /// </summary>
        private async UniTask OpenHollowPopup()
        {
            var parameterContext = GetParameterContext();
            var panel = await View.CreateTopView<GuideHollowPopup>(_token, parameterContext);
            _guideHollowPopup = panel;
        }
    }
}
