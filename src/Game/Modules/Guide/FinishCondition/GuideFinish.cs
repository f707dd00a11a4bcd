/*
 * Base for a guide step's finish condition. A subclass is built with a cancellation token and a
 * group/step id pair. It arms its check in SetupFinishCondition and hands out a task from
 * WaitForStepFinish that completes when the condition is met. It disarms the check in
 * StopFinishCondition.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;

namespace Hotfix.Game.Modules.Guide.FinishCondition
{
    /// <summary>
    /// 引导完成条件
    /// </summary>
    public abstract class GuideFinish
    {
        /// <summary>
        /// The group and step ids pick the config record that subclasses read, and Token cancels
        /// the waits they hand out.
        /// </summary>
        protected int GuideGroupId;
        protected int GuideStepId;
        protected CancellationToken Token;

        /// <summary>
        /// 准备触发器
        /// </summary>
        public abstract void SetupFinishCondition();

        /// <summary>
        /// 停止检查
        /// </summary>
        public abstract void StopFinishCondition();
        
        /// <summary>
        /// 等待此步骤完成
        /// </summary>
        public abstract UniTask WaitForStepFinish();

        public GuideFinish(CancellationToken token ,int guideGroupId, int guideStepId)
        {
            Token = token;
            GuideGroupId = guideGroupId;
            GuideStepId = guideStepId;
        }
        
        protected T GetModule<T>() where T : ModuleBase
        {
            // The module is looked up through the HotfixApp singleton's module manager on every
            // call; nothing is cached.
            return Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<T>();
        }

        protected void FinishGuideStep()
        {
        }
        
        public override string ToString()
        {
            return $"GroupId:{GuideGroupId},GuideStepId:{GuideStepId}";
        }
    }
}
