/*
 * Guide step that opens the hollow grid popup with a finish callback in its parameter context,
 * then waits until the popup invokes that callback. The callback runs the base finish hook and
 * completes the wait, after which the popup is recycled.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Guide.Step;
using Hotfix.Game.UI;
using Hotfix.Game.UI.Guide;

namespace Hotfix.Game.Modules.Guide.Step.Imps
{
    /// <summary>
    /// 解锁格子指引
    /// </summary>
    public class LockGridStep : GuideStep
    {
        private GuideHollowGridPopup _guideHollowGridPopup;
        private UniTaskCompletionSource _uniTaskCompletionSource;

        public LockGridStep(int groupId, int stepId) : base(groupId, stepId)
        {
        }

        public override async UniTask StartGuideStep()
        {
            GuidePrepare();

            await OpenHollowPopup();

            await WaitGuideHollowGridPopup();

            FinishGuideStep();
        }

        /// <summary>
        /// This only recycles the popup; the base hook GuideStepFinish runs in TryToSetResult.
        /// </summary>
        public override void FinishGuideStep()
        {
            _guideHollowGridPopup?.Recycle();
        }

        private async UniTask OpenHollowPopup()
        {
            var parameterContext = GetParameterContext();
            // The popup completes the step by calling this action; without it, the wait below ends
            // only on cancellation.
            parameterContext.FinishGuideAction = TryToSetResult;
            var panel = await View.CreateTopView<GuideHollowGridPopup>(_token, parameterContext);
            _guideHollowGridPopup = panel;
            _guideHollowGridPopup?.Refresh();
        }

        private void TryToSetResult()
        {
            GuideStepFinish();
            _uniTaskCompletionSource.TrySetResult();
        }

        /// <summary>
        /// 等待引导遮罩全部播放完成
        /// </summary>
        /// <returns></returns>
        public UniTask WaitGuideHollowGridPopup()
        {
            _uniTaskCompletionSource = new UniTaskCompletionSource();
            // Cancelling the token cancels this task, so StartGuideStep throws before it reaches
            // FinishGuideStep.
            _token.Register(() => _uniTaskCompletionSource.TrySetCanceled());

            return _uniTaskCompletionSource.Task;
        }
    }
}
