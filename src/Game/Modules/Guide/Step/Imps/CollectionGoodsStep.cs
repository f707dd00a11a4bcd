/*
 * Guide step that opens the collect-goods guide popup and waits for the step's finish condition,
 * if the config defines one. After that it runs the base finish hook and recycles the popup.
 */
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
    /// 收集物品指引
    /// </summary>
    public class CollectionGoodsStep : GuideStep
    {
        private GuideCollectGoodsPopup _guideCollectGoodsPopup;

        public CollectionGoodsStep(int groupId, int stepId) : base(groupId, stepId)
        {
        }

        public override async UniTask StartGuideStep()
        {
            GuidePrepare();

            var finishCondition = GuideFinishConditionFactory
                .CreateGuideFinishCondition(GuideGroupId, GuideStepId, _token);
            // The condition is armed before the popup opens. With no condition configured, the
            // factory returns null and the step finishes as soon as the popup is shown.
            finishCondition?.SetupFinishCondition();
            
            // 打开指引专用物品收集界面
            await OpenCollectionGoodsPanel();
            
            if (finishCondition != null)
            {
                await finishCondition.WaitForStepFinish();
            }

            FinishGuideStep();
        }

        public override void FinishGuideStep()
        {
            GuideStepFinish();
            _guideCollectGoodsPopup?.Recycle();
        }

        private async UniTask OpenCollectionGoodsPanel()
        {
            var parameterContext = GetParameterContext();
            var panel = await View.CreateTopView<GuideCollectGoodsPopup>(_token, parameterContext);
            _guideCollectGoodsPopup = panel;
        }
    }
}
