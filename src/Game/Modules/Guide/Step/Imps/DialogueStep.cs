/*
 * Guide step that shows one dialogue panel, chosen by the step record's TalkType, and ends when
 * that panel is recycled. A finish condition, when configured, is set up before the panel opens,
 * but its task is not awaited here. The step's end depends only on the panel.
 */
using System;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Guide.FinishCondition.Imps;
using Hotfix.Game.UI.Guide;
using vFrame.Core.Loggers;
using XlsxConvert.Auto.GuideConf;

namespace Hotfix.Game.Modules.Guide.Step.Imps
{
    /// <summary>
    /// 对话指引
    /// </summary>
    public class DialogueStep : GuideStep
    {
        /// <summary>
        /// 引导界面
        /// </summary>
        private GuidePanel _panel;

        public DialogueStep(int groupId, int stepId) : base(groupId, stepId)
        {
        }

        public override async UniTask StartGuideStep()
        {
            GuidePrepare();
            GuideFinishConditionFactory
                .CreateGuideFinishCondition(GuideGroupId, GuideStepId, _token)
                ?.SetupFinishCondition();
            
            await OpenTalkPanel();
            
            FinishGuideStep();
        }

        public override void FinishGuideStep()
        {
            GuideStepFinish();
            _panel?.Recycle();
        }

        
        private async UniTask OpenTalkPanel()
        {
            var stepRecord = GuideUtils.GetGuideStep(GuideGroupId, GuideStepId);
            var parameterContext = GetParameterContext();

            // Each talk type maps to its own panel class, all held through the GuidePanel field.
            // An unmapped value throws ArgumentOutOfRangeException, which ends the step's task
            // with that exception.
            var type = (GuideTalkType)stepRecord.TalkType;
            switch (type)
            {
                case GuideTalkType.Normal:
                    var panel = await View.CreateTopView<GuideNormalTalkPanel>(_token, parameterContext);
                    _panel = panel;
                    break;
                case GuideTalkType.Awake:
                    var awakePanel = await View.CreateTopView<GuideAwakeTalkPanel>(_token, parameterContext);
                    _panel = awakePanel;
                    break;
                case GuideTalkType.MergeTips:
                    var mergePanel = await View.CreateTopView<GuideMergeTalkPanel>(_token, parameterContext);
                    _panel = mergePanel;
                    break;
                case GuideTalkType.HeroLevelUpTips:
                    var heroLevelUpPanel = await View.CreateTopView<GuideHeroLevelUpTips>(_token, parameterContext);
                    _panel = heroLevelUpPanel;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();                
            }
            
            // The step returns only after this wait, which takes the step's token; FinishGuideStep
            // then runs the base hook and calls Recycle on the stored panel.
            await _panel.WaitForRecycle(_token);
        }
    }
}
