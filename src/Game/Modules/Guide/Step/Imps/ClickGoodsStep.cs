/*
 * Guide step finished by a click. It opens the collect-goods guide popup and listens for the
 * GuideClickGoods event on the game's dispatcher. When that event arrives, the wait completes, the
 * base finish hook runs and the popup is recycled.
 */
using Cysharp.Threading.Tasks;
using vFrame.Core.Singletons;
using Game;
using Game.Constant;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.UI.Guide;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using XlsxConvert.Auto.GuideConf;

namespace Hotfix.Game.Modules.Guide.Step.Imps
{
    /// <summary>
    /// 点击商品UI（点击放大完成指引）
    /// </summary>
    public class ClickGoodsStep : GuideStep
    {
        private GuideCollectGoodsPopup _guideCollectGoodsPopup;

        private UniTaskCompletionSource _uniTaskCompletionSource;
        private uint _handle;

        public ClickGoodsStep(int groupId, int stepId) : base(groupId, stepId)
        {
        }

        public override async UniTask StartGuideStep()
        {
            GuidePrepare();
            
            await OpenCollectionGoodsPanel();
            
            var dispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            // The listener is added only after the popup is open, so a click event raised earlier
            // does not complete the step.
            _handle = dispatcher.AddEventListener(TryToSetResult, EventIdDef.GuideClickGoods);
            await WaitGuideClickGoods();
            
            FinishGuideStep();
        }
        
        private UniTask WaitGuideClickGoods()
        {
            _uniTaskCompletionSource = new UniTaskCompletionSource();
            // Cancelling the token cancels this wait, so the await in StartGuideStep throws and
            // FinishGuideStep is not reached.
            _token.Register(() => _uniTaskCompletionSource.TrySetCanceled());
            return _uniTaskCompletionSource.Task;
        }

        private void TryToSetResult(IEvent e)
        {
            // TrySetResult ignores any further events once the wait has ended.
            _uniTaskCompletionSource.TrySetResult();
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
