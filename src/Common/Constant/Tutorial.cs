namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Events for the tutorial.
    /// </summary>
    public static class Tutorial
    {
        /// <summary>
        /// A goods starts and ends being dragged (context: its entity id); numbered apart from the
        /// other event ids.
        /// </summary>
        public enum NotifyType
        {
            MergeBeginDrag = 3006,
            MergeEndDrag = 3007,
        }
    }
}
