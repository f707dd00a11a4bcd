/*
 * Runs one guide group. It builds a step object for every configured step of the group, then runs
 * the steps one at a time in ascending step id. It reports each step's start and completion, and
 * finally the group's completion, through callbacks supplied by the owner. StopGuideGroup ends the
 * current step early and drops all steps.
 */
using System;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Guide.Step;
using Hotfix.Game.Modules.Guide.Step.Imps;

namespace Hotfix.Game.Modules.Guide.Group
{
    public class GuideGroup
    {
        /// <summary>
        /// 当前引导组ID
        /// </summary>
        private int _groupId;

        /// <summary>
        /// 当前引导小步骤
        /// </summary>
        private int _currentStepId;

        /// <summary>
        /// 引导队列
        /// </summary>
        private readonly Dictionary<int, GuideStep> _guideSteps = new Dictionary<int, GuideStep>();

        private CancellationToken _token;

        /// <summary>
        /// Each callback receives (groupId, stepId); any of them may be null and is then skipped.
        /// </summary>
        private readonly Action<int, int> _startGuideStep;
        private readonly Action<int, int> _completeGuideStep;
        private readonly Func<int,UniTask> _completeGuideGroup;

        public GuideGroup(int groupId, CancellationToken token, Action<int,int> startGuideStep, Action<int,int> completeGuideStep, Func<int, UniTask> completeGuideGroup)
        {
            _groupId = groupId;
            _currentStepId = 0;
            _guideSteps.Clear();
            _token = token;
            _startGuideStep = startGuideStep;
            _completeGuideStep = completeGuideStep;
            _completeGuideGroup = completeGuideGroup;

            CreateSteps();
        }

        private void CreateSteps()
        {
            var datas = GuideUtils.GetAllGuideStep(_groupId);
            foreach (var record in datas)
            {
                var step = GuideStepFactory.CreateGuideStep(record.GroupId, record.StepId);
                // Steps are keyed by StepId. A duplicate StepId in one group makes Dictionary.Add
                // throw, and a step whose type the factory cannot map is stored as null.
                _guideSteps.Add(record.StepId, step);
            }
        }

        /// <summary>
        /// 开始引导
        /// </summary>
        /// <returns></returns>
        public async UniTask RunGuideGroup()
        {
            // Ids are visited from 1 up to the number of steps, so ids are expected to run 1..n,
            // and an id absent from the dictionary is skipped; for example, ids {1,2,3} run as 1,
            // 2, 3.
            var maxCount = _guideSteps.Keys.Count;
            for (var i = 1; i <= maxCount; i++)
            {
                if (_guideSteps.TryGetValue(i, out var step))
                {
                    _currentStepId = i;
                    StartGuideStep();
                    // The completion callback runs only after the step's task finishes. If that
                    // task is cancelled, the exception propagates and neither CompleteGuideStep
                    // nor CompleteGuideGroup runs.
                    await step.StartGuideStep();
                    CompleteGuideStep();
                }
            }

            await CompleteGuideGroup();
        }

        /// <summary>
        /// 开始引导步骤
        /// </summary>
        private void StartGuideStep()
        {
            _startGuideStep?.Invoke(_groupId, _currentStepId);
        }
        
        /// <summary>
        /// 完成引导步骤
        /// </summary>
        private void CompleteGuideStep()
        {
            _completeGuideStep?.Invoke(_groupId, _currentStepId);
        }

        /// <summary>
        /// 完成引导组
        /// </summary>
        private async UniTask CompleteGuideGroup()
        {
            if (_completeGuideGroup != null)
            {
                await _completeGuideGroup(_groupId);
            }
        }

        /// <summary>
        /// 停止引导组
        /// </summary>
        public void StopGuideGroup()
        {
            // _currentStepId stays 0 until the first step starts, so a call before then finishes
            // no step but still clears the dictionary.
            if (_guideSteps.TryGetValue(_currentStepId, out var step))
            {
                step.FinishGuideStep();
            }

            _guideSteps.Clear();
        }
    }
}
