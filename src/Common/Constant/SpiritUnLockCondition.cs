namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Unlock conditions of a shop gift record: 1 is an area (ConditionValue the area id).
    /// </summary>
    public enum SpiritUnLockCondition
    {
        Area = 1,
    }
}
