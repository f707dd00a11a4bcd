namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Game task types with their own texts; numbered apart from the other task types of the tables.
    /// </summary>
    public enum DailyTaskType
    {
        ClubJoined = 100,
        AmusementGridBubble = 101,
    }
}
