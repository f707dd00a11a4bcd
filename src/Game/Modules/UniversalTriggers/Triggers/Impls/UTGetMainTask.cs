/*
 * Fires when new main tasks are granted and reports the whole list of granted task ids. It can be
 * set to fire only when a given task id is among them.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    /// <summary>
    /// 获取新的主线任务
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.GetMainTask)]
    public class UTGetMainTask : UniversalTrigger<UTAGetMainTask, UTRGetMainTask>
    {
        public UTGetMainTask(UTAGetMainTask args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }
        
        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            yield return EventIdDef.GetNewMainTask;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRGetMainTask result)
        {
            // The context is cast to List<int>. A null context throws on Count below, and another
            // type throws here.
            var taskId = (List<int>)e.GetContext();
            
            // An empty list never matches. With TaskId 0 any non-empty list matches; with TaskId
            // 12, the list [10, 12] matches and [10, 11] does not.
            if (taskId.Count <= 0
                || (GetTypedArgs().TaskId != 0
                    && !taskId.Contains(GetTypedArgs().TaskId))
               )
            {
                result = null;
                return false;
            }

            // The result carries every granted id, not just the one the arguments asked for.
            result = new UTRGetMainTask
            {
                TaskIds = taskId,
            };
            return true;
        }
    }
}
