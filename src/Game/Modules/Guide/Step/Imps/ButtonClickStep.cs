/*
 * Runs a guide step that waits for the UI element named by CommonParams to exist, highlights it
 * with a panel and waits for the player to click it. StartGuideStep prepares the finish condition
 * and shows a waiting panel. It listens for element registration and guide click events, awaits
 * registration, hooks the element's UIButton and opens the panels. It then hides the waiting panel
 * and awaits the click before finishing. One completion source tracks registration and another the
 * click, which either the button's onClick or the GuideUiElementClickWhenGuide event completes.
 * Cancelling the token cancels the pending await, which throws out of StartGuideStep before
 * FinishGuideStep is reached there.
 */
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Guide.FinishCondition.Imps;
using Hotfix.Game.UI.Guide;
using vFrame.Core.Events;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
using Game;

namespace Hotfix.Game.Modules.Guide.Step.Imps
{
    public class ButtonClickStep : GuideStep
    {
        private UniTaskCompletionSource _uniTaskCompletionSource;
        private UniTaskCompletionSource _uniTaskCompletionClick;
        
        /// <summary>
        /// Dispatcher listener handles, released in FinishGuideStep.
        /// </summary>
        private uint _handle;
        private uint _handle2;
        
        private GuideButtonClick _panel;
        private GuideTalkPanel _talkPanel;

        public ButtonClickStep(int groupId, int stepId) : base(groupId, stepId)
        {
        }

        public override async UniTask StartGuideStep()
        {
            var finishConditionFactory = GuideFinishConditionFactory.CreateGuideFinishCondition(GuideGroupId, GuideStepId, _token);
            // The null-conditional call skips setup when the factory returns no condition object.
            finishConditionFactory?.SetupFinishCondition();
            
            Singleton<HotfixApp>.Instance().GetUIManager().ShowWaitingPanel();
            
            var dispatcher = vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher();
            // Listeners are added before awaiting so a registration or click event raised during
            // the wait is not missed.
            _handle = dispatcher.AddEventListener(TryToSetResult, EventIdDef.GuideFrameRegister);
            _handle2 = dispatcher.AddEventListener(TryToSetCompletionClickResult1, EventIdDef.GuideUiElementClickWhenGuide);
            await WaitGuideElementRegister();
            AddListenerToButton();
            await OpenGuideButtonClickPanel();
            Singleton<HotfixApp>.Instance().GetUIManager().HideWaitingPanel();
            await WaitGuideElementButtonClick();
            FinishGuideStep();
        }

        /// <summary>
        /// Can also be called by a panel through GuideParameterContext. Null-conditional recycling
        /// covers panels that were never opened, for example after an early cancel.
        /// </summary>
        public override void FinishGuideStep()
        {
            GuideStepFinish();
            var dispatcher = vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher();
            dispatcher.RemoveEventListener(_handle);
            dispatcher.RemoveEventListener(_handle2);
            
            var guide = GetModule<GuideModule>();
            var commonElementTransform = guide.GetGuideElement(GuideStepRecord.CommonParams);
            if (commonElementTransform != null)
            {
                var commonButton = commonElementTransform.GetComponent<UIButton>();
                if (commonButton != null)
                {
                    // Unhooked so the listener does not keep this step alive after it ends.
                    commonButton.onClick.RemoveListener(TryToSetCompletionClickResult);
                }
            }
            
            _panel?.Recycle();
            _talkPanel?.Recycle();
        }

        private UniTask WaitGuideElementRegister()
        {
            _uniTaskCompletionSource = new UniTaskCompletionSource();

            // Checked synchronously first, because the element may already be registered and no
            // GuideFrameRegister event would follow.
            TryToGetGuideElement();

            // On cancel the wait ends as canceled; because the calls are TrySet, a result that
            // arrives later is ignored.
            _token.Register(() =>
            {
                _uniTaskCompletionSource.TrySetCanceled();
            });
            
            return _uniTaskCompletionSource.Task;
        }

        private void AddListenerToButton()
        {
            var guide = GetModule<GuideModule>();
            var commonElementTransform = guide.GetGuideElement(GuideStepRecord.CommonParams);
            if (null == commonElementTransform)
            {
                FinishGuideStep();
            }
            
            var commonButton = commonElementTransform.GetComponent<UIButton>();
            
            if (commonButton == null)
            {
                FinishGuideStep();
            }
            
            if (commonButton != null)
            {
                commonButton.onClick.AddListener(TryToSetCompletionClickResult);
            }
        }

        private UniTask WaitGuideElementButtonClick()
        {
            _uniTaskCompletionClick = new UniTaskCompletionSource();
            _token.Register(() =>
            {
                _uniTaskCompletionClick.TrySetCanceled();
            });
            
            return _uniTaskCompletionClick.Task;
        }
        
        private void TryToSetCompletionClickResult()
        {
            _uniTaskCompletionClick.TrySetResult();
        }
        
        /// <summary>
        /// Null-conditional because the event can arrive before WaitGuideElementButtonClick creates
        /// the source; such clicks are dropped.
        /// </summary>
        private void TryToSetCompletionClickResult1(IEvent e)
        {
            _uniTaskCompletionClick?.TrySetResult();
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

        private void TryToSetResult(IEvent e)
        {
            // Only a registration whose context string equals CommonParams completes the wait.
            if (e.GetContext() as string != GuideStepRecord.CommonParams)
                return;
            _uniTaskCompletionSource.TrySetResult();
        }
        
        private async UniTask OpenGuideButtonClickPanel()
        {
            //点击特殊界面引导
            var param = GetParameterContext();
            var guideButtonClickPanel = await View.CreateTopView<GuideButtonClick>(_token, param);
            _panel = guideButtonClickPanel;
            
            // The talk panel is opened only for the BySelf talk type, and only after the click
            // panel.
            if (GuideStepRecord.TalkType != (int)GuideTalkType.BySelf)
                return;
            var talkPanel = await View.CreateTopView<GuideTalkPanel>(_token);
            _talkPanel = talkPanel;
            _talkPanel.SetData(GuideGroupId, GuideStepId);
            await _talkPanel.Refresh();
        }
    }
}
