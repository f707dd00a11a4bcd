/*
 * Holds an activity id and a bubble id, both readonly and set once by the constructor.
 */
namespace Hotfix.Game.Modules.Activity
{
    public class ActivityElfContext
    {
        public readonly int ActivityId;
        public readonly ulong BubbleId;

        public ActivityElfContext(int activityId, ulong bubbleId)
        {
            ActivityId = activityId;
            BubbleId = bubbleId;
        }
    }
}
