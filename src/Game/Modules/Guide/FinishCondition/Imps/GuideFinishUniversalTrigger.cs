/*
 * Finishes a guide step when a game-wide trigger fires. Setup reads the step's
 * CalibrationParameters and registers a merge or collect trigger with UniversalTriggerModule,
 * keeping the returned handle. WaitForStepFinish creates the completion source; the trigger
 * callback completes it and token cancellation cancels it. When the trigger fires, the callback
 * first removes the trigger through StopFinishCondition and then completes the task.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using vFrame.Core.Loggers;
using XlsxConvert.Auto.GuideConf;

namespace Hotfix.Game.Modules.Guide.FinishCondition.Imps
{
    /// <summary>
    /// 指定引导机制
    /// </summary>
    public class GuideFinishUniversalTrigger : GuideFinish
    {
        /// <summary>
        /// Handle returned by AddTrigger; StopFinishCondition needs it to remove the same trigger
        /// and then clears it.
        /// </summary>
        private IUniversalTrigger _universalTrigger;

        private UniTaskCompletionSource _uniTaskCompletionSource;

        public GuideFinishUniversalTrigger(CancellationToken token, int guideGroupId, int guideStepId) : base(token, guideGroupId,
            guideStepId)
        {
        }

        /// <summary>
        /// The bool from ExecuteSetUp is dropped; on a config error no trigger is added, so the
        /// wait task can then end only through cancellation.
        /// </summary>
        public override void SetupFinishCondition()
        {
            ExecuteSetUp();
        }

        public override void StopFinishCondition()
        {
            var module = GetModule<UniversalTriggerModule>();
            module.RemoveTrigger(_universalTrigger);
            _universalTrigger = null;
        }

        public override UniTask WaitForStepFinish()
        {
            _uniTaskCompletionSource = new UniTaskCompletionSource();

            // If the token is already cancelled, Register runs the callback at once and the
            // returned task is cancelled; awaiting it then throws OperationCanceledException.
            Token.Register(()=>_uniTaskCompletionSource.TrySetCanceled());
            return _uniTaskCompletionSource.Task;
        }
        
        private bool ExecuteSetUp()
        {
            var record = GuideUtils.GetGuideStep(GuideGroupId, GuideStepId);
            if (record == null)
            {
                return false;
            }
            
            // Exactly two underscore-separated fields are required; any other count is logged as a
            // config error and setup stops with no trigger registered.
            var calibrationParameters = record.CalibrationParameters.Split('_');
            if (calibrationParameters.Length != 2)
            {
                Logger.Error(LogTagDef.Config, "GuideStepConf ‘CalibrationParameters’ Config Error,Param count != 2,{0}", ToString());
                return false;
            }

            if (!int.TryParse(calibrationParameters[0], out var triggerType) || !int.TryParse(calibrationParameters[0], out var triggerCount))
            {
                Logger.Error(LogTagDef.Config, "GuideStepConf ‘CalibrationParameters’ Config Error,Param int.TryParse() Failed,{0}", ToString());
                return false;
            }
             
            var universalTriggerModule = GetModule<UniversalTriggerModule>();
            // The parsed integer is cast to GuideFinishTriggerDef; a value with no case here is
            // logged and leaves no trigger registered.
            switch ((GuideFinishTriggerDef)triggerType)
            {
                case GuideFinishTriggerDef.GoodsMergeSuccess:
                    _universalTrigger = universalTriggerModule.AddTrigger(TriggerTypeDef.MergeGoods,
                        new UTAMergeGoods(0), OnUniversalTrigger);
                    break;
                case GuideFinishTriggerDef.GoodsCollectSuccess:
                    _universalTrigger = universalTriggerModule.AddTrigger(TriggerTypeDef.CollectMaterials,
                        new UTACollectMaterials(0), OnUniversalTrigger);
                    break;
                default:
                    Logger.Error(LogTagDef.Config,"触发器结束类型未处理，类型：{0},{1}",triggerType, ToString());
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// The order matters: the trigger is removed first, then the step hook runs, then the
        /// awaited task completes so the waiting step can continue.
        /// </summary>
        private void OnUniversalTrigger(IUniversalTrigger trigger)
        {
            // 停止检查
            StopFinishCondition();
            
            // 完成步骤
            FinishGuideStep();
            
            // 设置任务完成
            _uniTaskCompletionSource.TrySetResult();
        }
    }
}
