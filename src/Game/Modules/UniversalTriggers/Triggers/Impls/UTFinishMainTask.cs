/*
 * Reports every main-task completion event as a match, carrying the finished task id, without
 * checking the trigger's arguments.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    /// <summary>
    /// 完成主线任务
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.FinishMainTask)]
    public class UTFinishMainTask : UniversalTrigger<UniversalTriggerArgs, UTRFinishMainTask>
    {
        public UTFinishMainTask(UniversalTriggerArgs args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }
        
        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            // Subscribes only to MainTaskFinished.
            yield return EventIdDef.MainTaskFinished;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRFinishMainTask result)
        {
            // This is an unboxing cast, so the context must be a boxed int. A null context throws
            // NullReferenceException, and another type throws InvalidCastException.
            var taskId = (int)e.GetContext();

            result = new UTRFinishMainTask
            {
                TaskId = taskId,
            };
            // Each event of this kind succeeds.
            return true;
        }
    }
}
