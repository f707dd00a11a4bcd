/*
 * Trigger result carrying a list of main task ids. ToString joins them with a comma and a space.
 */
using System.Collections.Generic;

namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRGetMainTask : UniversalTriggerResult
    {
        public List<int> TaskIds;

        public override string ToString() {
            return $"TaskId: {string.Join(", ", TaskIds.ToArray())}";
        }
    }
}
