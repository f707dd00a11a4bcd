/*
 * Runs a guide step that waits for the UI element named by CommonParams to exist, then opens a
 * click-anywhere panel and finishes when that panel calls back. It shows the waiting panel and
 * listens for GuideFrameRegister until the element appears. It then opens the panel, plus a talk
 * panel for the BySelf type, and hides the waiting panel before awaiting the callback. Unlike the
 * button step, it sets up no finish condition and hooks no button. Cancelling the token cancels
 * whichever wait is pending.
 */
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.UI.Guide;
using vFrame.Core.Events;
using UnityEngine;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Guide.FinishCondition.Imps;
using Game;

namespace Hotfix.Game.Modules.Guide.Step.Imps
{
    public class ClickAnyStep : GuideStep
    {
        /// <summary>
        /// Completed when the target element is found or registered.
        /// </summary>
        private UniTaskCompletionSource _uniTaskCompletionSource;
        /// <summary>
        /// Completed by the click-any panel's callback.
        /// </summary>
        private UniTaskCompletionSource _uniTaskCompleteGuide;
        private uint _handle;
        private GuideClickAnyPanel _panel;
        private GuideTalkPanel _talkPanel;

        public ClickAnyStep(int groupId, int stepId) : base(groupId, stepId)
        {
        }

        public override async UniTask StartGuideStep()
        {
            Singleton<HotfixApp>.Instance().GetUIManager().ShowWaitingPanel();
            var dispatcher = vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher();
            // Subscribed before awaiting so a registration during the wait completes it;
            // FinishGuideStep removes it.
            _handle = dispatcher.AddEventListener(TryToSetResult, EventIdDef.GuideFrameRegister);
            await WaitGuideElementRegister();
            await OpenGuideClickAny();
            Singleton<HotfixApp>.Instance().GetUIManager().HideWaitingPanel();
            await WaitGuideComplete();
            FinishGuideStep();
        }

        /// <summary>
        /// Can also be called by the panel through GuideParameterContext, and null-conditional
        /// recycling skips panels that were never opened.
        /// </summary>
        public override void FinishGuideStep()
        {
            GuideStepFinish();
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().RemoveEventListener(_handle);

            _panel?.Recycle();
            _talkPanel?.Recycle();
        }

        public void TryToGetGuideElement()
        {
            var guide = GetModule<GuideModule>();
            var commonElementTransform = guide.GetGuideElement(GuideStepRecord.CommonParams);
            if (commonElementTransform != null && commonElementTransform.gameObject != null)
            {
                _uniTaskCompletionSource.TrySetResult();
            }
        }

        private UniTask WaitGuideElementRegister()
        {
            _uniTaskCompletionSource = new UniTaskCompletionSource();

            // The element may already exist, in which case the wait completes at once without any
            // event.
            TryToGetGuideElement();

            // Cancelling the token ends the wait as canceled, and the TrySet calls ignore any
            // later result.
            _token.Register(() =>
            {
                _uniTaskCompletionSource.TrySetCanceled();
            });
            
            return _uniTaskCompletionSource.Task;
        }
        
        private void TryToSetResult(IEvent e)
        {
            // Registrations for other elements are ignored.
            if (e.GetContext() as string != GuideStepRecord.CommonParams)
                return;
            _uniTaskCompletionSource.TrySetResult();
        }
        
        private void TryToSetCompleteGuideResult()
        {
            _uniTaskCompleteGuide.TrySetResult();
        }
        
        private UniTask WaitGuideComplete()
        {
            _uniTaskCompleteGuide = new UniTaskCompletionSource();

            _token.Register(() =>
            {
                _uniTaskCompleteGuide.TrySetCanceled();
            });
            
            return _uniTaskCompleteGuide.Task;
        }
        
        private async UniTask OpenGuideClickAny()
        {
            var param = GetParameterContext();
            var panel = await View.CreateTopView<GuideClickAnyPanel>(_token, param);
            _panel = panel;
            // The panel invokes this when the player clicks, which completes the wait created in
            // WaitGuideComplete.
            _panel.SetCallBack(TryToSetCompleteGuideResult);

            // The talk panel is opened only for the BySelf talk type.
            if (GuideStepRecord.TalkType != (int)GuideTalkType.BySelf)
                return;
            var talkPanel = await View.CreateTopView<GuideTalkPanel>(_token);
            _talkPanel = talkPanel;
            _talkPanel.SetData(GuideGroupId, GuideStepId);
            await _talkPanel.Refresh();
        }
    }
}
